/*
 * Supplies the built-in scan quality presets to a generic preset manager base class. The
 * constructor hands the base a change key, an XML file name, the injected session and setting
 * managers, and some flag arguments. InitSystemList needs SystemUserList to exist already and
 * throws if it does not. It then builds three presets in a fixed order (Line, Line/Photo, Photo,
 * with Ids 1, 2 and 3). For each one it fills the scanner settings, a mono filter chain and a
 * color filter chain, then appends it with AddListEntry.
 */
namespace De.Lantavo.Server
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Ninject;
    using System;

    /// <summary>
    /// Preset manager for LantavoScanQualityPreset. Loading, saving and list handling are
    /// inherited, and this class adds only the fixed system entries.
    /// </summary>
    public class LantavoScanQualityPresetManager : LantavoPresetManager<LantavoScanQualityPreset>
    {
        /// <summary>
        /// Ninject calls this constructor with the session and setting managers. The change key
        /// ScanQualityPreset and the file name "scan_quality_presets.xml" are fixed here, so every
        /// instance of this manager uses the same storage file and change kind.
        /// </summary>
        [Inject]
        public LantavoScanQualityPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.ScanQualityPreset, "scan_quality_presets.xml", sessionManager, settingManager, true, null, true)
        {
        }

        /// <summary>
        /// Builds the three system presets field by field and appends them to SystemUserList. Each
        /// preset is written through the objects returned by its ScannerSetting, FilterChainMono
        /// and FilterChainColor properties, and no setter is called on the preset afterwards. Every
        /// preset gets TagType System, IsActive true and ScannerId -1. They differ mainly in scan
        /// original type, threshold and cleanup flags, color black/white points, snap-grey
        /// saturation and the sharpen/smooth mode.
        /// </summary>
        protected override void InitSystemList()
        {
            // Guard against running before the base has created the list. Without it, the
            // AddListEntry calls below would fail on a null list.
            if (this.SystemUserList == null)
            {
                // The list name is passed as the format argument, so the message names
                // SystemUserList.
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            // Add default entry for "Line" preset
            LantavoScanQualityPreset LineEntry = new LantavoScanQualityPreset
            {
                Id = 1,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.Line
            }.SetLocalizedDisplayName("ScanQualityPreset_Line_Name", "Line");
            // All three presets use BlackAndWhite as their mono mode and mark both the mono and
            // the color path active.
            LineEntry.BlackAndWhiteOrGrayMode = LantavoColorMode.BlackAndWhite;
            LineEntry.BlackAndWhiteOrGrayActive = true;
            LineEntry.ColorActive = true;
            // -1 is stored as the scanner id. It is the same for all three system presets.
            LineEntry.ScannerId = -1;

            // Set scanner specific settings
            LantavoScannerSpecificSetting scannerSetting = LineEntry.ScannerSetting;
            // Line preset: line-art original type, automatic threshold on with a stored threshold
            // of 9, sharpness 2, and both background removal and despeckle enabled.
            scannerSetting.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.ImageLine;
            scannerSetting.AutomaticThresholdMode = true;
            scannerSetting.Threshold = 9;
            scannerSetting.Sharpness = 2;
            scannerSetting.RemoveBackground = true;
            scannerSetting.Despeckle = true;

            // Adjust black-white threshold scan quality filter for mono (black-white and gray) scan
            LantavoScanFilterChainMono filterMono = LineEntry.FilterChainMono;
            // Black and White Point
            LantavoFilterBlackWhitePoint monoBlackWhitePoint = filterMono.BlackWhitePoint;
            // Mono points are single-channel, so only Value0 is set. Black is 0 and white is 255,
            // with adaptation off.
            monoBlackWhitePoint.KeepSaturation = false; // Disable keeping saturation
            LantavoBlackWhitePointSetting monoBlackPoint = monoBlackWhitePoint.BlackPoint;
            monoBlackPoint.IsAdaptive = false;
            monoBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting monoWhitePoint = monoBlackWhitePoint.WhitePoint;
            monoWhitePoint.IsAdaptive = false;
            monoWhitePoint.Value.Value0 = 255;
            // Snap Black White Threshold
            LantavoFilterSnapBlackWhite monoSnapBlackWhite = filterMono.SnapBlackWhite;
            // The mono snap step uses the same fixed 0 and 255 bounds. The Line/Photo and Photo
            // presets repeat exactly these mono values.
            LantavoBlackWhitePointSetting monoSnapBlackPoint = monoSnapBlackWhite.BlackPoint;
            monoSnapBlackPoint.IsAdaptive = false;
            monoSnapBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting monoSnapWhitePoint = monoSnapBlackWhite.WhitePoint;
            monoSnapWhitePoint.IsAdaptive = false;
            monoSnapWhitePoint.Value.Value0 = 255;

            // Adjust scan quality filters for color scan
            LantavoScanFilterChainColor filterColor = LineEntry.FilterChainColor;
            // Black and White Point
            LantavoFilterBlackWhitePoint colorBlackWhitePoint = filterColor.BlackWhitePoint;
            // Color chain for Line: fixed, non-adaptive points set on all three channels (Value0
            // to Value2).
            colorBlackWhitePoint.KeepSaturation = false; // Disable keeping saturation
            LantavoBlackWhitePointSetting colorBlackPoint = colorBlackWhitePoint.BlackPoint;
            colorBlackPoint.IsAdaptive = false;
            // The black point is 22/23/20 rather than 0, with Fraction 15 and no colorized
            // selection. The other two presets use an adaptive black point of 0 instead.
            colorBlackPoint.Value.Value0 = 22;
            colorBlackPoint.Value.Value1 = 23;
            colorBlackPoint.Value.Value2 = 20;
            colorBlackPoint.IsColorized = false; // No colorized selection
            colorBlackPoint.Fraction = 15;
            LantavoBlackWhitePointSetting colorWhitePoint = colorBlackWhitePoint.WhitePoint;
            colorWhitePoint.IsAdaptive = false;
            // The white point is 240 on each channel, with colorized selection on and Fraction 4.
            // This is the only one of the three presets with a colorized white point.
            colorWhitePoint.Value.Value0 = 240;
            colorWhitePoint.Value.Value1 = 240;
            colorWhitePoint.Value.Value2 = 240;
            colorWhitePoint.IsColorized = true; // Colorized selection
            colorWhitePoint.Fraction = 4;
            // Snap Grey
            LantavoScanFilterChainColor scanFilterChainColor = filterColor;
            // A low input saturation of 15 is shared with Line/Photo, while Photo uses 0.
            scanFilterChainColor.SnapGrey.InputSaturationLow = 15;
            // Sharp Smooth
            LantavoFilterSharpSmooth colorSharpSmooth = scanFilterChainColor.SharpSmooth;
            // Line uses plain Sharp mode with SharpValue 50 and radius 100.0. The Line/Photo and
            // Photo presets switch to SmartSmooth with adaptive levels and radius 140.0.
            colorSharpSmooth.Mode = LantavoSharpSmoothMode.Sharp;
            colorSharpSmooth.SharpValue = 50;
            colorSharpSmooth.FilterRadius = 100.0;
            // Snap Black White Threshold
            LantavoFilterSnapBlackWhite colorSnapBlackWhite = scanFilterChainColor.SnapBlackWhite;
            // Color snap bounds are 0/0/0 for black and 255/255/255 for white, with adaptation
            // off. All three presets use these identical values.
            LantavoBlackWhitePointSetting colorSnapBlackPoint = colorSnapBlackWhite.BlackPoint;
            colorSnapBlackPoint.IsAdaptive = false;
            colorSnapBlackPoint.Value.Value0 = 0;
            colorSnapBlackPoint.Value.Value1 = 0;
            colorSnapBlackPoint.Value.Value2 = 0;
            LantavoBlackWhitePointSetting colorSnapWhitePoint = colorSnapBlackWhite.WhitePoint;
            colorSnapWhitePoint.IsAdaptive = false;
            colorSnapWhitePoint.Value.Value0 = 255;
            colorSnapWhitePoint.Value.Value1 = 255;
            colorSnapWhitePoint.Value.Value2 = 255;

            // Add the preset to the system user list
            SystemUserList.AddListEntry(LineEntry);

            // Add default entry for "Line/Photo" preset
            LantavoScanQualityPreset LinePhotoEntry = new LantavoScanQualityPreset
            {
                Id = 2,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.LinePhoto
            }.SetLocalizedDisplayName("ScanQualityPreset_LinePhoto_Name", "Line/Photo");
            // Line/Photo keeps the same mode flags and scanner id as Line.
            LinePhotoEntry.BlackAndWhiteOrGrayMode = LantavoColorMode.BlackAndWhite;
            LinePhotoEntry.BlackAndWhiteOrGrayActive = true;
            LinePhotoEntry.ColorActive = true;
            LinePhotoEntry.ScannerId = -1;

            // Set scanner specific settings
            LantavoScannerSpecificSetting linePhotoScannerSetting = LinePhotoEntry.ScannerSetting;
            // Compared with Line, this uses the line-and-photo original type, lowers sharpness
            // from 2 to 1 and turns despeckle off. Automatic threshold 9 and background removal
            // stay on.
            linePhotoScannerSetting.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.ImageLineAndPhoto;
            linePhotoScannerSetting.AutomaticThresholdMode = true;
            linePhotoScannerSetting.Threshold = 9;
            linePhotoScannerSetting.Sharpness = 1;
            linePhotoScannerSetting.RemoveBackground = true;
            linePhotoScannerSetting.Despeckle = false;

            // Adjust scan quality filters for mono scan
            LantavoScanFilterChainMono linePhotoMonoFilter = LinePhotoEntry.FilterChainMono;
            // Black and White Point - Default
            LantavoFilterBlackWhitePoint linePhotoMonoBlackWhitePoint = linePhotoMonoFilter.BlackWhitePoint;
            // The mono chain is set to the same 0/255 values as in the Line preset.
            linePhotoMonoBlackWhitePoint.KeepSaturation = false; // Disable keeping saturation
            LantavoBlackWhitePointSetting linePhotoMonoBlackPoint = linePhotoMonoBlackWhitePoint.BlackPoint;
            linePhotoMonoBlackPoint.IsAdaptive = false;
            linePhotoMonoBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting linePhotoMonoWhitePoint = linePhotoMonoBlackWhitePoint.WhitePoint;
            linePhotoMonoWhitePoint.IsAdaptive = false;
            linePhotoMonoWhitePoint.Value.Value0 = 255;
            // Snap Black White Threshold - Default
            LantavoFilterSnapBlackWhite linePhotoMonoSnapBlackWhite = linePhotoMonoFilter.SnapBlackWhite;
            LantavoBlackWhitePointSetting linePhotoMonoSnapBlackPoint = linePhotoMonoSnapBlackWhite.BlackPoint;
            linePhotoMonoSnapBlackPoint.IsAdaptive = false;
            linePhotoMonoSnapBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting linePhotoMonoSnapWhitePoint = linePhotoMonoSnapBlackWhite.WhitePoint;
            linePhotoMonoSnapWhitePoint.IsAdaptive = false;
            linePhotoMonoSnapWhitePoint.Value.Value0 = 255;

            // Adjust scan quality filters for color scan
            LantavoScanFilterChainColor linePhotoColorFilter = LinePhotoEntry.FilterChainColor;
            // Black and White Point
            LantavoFilterBlackWhitePoint linePhotoColorBlackWhitePoint = linePhotoColorFilter.BlackWhitePoint;
            // Black point - Adaptive
            LantavoBlackWhitePointSetting linePhotoColorBlackPoint = linePhotoColorBlackWhitePoint.BlackPoint;
            // The color black point is adaptive with Fraction 3 and no colorized selection. Its
            // stored value is 0 on all channels.
            linePhotoColorBlackPoint.IsAdaptive = true;
            linePhotoColorBlackPoint.IsColorized = false; // No colorized selection
            linePhotoColorBlackPoint.Fraction = 3;
            linePhotoColorBlackPoint.Value.Value0 = 0;
            linePhotoColorBlackPoint.Value.Value1 = 0;
            linePhotoColorBlackPoint.Value.Value2 = 0;
            // White point - Adaptive
            LantavoBlackWhitePointSetting linePhotoColorWhitePoint = linePhotoColorBlackWhitePoint.WhitePoint;
            // The white point is adaptive with Fraction 8 and not colorized, unlike Line's fixed
            // colorized 240 point.
            linePhotoColorWhitePoint.IsAdaptive = true;
            linePhotoColorWhitePoint.IsColorized = false; // No colorized selection
            linePhotoColorWhitePoint.Fraction = 8;
            linePhotoColorWhitePoint.Value.Value0 = 255;
            linePhotoColorWhitePoint.Value.Value1 = 255;
            linePhotoColorWhitePoint.Value.Value2 = 255;
            // Gamma Adjust
            LantavoFilterGammaAdjust linePhotoColorGammaAdjust = linePhotoColorFilter.GammaAdjust;
            // Gamma is 1.0 on each channel with GammaIsCmy set. The Line preset does not touch
            // GammaAdjust, so it keeps whatever that chain already holds.
            linePhotoColorGammaAdjust.GammaIsCmy = true;
            linePhotoColorGammaAdjust.Gamma.Value0 = 1.0;
            linePhotoColorGammaAdjust.Gamma.Value1 = 1.0;
            linePhotoColorGammaAdjust.Gamma.Value2 = 1.0;
            // Snap Grey
            LantavoScanFilterChainColor linePhotoSnapGreyFilterChain = linePhotoColorFilter;
            // The snap-grey low saturation of 15 matches Line.
            linePhotoSnapGreyFilterChain.SnapGrey.InputSaturationLow = 15;
            // Sharp Smooth
            LantavoFilterSharpSmooth linePhotoSharpSmooth = linePhotoColorFilter.SharpSmooth;
            // SmartSmooth with adaptive sharp level 200.0 and smooth level -100.0, plus their
            // limits. Photo copies all of these values exactly, including the full-precision
            // limits.
            linePhotoSharpSmooth.Mode = LantavoSharpSmoothMode.SmartSmooth;
            linePhotoSharpSmooth.AdaptiveSharpLevel = 200.0;
            linePhotoSharpSmooth.AdaptiveSharpLimit = 21.8262349908638;
            linePhotoSharpSmooth.AdaptiveSmoothLevel = -100.0;
            linePhotoSharpSmooth.AdaptiveSmoothLimit = 3.2253583770613505;
            // The filter radius is 140.0, compared with 100.0 in Line's Sharp mode.
            linePhotoSharpSmooth.FilterRadius = 140.0;
            // Snap Black White Threshold
            LantavoFilterSnapBlackWhite linePhotoColorSnapBlackWhite = linePhotoColorFilter.SnapBlackWhite;
            LantavoBlackWhitePointSetting linePhotoColorSnapBlackPoint = linePhotoColorSnapBlackWhite.BlackPoint;
            // The color snap bounds are identical to Line's: 0 on each channel for black and 255
            // for white, non-adaptive.
            linePhotoColorSnapBlackPoint.IsAdaptive = false;
            linePhotoColorSnapBlackPoint.Value.Value0 = 0;
            linePhotoColorSnapBlackPoint.Value.Value1 = 0;
            linePhotoColorSnapBlackPoint.Value.Value2 = 0;
            LantavoBlackWhitePointSetting linePhotoColorSnapWhitePoint = linePhotoColorSnapBlackWhite.WhitePoint;
            linePhotoColorSnapWhitePoint.IsAdaptive = false;
            linePhotoColorSnapWhitePoint.Value.Value0 = 255;
            linePhotoColorSnapWhitePoint.Value.Value1 = 255;
            linePhotoColorSnapWhitePoint.Value.Value2 = 255;

            // Add the preset to the system user list
            SystemUserList.AddListEntry(LinePhotoEntry);

            // Add default entry for "Photo" preset
            LantavoScanQualityPreset PhotoEntry = new LantavoScanQualityPreset
            {
                Id = 3,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.Photo
            }.SetLocalizedDisplayName("ScanQualityPreset_Photo_Name", "Photo");
            // Photo keeps the same mode flags and scanner id as the other two presets.
            PhotoEntry.BlackAndWhiteOrGrayMode = LantavoColorMode.BlackAndWhite;
            PhotoEntry.BlackAndWhiteOrGrayActive = true;
            PhotoEntry.ColorActive = true;
            PhotoEntry.ScannerId = -1;

            // Set scanner specific settings
            LantavoScannerSpecificSetting photoScannerSetting = PhotoEntry.ScannerSetting;
            // Photo original type with automatic threshold off. Background removal and despeckle
            // are both off and sharpness is 2. Threshold 9 is still stored as in the other
            // presets.
            photoScannerSetting.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.ImagePhoto;
            photoScannerSetting.AutomaticThresholdMode = false;
            photoScannerSetting.Threshold = 9;
            photoScannerSetting.Sharpness = 2;
            photoScannerSetting.RemoveBackground = false;
            photoScannerSetting.Despeckle = false;

            // Adjust scan quality filters for mono scan
            LantavoScanFilterChainMono photoMonoFilter = PhotoEntry.FilterChainMono;
            // Black and White Point - Default
            LantavoFilterBlackWhitePoint photoMonoBlackWhitePoint = photoMonoFilter.BlackWhitePoint;
            // The mono chain again uses the shared 0/255 fixed points.
            photoMonoBlackWhitePoint.KeepSaturation = false; // Disable keeping saturation
            LantavoBlackWhitePointSetting photoMonoBlackPoint = photoMonoBlackWhitePoint.BlackPoint;
            photoMonoBlackPoint.IsAdaptive = false;
            photoMonoBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting photoMonoWhitePoint = photoMonoBlackWhitePoint.WhitePoint;
            photoMonoWhitePoint.IsAdaptive = false;
            photoMonoWhitePoint.Value.Value0 = 255;
            // Snap Black White Threshold - Default
            LantavoFilterSnapBlackWhite photoMonoSnapBlackWhite = photoMonoFilter.SnapBlackWhite;
            // The mono snap uses 0 and 255, non-adaptive, as in Line and Line/Photo.
            LantavoBlackWhitePointSetting photoMonoSnapBlackPoint = photoMonoSnapBlackWhite.BlackPoint;
            photoMonoSnapBlackPoint.IsAdaptive = false;
            photoMonoSnapBlackPoint.Value.Value0 = 0;
            LantavoBlackWhitePointSetting photoMonoSnapWhitePoint = photoMonoSnapBlackWhite.WhitePoint;
            photoMonoSnapWhitePoint.IsAdaptive = false;
            photoMonoSnapWhitePoint.Value.Value0 = 255;

            // Adjust scan quality filters for color scan
            LantavoScanFilterChainColor photoColorFilter = PhotoEntry.FilterChainColor;
            // Black and White Point
            LantavoFilterBlackWhitePoint photoColorBlackWhitePoint = photoColorFilter.BlackWhitePoint;
            // Black point - Adaptive
            LantavoBlackWhitePointSetting photoColorBlackPoint = photoColorBlackWhitePoint.BlackPoint;
            // The adaptive color black point matches Line/Photo: Fraction 3, not colorized, value
            // 0 on each channel.
            photoColorBlackPoint.IsAdaptive = true;
            photoColorBlackPoint.IsColorized = false; // No colorized selection
            photoColorBlackPoint.Fraction = 3;
            photoColorBlackPoint.Value.Value0 = 0;
            photoColorBlackPoint.Value.Value1 = 0;
            photoColorBlackPoint.Value.Value2 = 0;
            // White point - Adaptive
            LantavoBlackWhitePointSetting photoColorWhitePoint = photoColorBlackWhitePoint.WhitePoint;
            // The adaptive white point matches Line/Photo: Fraction 8, not colorized, value 255 on
            // each channel.
            photoColorWhitePoint.IsAdaptive = true;
            photoColorWhitePoint.IsColorized = false; // No colorized selection
            photoColorWhitePoint.Fraction = 8;
            photoColorWhitePoint.Value.Value0 = 255;
            photoColorWhitePoint.Value.Value1 = 255;
            photoColorWhitePoint.Value.Value2 = 255;
            // Gamma Adjust
            LantavoFilterGammaAdjust photoColorGammaAdjust = photoColorFilter.GammaAdjust;
            // Gamma is neutral 1.0 on each channel with GammaIsCmy, the same as Line/Photo.
            photoColorGammaAdjust.GammaIsCmy = true;
            photoColorGammaAdjust.Gamma.Value0 = 1.0;
            photoColorGammaAdjust.Gamma.Value1 = 1.0;
            photoColorGammaAdjust.Gamma.Value2 = 1.0;
            // Snap Grey
            LantavoScanFilterChainColor photoSnapGreyFilterChain = photoColorFilter;
            // Photo sets the snap-grey low saturation to 0 instead of the 15 used by Line and
            // Line/Photo. This is the only color-chain value in which Photo differs from
            // Line/Photo.
            photoSnapGreyFilterChain.SnapGrey.InputSaturationLow = 0;
            // Sharp Smooth
            LantavoFilterSharpSmooth photoSharpSmooth = photoColorFilter.SharpSmooth;
            // The sharpen/smooth settings are identical to Line/Photo: SmartSmooth, levels 200.0
            // and -100.0, the same limits and radius 140.0.
            photoSharpSmooth.Mode = LantavoSharpSmoothMode.SmartSmooth;
            photoSharpSmooth.AdaptiveSharpLevel = 200.0;
            photoSharpSmooth.AdaptiveSharpLimit = 21.8262349908638;
            photoSharpSmooth.AdaptiveSmoothLevel = -100.0;
            photoSharpSmooth.AdaptiveSmoothLimit = 3.2253583770613505;
            photoSharpSmooth.FilterRadius = 140.0;
            // Snap Black White Threshold
            LantavoFilterSnapBlackWhite photoColorSnapBlackWhite = photoColorFilter.SnapBlackWhite;
            LantavoBlackWhitePointSetting photoColorSnapBlackPoint = photoColorSnapBlackWhite.BlackPoint;
            // The color snap bounds are again 0/0/0 and 255/255/255, non-adaptive, after which
            // Photo is appended as the third and last system entry.
            photoColorSnapBlackPoint.IsAdaptive = false;
            photoColorSnapBlackPoint.Value.Value0 = 0;
            photoColorSnapBlackPoint.Value.Value1 = 0;
            photoColorSnapBlackPoint.Value.Value2 = 0;
            LantavoBlackWhitePointSetting photoColorSnapWhitePoint = photoColorSnapBlackWhite.WhitePoint;
            photoColorSnapWhitePoint.IsAdaptive = false;
            photoColorSnapWhitePoint.Value.Value0 = 255;
            photoColorSnapWhitePoint.Value.Value1 = 255;
            photoColorSnapWhitePoint.Value.Value2 = 255;

            // Add the preset to the system user list
            SystemUserList.AddListEntry(PhotoEntry);
        }
    }
}
