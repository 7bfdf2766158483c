namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// One panel of a job area: the part printed on one width of media.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanel
    {
        private static readonly string[] StoredMemberNames = { nameof(Rectangle), nameof(ScaledAbsoluteOutputRectangle) };

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobPanel()
        {
            Rectangle = new LantavoMillimeterRectangle();
            Copies = 1;
            JobObjects = new List<LantavoJobObject>();
        }

        /// <summary>
        /// The id of the panel.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The number shown for the panel.
        /// </summary>
        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The name shown for the panel.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The job area the panel belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobArea JobArea { get; set; }

        /// <summary>
        /// The panel's rectangle within its job area.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle Rectangle { get; set; }

        /// <summary>
        /// The scaled output rectangle of the panel on the media; null until it is laid out.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle ScaledAbsoluteOutputRectangle { get; set; }

        /// <summary>
        /// The number of copies.
        /// </summary>
        [DataMember]
        public int Copies { get; set; }

        /// <summary>
        /// The objects printing the panel, one per copy.
        /// </summary>
        [DataMember]
        public List<LantavoJobObject> JobObjects { get; set; }

        /// <summary>
        /// The rectangles as the job database keeps them (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }

        /// <summary>
        /// Whether the panel can be printed under the host printer's setting: it has an output size, and where
        /// images longer than the setting's maximum length are held back (<see cref="LantavoMaximumImageLengthBehavior.Minimize"/>),
        /// its length along the feed (its width when turned a quarter) is not beyond that maximum.
        /// </summary>
        /// <param name="hostPrinterSetting">The setting of the host printer.</param>
        /// <returns>True if the panel can be printed.</returns>
        public bool IsPrintable(LantavoHostPrinterSetting hostPrinterSetting)
        {
            var rectangle = ScaledAbsoluteOutputRectangle;
            if (rectangle == null || rectangle.Area == default(double))
            {
                return false;
            }

            if (hostPrinterSetting != null && hostPrinterSetting.MaximumImageLength > 0 && hostPrinterSetting.MaximumImageLengthBehavior == LantavoMaximumImageLengthBehavior.Minimize)
            {
                var rotation = JobArea?.EffectiveScalingPlacement?.OutputRotation;
                var imageLength = rotation == LantavoRotation.Deg90 || rotation == LantavoRotation.Deg270 ? rectangle.Size.Width : rectangle.Size.Height;
                return imageLength <= hostPrinterSetting.MaximumImageLength;
            }

            return true;
        }
    }
}
