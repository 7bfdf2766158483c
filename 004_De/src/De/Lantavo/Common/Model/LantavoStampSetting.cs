namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A stamp put on a page: a text, an image or both, with its place, size, font and opacity.
    /// </summary>
    [DataContract]
    public class LantavoStampSetting
    {
        /// <summary>
        /// Creates an empty stamp (no text, no image), black and fully opaque.
        /// </summary>
        public LantavoStampSetting()
        {
            TextContent = string.Empty;
            TextFontFamily = string.Empty;
            TextFontColor = new LantavoColorQuad(0, 0, 0, 255);
            ImagePath = string.Empty;
            Anchor = LantavoAnchorPage.Center;
            Border = new LantavoMillimeterBorder(0);
            Opacity = 1d;
        }

        /// <summary>
        /// Creates a copy of a stamp.
        /// </summary>
        /// <param name="other">The stamp to copy.</param>
        public LantavoStampSetting(LantavoStampSetting other)
            : this()
        {
            UpdateFrom(other);
        }

        /// <summary>
        /// The text; empty for none.
        /// </summary>
        [DataMember]
        public string TextContent { get; set; }

        /// <summary>
        /// The font family; empty for the engine's default.
        /// </summary>
        [DataMember]
        public string TextFontFamily { get; set; }

        /// <summary>
        /// The height of the text in millimetres.
        /// </summary>
        [DataMember]
        public double TextFontHeight { get; set; }

        /// <summary>
        /// Whether the text is bold.
        /// </summary>
        [DataMember]
        public bool TextFontIsBold { get; set; }

        /// <summary>
        /// Whether the text is italic.
        /// </summary>
        [DataMember]
        public bool TextFontIsItalic { get; set; }

        /// <summary>
        /// Whether the text is underlined.
        /// </summary>
        [DataMember]
        public bool TextFontIsUnderline { get; set; }

        /// <summary>
        /// The colour of the text (red, green, blue, alpha).
        /// </summary>
        [DataMember]
        public LantavoColorQuad TextFontColor { get; set; }

        /// <summary>
        /// The image file; empty for none.
        /// </summary>
        [DataMember]
        public string ImagePath { get; set; }

        /// <summary>
        /// The width of the image in millimetres.
        /// </summary>
        [DataMember]
        public double ImageWidth { get; set; }

        /// <summary>
        /// The height of the image in millimetres.
        /// </summary>
        [DataMember]
        public double ImageHeight { get; set; }

        /// <summary>
        /// Where the text stands relative to the image.
        /// </summary>
        [DataMember]
        public LantavoTextImagePlacement TextImagePlacement { get; set; }

        /// <summary>
        /// The horizontal distance between text and image in millimetres.
        /// </summary>
        [DataMember]
        public double TextImageHorizontalSpacing { get; set; }

        /// <summary>
        /// The vertical distance between text and image in millimetres.
        /// </summary>
        [DataMember]
        public double TextImageVerticalSpacing { get; set; }

        /// <summary>
        /// The point of the page the stamp is anchored to.
        /// </summary>
        [DataMember]
        public LantavoAnchorPage Anchor { get; set; }

        /// <summary>
        /// The distance from the page edges in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder Border { get; set; }

        /// <summary>
        /// The angle in degrees, clockwise.
        /// </summary>
        [DataMember]
        public double Angle { get; set; }

        /// <summary>
        /// The opacity, from 0 (invisible) to 1 (opaque).
        /// </summary>
        [DataMember]
        public double Opacity { get; set; }

        /// <summary>
        /// How the stamp is merged into the page.
        /// </summary>
        [DataMember]
        public LantavoStampMergingMethod MergingMethod { get; set; }

        /// <summary>
        /// Whether the stamp is scaled with the page.
        /// </summary>
        [DataMember]
        public bool ScaleWithImage { get; set; }

        /// <summary>
        /// Whether the distance from the page edges is scaled with the page.
        /// </summary>
        [DataMember]
        public bool ScalePositionWithImage { get; set; }

        /// <summary>
        /// Copies the values of another stamp into this one; colour and border are copied, not shared.
        /// </summary>
        /// <param name="other">The stamp to copy.</param>
        public void UpdateFrom(LantavoStampSetting other)
        {
            TextContent = other.TextContent;
            TextFontFamily = other.TextFontFamily;
            TextFontHeight = other.TextFontHeight;
            TextFontIsBold = other.TextFontIsBold;
            TextFontIsItalic = other.TextFontIsItalic;
            TextFontIsUnderline = other.TextFontIsUnderline;
            TextFontColor = other.TextFontColor == null ? null : new LantavoColorQuad(other.TextFontColor);
            ImagePath = other.ImagePath;
            ImageWidth = other.ImageWidth;
            ImageHeight = other.ImageHeight;
            TextImagePlacement = other.TextImagePlacement;
            TextImageHorizontalSpacing = other.TextImageHorizontalSpacing;
            TextImageVerticalSpacing = other.TextImageVerticalSpacing;
            Anchor = other.Anchor;
            Border = other.Border == null ? null : new LantavoMillimeterBorder(other.Border.Left, other.Border.Top, other.Border.Right, other.Border.Bottom);
            Angle = other.Angle;
            Opacity = other.Opacity;
            MergingMethod = other.MergingMethod;
            ScaleWithImage = other.ScaleWithImage;
            ScalePositionWithImage = other.ScalePositionWithImage;
        }
    }
}
