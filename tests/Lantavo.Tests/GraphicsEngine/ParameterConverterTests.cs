/*
 * Checks the option text LantavoGraphicsEngineParameterConverter writes for the graphics engine.
 * It covers filter lines for rotation, mirroring and scaling, the HPGL read setup with its
 * viewport and the legacy options it takes, PostScript import options, ICC parameters, the filter
 * chain of each color space, and stamps. Most assertions look for fragments of the returned
 * string, so the spacing and parentheses are part of what is checked.
 */
namespace Lantavo.Tests.GraphicsEngine
{
    using System;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using Xunit;

    public class ParameterConverterTests
    {
        /// <summary>
        /// At 254 dpi a millimetre is 10 pixels, so the millimetre values of the rectangles below
        /// come out times ten.
        /// </summary>
        private static readonly LantavoResolution Dpi254 = new LantavoResolution(254);

        [Fact]
        public void RotationMirrorAndScalingBecomeFilterLines()
        {
            // A turn of Right90 is written as an angle of 270.
            Assert.Contains("/rotate=(/angle=270)", LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(LantavoRotation.Right90));
            // The mirrored axis follows the rotation: Left270 gives mirror_y and Full180 gives
            // mirror_x.
            Assert.Equal("/mirror_y" + Environment.NewLine, LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(LantavoMirroring.FixedMirror, LantavoRotation.Left270));
            Assert.Equal("/mirror_x" + Environment.NewLine, LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(LantavoMirroring.FixedMirror, LantavoRotation.Full180));
            // Automatic mirroring writes nothing.
            Assert.Empty(LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(LantavoMirroring.Automatic, LantavoRotation.Right90));
            Assert.Contains("/scale=(/x_factor=0.5 /y_factor=2 /scale_method=median)", LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(0.5, 2));
        }

        [Fact]
        public void HpglReadCutsTheAreaAndWritesPensAndLegacyOptions()
        {
            // The additional parameter holds legacy options: -S with four clip values and -p for
            // pen 3.
            var setting = new LantavoHpglSetting { PenWidthByFile = false, AdditionalParameter = "-S 400,0,1000,800 -p 3,50,0.7" };
            setting.HpglPens.Add(new LantavoHpglPen { PenNumber = 2, Width = 0.35, Color = new LantavoRgbColorValue(255, 0, 0) });

            var setup = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadHpglString("a.plt", 0, LantavoColorMode.Color, Dpi254, setting,
                new LantavoMillimeterRectangle(10, 20, 100, 50), LantavoRotation.Right90, 0.1, 0, 0, false);

            Assert.StartsWith("/hg=(/in=a.plt /bits=25 /rgb_24=Y ", setup);
            // The rectangle (10, 20, 100, 50) mm at 10 pixels per mm gives offsets 100 and 200 and
            // sizes 1000 and 500.
            Assert.Contains("/viewport_hpgl=(/xoffs=100 /yoffs=200 /xsize=1000 /ysize=500)", setup);
            Assert.Contains("/skip_x=(/offset=0  /len=500)", setup);
                        // With PenWidthByFile false the width of pen 2 comes from the setting; its
                        // color is not in this fragment.
                        Assert.Contains("/do_pen=(/nr=2 /w=0.35)", setup);
            // The clip is written as an arithmetic expression over the values 1000 and 400, not as
            // a computed number.
            Assert.Contains("/xsize=((1000-400)/40*25.4*7200)", setup);
            // The one value 50 of the -p option goes into all three color components.
            Assert.Contains("/do_pen=( /nr=3 /r=50 /g=50 /b=50 /w=0.7)", setup);

            // Whitespace after the last clip value still closes the viewport before the read group.
            setting.AdditionalParameter = "-S 400,0 ";
            // The y offset is the last clip value here; its expression has to end with the closing
            // parentheses even though the option has a trailing space.
            Assert.Contains("/yoffs=(0/40*25.4*7200)))", LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadHpglString("a.plt", 0, LantavoColorMode.Color, Dpi254, setting,
                new LantavoMillimeterRectangle(10, 20, 100, 50), LantavoRotation.Right90, 0.1, 0, 0, false));
        }

        [Fact]
        public void PostscriptImportInMonochromeSetsDitherAndLineWidth()
        {
            var psSetting = new LantavoPsSetting { DitherMode = LantavoPostscriptDitherModeEx.ClusteredDot, ScreenFrequency = 90, MinLineWidth = LantavoPostscriptMinLineWidth.LineSize2, NoInterpolation = true };

            var setup = LantavoGraphicsEngineParameterConverter.GetAdditionalParameterForPostscriptImport(LantavoColorMode.Monochrome, psSetting, Dpi254, null);
            var colorSetup = LantavoGraphicsEngineParameterConverter.GetAdditionalParameterForPostscriptImport(LantavoColorMode.Color, psSetting, Dpi254, null);

            Assert.Contains("/dorrelor_bw_mode=lekip /lpi=90 /do_icc=Y ", setup);
            // LineSize2 becomes a minimum line width of 0.2 mm.
            Assert.Contains("/min_line_width_mm=0.2 ", setup);
            Assert.Contains("/arg_extra=-dInterpolateControl=0 ", setup);
            Assert.DoesNotContain("dorrelor_bw_mode", colorSetup);
            // Automatic has no bit depth, so it throws; color in DeviceCmyk gives 32 bits.
            Assert.ThrowsAny<ArgumentException>(() => LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(LantavoColorMode.Automatic, LantavoColorManagementColorSpace.None));
            Assert.Equal(32, LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(LantavoColorMode.Color, LantavoColorManagementColorSpace.DeviceCmyk));
        }

        [Fact]
        public void IccForPostscriptFollowsTheColorSpace()
        {
            var icc = new LantavoIccContainer { ColorSpace = LantavoColorManagementColorSpace.DeviceCmyk, FallbackOutputColorSpace = LantavoColorManagementColorSpace.DeviceCmyk, OutputProfile = "out.icc", CmykInputIccProfileFileName = "in.icc", UseX3Profile = true, EnableOverprint = true };

            var cmyk = LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(icc);
            icc.ColorSpace = LantavoColorManagementColorSpace.Lab;
            icc.RenderingIntent = LantavoRenderingIntent.Saturation;
            var lab = LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(icc);

            // For CMYK the input profile, the output profile as the post-render profile, and the
            // CMYK output are all written.
            Assert.Contains("/icc_cmyk=in.icc /arg_extra=\"-sPostRenderProfile=out.icc\"/arg_extra=\"-dUsePDFX3Profile=0\"/output=cmyk ", cmyk);
            Assert.Contains("/use_dorrelor_spot_device=Y ", cmyk);
            Assert.Contains("/intent=saturation ", lab);
            // For Lab a lab.icm output profile is written instead of OutputProfile, and the
            // rendering intent is written as saturation.
            Assert.Contains("/icc_out=lab.icm /do_icc=Y /output=labu /icc_override=icc_file_always ", lab);
            icc.ColorSpace = LantavoColorManagementColorSpace.None;
            // With no color space there is no ICC setup, and an ArgumentException is thrown.
            Assert.Throws<ArgumentException>(() => LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(icc));
        }

        [Fact]
        public void FilterChainWritesOnlyTheFiltersOfItsColorSpace()
        {
            var chain = new LantavoFilterChain();
            chain.BlackWhitePoint.KeepSaturation = true;
            chain.BlackWhitePoint.BlackPoint.Value.Value0 = 20;
            chain.SnapGrey.InputSaturationLow = 15;
            chain.SnapGrey.OutputSaturationHigh = 200;
            chain.AutoThreshold.Active = true;
            chain.ModifyMonochrome.Invert = true;

            var rgb = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(chain, LantavoFilterChainColorSpace.Rgb);
            var gray = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(chain, LantavoFilterChainColorSpace.Grayscale);

            // Black 20 is set for all channels and white stays 255; the saturation values not set
            // come out as 255, 25 and 0.
            Assert.Contains("/shsm_jane=(/black_in=(/all=20) /white_in=(/all=255) /snap_to_grey=Y /sat_out_max=255 /sat_in_1=15 /sat_in_2=25 /sat_out_1=0 /sat_out_2=200 ", rgb);
            // Auto threshold is written only for grayscale: it is missing here and present in the
            // gray chain.
            Assert.DoesNotContain("auto_threshold1", rgb);
            // KeepSaturation appears as no_clamp_bw_point=Y.
            Assert.Contains("/bw_point=(/no_clamp_bw_point=Y /black_point=20 /white_point=255)", gray);
            Assert.Contains("/auto_threshold1=(", gray);
            Assert.Contains("/invert", gray);
        }

        [Fact]
        public void StampWithTextAndStampWithImageOnly()
        {
            var stamp = new LantavoStampSetting { TextContent = " Line1\r\nLine2 ", TextFontHeight = 10, Anchor = LantavoAnchorPage.TopLeft, TextFontIsBold = true, TextFontIsUnderline = true };
            var area = new LantavoMillimeterRectangle(0, 0, 100, 100);

            var text = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(stamp, area, 2, LantavoRotation.Right90, LantavoColorMode.Color);
            // The stamp image has to be a file, so a temporary one is made and then deleted after
            // both setups are built.
            var image = System.IO.Path.GetTempFileName();
            var imageOnly = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(new LantavoStampSetting { TextContent = null, ImagePath = image, ImageWidth = 30 }, area, 1, LantavoRotation.Reset, LantavoColorMode.Color);
            System.IO.File.Delete(image);

            // The text is trimmed, and the CRLF line break becomes the \x01 character.
            Assert.StartsWith("/ng_label=(/text=\"Line1\x01Line2\" ", text);
            // Bold and underline together give style 5.
            Assert.Contains("/style=5 ", text);
            Assert.Contains("/angle=270 ", text);
            // The top-left anchor, with the page turned by Right90, comes out as x=1, y=0.
            Assert.Contains("/rel_placement=(/x=1 /y=0)", text);
            Assert.Contains("/text_height_mm=10 ", text);
            // With null text no text field is written, only the image and its width.
            Assert.DoesNotContain("/text=", imageOnly);
            Assert.Contains("/n_image=\"" + image + "\" /image_width_mm=30 ", imageOnly);
        }
    }
}
