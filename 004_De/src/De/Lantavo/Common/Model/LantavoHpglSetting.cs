namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// How HP-GL/RTL plot files are read.
    /// </summary>
    [DataContract]
    public class LantavoHpglSetting
    {
        /// <summary>
        /// Creates the setting that takes pen widths and colours from the file.
        /// </summary>
        public LantavoHpglSetting()
        {
            PenWidthByFile = true;
            PenColorByFile = true;
            HpglPens = new List<LantavoHpglPen>();
            RasterDensity = 1d;
            AdditionalParameter = string.Empty;
        }

        /// <summary>
        /// Whether overlapping colours are merged.
        /// </summary>
        [DataMember]
        public bool Merge { get; set; }

        /// <summary>
        /// Whether near solid fills are made solid.
        /// </summary>
        [DataMember]
        public bool SnapToSolid { get; set; }

        /// <summary>
        /// Whether the pen widths come from the file; otherwise from HpglPens.
        /// </summary>
        [DataMember]
        public bool PenWidthByFile { get; set; }

        /// <summary>
        /// Whether the pen colours come from the file; otherwise from HpglPens.
        /// </summary>
        [DataMember]
        public bool PenColorByFile { get; set; }

        /// <summary>
        /// The pens used where the file does not decide.
        /// </summary>
        [DataMember]
        public List<LantavoHpglPen> HpglPens { get; set; }

        /// <summary>
        /// How lines and fills are dithered.
        /// </summary>
        [DataMember]
        public LantavoHpglLineRasterMode LineRasterMode { get; set; }

        /// <summary>
        /// The pixels added to the width of every line.
        /// </summary>
        [DataMember]
        public double LineWidthCompensation { get; set; }

        /// <summary>
        /// Whether lines get round ends.
        /// </summary>
        [DataMember]
        public bool UseRoundEndCappings { get; set; }

        /// <summary>
        /// Whether raster data is read in photo mode.
        /// </summary>
        [DataMember]
        public bool UsePhotoRasterMode { get; set; }

        /// <summary>
        /// The density of raster data, from 0 to 1.
        /// </summary>
        [DataMember]
        public double RasterDensity { get; set; }

        /// <summary>
        /// How RTL raster data is dithered.
        /// </summary>
        [DataMember]
        public LantavoHpglRtlRasterMode RtlRasterMode { get; set; }

        /// <summary>
        /// Further options in the legacy command line form ("-p 1,50,0.35 -G 60").
        /// </summary>
        [DataMember]
        public string AdditionalParameter { get; set; }

        /// <summary>
        /// Copies the values of another setting into this one; the pens are copied, not shared.
        /// </summary>
        /// <param name="other">The setting to copy.</param>
        public void CopyContentFrom(LantavoHpglSetting other)
        {
            Merge = other.Merge;
            SnapToSolid = other.SnapToSolid;
            PenWidthByFile = other.PenWidthByFile;
            PenColorByFile = other.PenColorByFile;
            HpglPens = (other.HpglPens ?? new List<LantavoHpglPen>()).Select(pen => new LantavoHpglPen { PenNumber = pen.PenNumber, Width = pen.Width, Color = new LantavoRgbColorValue(pen.Color.ValueR, pen.Color.ValueG, pen.Color.ValueB) }).ToList();
            LineRasterMode = other.LineRasterMode;
            LineWidthCompensation = other.LineWidthCompensation;
            UseRoundEndCappings = other.UseRoundEndCappings;
            UsePhotoRasterMode = other.UsePhotoRasterMode;
            RasterDensity = other.RasterDensity;
            RtlRasterMode = other.RtlRasterMode;
            AdditionalParameter = other.AdditionalParameter;
        }

        /// <summary>
        /// Whether another setting holds the same values, pens included.
        /// </summary>
        /// <param name="other">The setting to compare with.</param>
        public bool ContentEquals(LantavoHpglSetting other)
        {
            if (other == null)
            {
                return false;
            }

            List<LantavoHpglPen> pens = HpglPens ?? new List<LantavoHpglPen>();
            List<LantavoHpglPen> otherPens = other.HpglPens ?? new List<LantavoHpglPen>();
            return Merge == other.Merge
                && SnapToSolid == other.SnapToSolid
                && PenWidthByFile == other.PenWidthByFile
                && PenColorByFile == other.PenColorByFile
                && LineRasterMode == other.LineRasterMode
                && LineWidthCompensation == other.LineWidthCompensation
                && UseRoundEndCappings == other.UseRoundEndCappings
                && UsePhotoRasterMode == other.UsePhotoRasterMode
                && RasterDensity == other.RasterDensity
                && RtlRasterMode == other.RtlRasterMode
                && string.Equals(AdditionalParameter ?? string.Empty, other.AdditionalParameter ?? string.Empty, System.StringComparison.Ordinal)
                && pens.Count == otherPens.Count
                && pens.Zip(otherPens, (a, b) => a.PenNumber == b.PenNumber && a.Width == b.Width
                    && a.Color.ValueR == b.Color.ValueR && a.Color.ValueG == b.Color.ValueG && a.Color.ValueB == b.Color.ValueB).All(x => x);
        }
    }
}
