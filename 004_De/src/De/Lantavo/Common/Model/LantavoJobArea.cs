namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A part of a job page that is printed or written with its own settings.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea : ILantavoJobCreationListItem
    {
        private static readonly string[] StoredMemberNames =
        {
            nameof(AbsoluteRectangle), nameof(PrintQualitySetting), nameof(PrintSetting), nameof(PanelSetting),
            nameof(EffectiveScalingPlacement), nameof(Finishing), nameof(MediaIdentifier), nameof(UsedMediaIdentifier),
            nameof(Rectangle), nameof(PrintModeIdentifier), nameof(UsedPrintModeIdentifier), nameof(ScalingSetting),
            nameof(PlacementSetting), nameof(HpglSetting), nameof(PsSetting), nameof(TechnicalLabel),
        };

        /// <summary>
        /// Creates an area covering nothing.
        /// </summary>
        public LantavoJobArea()
        {
            NeededMediaSizeId = -1;
            ImageEnhancement = -1;
            Rectangle = new LantavoMillimeterRectangle();
            PrintModeIdentifier = new LantavoPrintModeIdentifier();
            UsedPrintModeIdentifier = new LantavoPrintModeIdentifier();
            ScalingSetting = new LantavoScalingSetting();
            PlacementSetting = new LantavoPlacementSetting();
            HpglSetting = new LantavoHpglSetting();
            PsSetting = new LantavoPsSetting();
            TechnicalLabel = new LantavoTechnicalLabelSetting();
            RequestedFeederMediaSizeId = -1;
            PrintSetting = new LantavoPrintSetting();
            PanelSetting = new LantavoPanelSetting();
            EffectiveScalingPlacement = new LantavoEffectiveScalingPlacement();
            Finishing = new LantavoFinishingSetting();
            MediaIdentifier = new LantavoMediaIdentifier();
            UsedMediaIdentifier = new LantavoMediaIdentifier();
            JobPanels = new List<LantavoJobPanel>();
            AbsoluteRectangle = new LantavoMillimeterRectangle();
        }

        /// <summary>
        /// The id of the area.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The page the area belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobPage JobPage { get; set; }

        /// <summary>
        /// The area on its page in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle AbsoluteRectangle { get; set; }

        /// <summary>
        /// The print quality of the area.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// The media size the job asks for; -1 to let the server find one.
        /// </summary>
        [DataMember]
        public long RequestedFeederMediaSizeId { get; set; }

        /// <summary>
        /// The kind of feeder the job asks for; Undefined for any.
        /// </summary>
        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        /// <summary>
        /// Whether the wastage limit of the printer is ignored for this area.
        /// </summary>
        [DataMember]
        public bool IgnoreWastage { get; set; }

        /// <summary>
        /// The print (nesting) settings.
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        /// <summary>
        /// How the area is split into panels.
        /// </summary>
        [DataMember]
        public LantavoPanelSetting PanelSetting { get; set; }

        /// <summary>
        /// The scaling and placement the area ends up with.
        /// </summary>
        [DataMember]
        public LantavoEffectiveScalingPlacement EffectiveScalingPlacement { get; set; }

        /// <summary>
        /// The folding and exit tray.
        /// </summary>
        [DataMember]
        public LantavoFinishingSetting Finishing { get; set; }

        /// <summary>
        /// The media the job asks for, directly or by tag.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        /// <summary>
        /// The media the area is printed on.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier UsedMediaIdentifier { get; set; }

        /// <summary>
        /// The panels of the area.
        /// </summary>
        [DataMember]
        public List<LantavoJobPanel> JobPanels { get; set; }

        /// <summary>
        /// The printer the job asks for.
        /// </summary>
        [DataMember]
        public long TargetId { get; set; }

        /// <summary>
        /// The printer the area is printed on.
        /// </summary>
        [DataMember]
        public long UsedTargetId { get; set; }

        /// <summary>
        /// The area's rectangle on its page.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle Rectangle { get; set; }

        /// <summary>
        /// The print mode the job asks for, directly or by tag.
        /// </summary>
        [DataMember]
        public LantavoPrintModeIdentifier PrintModeIdentifier { get; set; }

        /// <summary>
        /// The print mode the area is printed with.
        /// </summary>
        [DataMember]
        public LantavoPrintModeIdentifier UsedPrintModeIdentifier { get; set; }

        /// <summary>
        /// Whether the area is printed on the printer's default media.
        /// </summary>
        [DataMember]
        public bool UseDefaultMedia { get; set; }

        /// <summary>
        /// The media size the area needs; -1 for none.
        /// </summary>
        [DataMember]
        public long NeededMediaSizeId { get; set; }

        /// <summary>
        /// The rotation the user set.
        /// </summary>
        [DataMember]
        public LantavoRotation UserRotation { get; set; }

        /// <summary>
        /// How the output is mirrored.
        /// </summary>
        [DataMember]
        public LantavoMirroring Mirroring { get; set; }

        /// <summary>
        /// The image enhancement level; -1 for the print mode's own.
        /// </summary>
        [DataMember]
        public int ImageEnhancement { get; set; }

        /// <summary>
        /// The id of the stamp preset.
        /// </summary>
        [DataMember]
        public int StampId { get; set; }

        /// <summary>
        /// How the area is scaled.
        /// </summary>
        [DataMember]
        public LantavoScalingSetting ScalingSetting { get; set; }

        /// <summary>
        /// Where the area is placed on the media.
        /// </summary>
        [DataMember]
        public LantavoPlacementSetting PlacementSetting { get; set; }

        /// <summary>
        /// The user of the scaling/placement preset the settings came from.
        /// </summary>
        [DataMember]
        public string ScalingPlacementPresetUserSid { get; set; }

        /// <summary>
        /// How an HPGL page is rendered.
        /// </summary>
        [DataMember]
        public LantavoHpglSetting HpglSetting { get; set; }

        /// <summary>
        /// The user of the HPGL preset the settings came from.
        /// </summary>
        [DataMember]
        public string HpglPresetUserSid { get; set; }

        /// <summary>
        /// How a PostScript or PDF page is rendered.
        /// </summary>
        [DataMember]
        public LantavoPsSetting PsSetting { get; set; }

        /// <summary>
        /// The user of the PostScript preset the settings came from.
        /// </summary>
        [DataMember]
        public string PsPresetUserSid { get; set; }

        /// <summary>
        /// The technical label printed with the area.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabelSetting TechnicalLabel { get; set; }

        /// <summary>
        /// The user of the technical label preset the settings came from.
        /// </summary>
        [DataMember]
        public string TechnicalLabelPresetUserSid { get; set; }

        /// <summary>
        /// The number the area is shown with on its page, from 1.
        /// </summary>
        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The name the area is shown with.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The settings objects as the job database keeps them (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }

        /// <summary>
        /// The providers (targets, page sizes, user accounting, workflow settings) the area's settings are worked
        /// out with; kept on the server, not sent or stored.
        /// </summary>
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// Gives the colour mode the area is printed in: the one its print quality asks for, or for
        /// <see cref="LantavoColorMode.Automatic"/> the one detected on its page (colour when the page gives none).
        /// </summary>
        /// <returns>The colour mode, never Automatic.</returns>
        public LantavoColorMode CalculateEffectiveColorMode()
        {
            var colorMode = PrintQualitySetting?.ColorMode ?? LantavoColorMode.Automatic;
            if (colorMode != LantavoColorMode.Automatic)
            {
                return colorMode;
            }

            var pageColorMode = JobPage?.PageDetail?.ColorMode ?? LantavoColorMode.Automatic;
            return pageColorMode != LantavoColorMode.Automatic ? pageColorMode : LantavoColorMode.Color;
        }

        /// <summary>
        /// Works out the scaling and placement the area ends up with (<see cref="EffectiveScalingPlacement"/>) from its
        /// settings: the factor of its scaling (1 for the original size, the factor for direct scaling, the factor that
        /// fits the area into the page size the page size provider gives for a page size; a factor that cannot be
        /// worked out stays as it was) and the user's rotation as the output rotation (an undefined one leaves it).
        /// The folding program and its delay stay as they are.
        /// </summary>
        /// <param name="layOutPanels">Whether the panels' output rectangles are laid out again with the new factor.</param>
        public void CalculateEffectiveScalingPlacement(bool layOutPanels)
        {
            EffectiveScalingPlacement = EffectiveScalingPlacement ?? new LantavoEffectiveScalingPlacement();
            var factor = CalculateScalingFactor();
            if (factor > 0)
            {
                EffectiveScalingPlacement.ScalingFactor = factor;
            }

            if (UserRotation != LantavoRotation.Undefined)
            {
                EffectiveScalingPlacement.OutputRotation = UserRotation;
            }

            if (layOutPanels)
            {
                var areaRectangle = AbsoluteRectangle ?? new LantavoMillimeterRectangle();
                factor = EffectiveScalingPlacement.ScalingFactor;
                foreach (var jobPanel in JobPanels)
                {
                    var rectangle = jobPanel.Rectangle ?? new LantavoMillimeterRectangle(0.0, 0.0, 1.0, 1.0);
                    jobPanel.ScaledAbsoluteOutputRectangle = new LantavoMillimeterRectangle(
                        areaRectangle.Size.Width * rectangle.Position.Left * factor,
                        areaRectangle.Size.Height * rectangle.Position.Top * factor,
                        areaRectangle.Size.Width * rectangle.Size.Width * factor,
                        areaRectangle.Size.Height * rectangle.Size.Height * factor);
                }
            }
        }

        /// <summary>
        /// Works out the scaling and placement of an area the server lays out itself (a separator sheet's, after its
        /// settings and <see cref="Providers"/> are set) as <see cref="CalculateEffectiveScalingPlacement"/> does.
        /// </summary>
        /// <param name="layOutPanels">Whether the panels' output rectangles are laid out again with the new factor.</param>
        public void CalculateEffectiveScalingPlacement2(bool layOutPanels)
        {
            CalculateEffectiveScalingPlacement(layOutPanels);
        }

        private double CalculateScalingFactor()
        {
            switch (ScalingSetting?.ScaleBy)
            {
                case LantavoScaleBy.OriginalSize:
                    return 1.0;
                case LantavoScaleBy.DirectScaling:
                    return ScalingSetting.Factor;
                case LantavoScaleBy.PageSize:
                    var pageSize = Providers?.PageSizeProvider?.PageSizeHelperProvider?.ActiveListEntries.FirstOrDefault(x => x.Id == ScalingSetting.PageSizeId);
                    var size = AbsoluteRectangle?.Size;
                    if (pageSize == null || size == null || size.Width <= 0 || size.Height <= 0)
                    {
                        return 0;
                    }

                    // The longer side of the area goes along the longer side of the page.
                    return Math.Min(
                        Math.Max(pageSize.Width, pageSize.Height) / Math.Max(size.Width, size.Height),
                        Math.Min(pageSize.Width, pageSize.Height) / Math.Min(size.Width, size.Height));
                default:
                    return 0;
            }
        }
    }
}
