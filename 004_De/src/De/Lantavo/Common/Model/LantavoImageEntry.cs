namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An image of the resource folder (for stamps), with its size in millimeters.
    /// </summary>
    [DataContract]
    public class LantavoImageEntry : LantavoListEntry<LantavoImageEntry>
    {
        private string _relativeFileName;
        private double _imageWidth;
        private double _imageHeight;

        /// <summary>Initializes an empty entry.</summary>
        public LantavoImageEntry()
        {
        }

        /// <summary>Initializes a copy of an entry.</summary>
        /// <param name="source">The entry to copy.</param>
        public LantavoImageEntry(LantavoImageEntry source)
        {
            CopyContentFrom(source ?? throw new ArgumentNullException(nameof(source)), true);
        }

        /// <summary>Gets or sets the path of the image relative to the image folder.</summary>
        [DataMember]
        public string RelativeFileName
        {
            get { return _relativeFileName; }
            set { SetValue(ref _relativeFileName, value, nameof(RelativeFileName)); }
        }

        /// <summary>Gets or sets the width of the image in millimeters.</summary>
        [DataMember]
        public double ImageWidth
        {
            get { return _imageWidth; }
            set { SetValue(ref _imageWidth, value, nameof(ImageWidth)); }
        }

        /// <summary>Gets or sets the height of the image in millimeters.</summary>
        [DataMember]
        public double ImageHeight
        {
            get { return _imageHeight; }
            set { SetValue(ref _imageHeight, value, nameof(ImageHeight)); }
        }

        /// <summary>
        /// Tells whether the other entry is the same image file with the same size.
        /// </summary>
        /// <param name="other">The other entry.</param>
        public bool ContentEquals(LantavoImageEntry other)
        {
            return other != null && string.Equals(RelativeFileName, other.RelativeFileName, StringComparison.OrdinalIgnoreCase)
                && ImageWidth.Equals(other.ImageWidth) && ImageHeight.Equals(other.ImageHeight);
        }
    }
}
