/*
 * Turns job, filter, colour-management, stamping and import settings into parameter text for the
 * graphics engine, built by joining pieces from
 * LantavoGraphicsEngineParameterCreator.CreateParameterString and CreateParameterGroup. Public
 * entry points such as GetGraphicsEngineSetupFileReadString, GetGraphicsEngineSetupFilterChain,
 * GetGraphicsEngineSetupPrintQualitySetting and the ICC builders switch on file type, colour mode
 * or colour space and hand off to private builders; where nothing applies they return an empty
 * string. Many finished statements pass through AddFilterSetupLine, which trims them and ends each
 * with a newline so callers can concatenate the results. A nested parser and reader translate the
 * free-form additional option string of an HPGL setting into the same parameter syntax. The only
 * shared static state is MaximumTextRenderSize and UseCheckGamutExtended, which are read later
 * when stamps and ICC rendering intents are built.
 */
namespace De.Lantavo.GraphicsEngine
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.LantavoJobDefinition;

    /// <summary>
    ///     This static class provides methods for converting objects of the distributor structure
    ///     to 'hand crafted' strings that the GraphicsEngineFactory can process. Please verify the
    ///     resulting strings for completeness BEFORE using them in the factory! This class WILL NOT
    ///     perform ANY verification as to validity of values!
    /// </summary>
    public static class LantavoGraphicsEngineParameterConverter
    {

        /// <summary>
        /// Profile name written as icc_out and icc_lab whenever the target is Lab ("labu" output),
        /// both in the PostScript builder and in the two raster builders and the input-to-output
        /// builder.
        /// </summary>
        private const string ICC_PROFILE_FILENAME_LAB = "lab.icm";
        /// <summary>
        /// Text of the diagonal stamp produced by GetEvaluationStampGraphicsEngineSetup.
        /// </summary>
        private const string EVALUATION_LABEL_TEXT = "Feature not licensed";
        /// <summary>
        /// Lower bound enforced by the MaximumTextRenderSize setter; the stamp builder also writes
        /// this fixed value as max_text_len, separate from the configurable render_size_limit.
        /// </summary>
        private const int MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE = 100;
        /// <summary>
        /// Divisor for the sharpen strength when no filter radius is set: a SharpValue of 100 is
        /// written as strength 25.
        /// </summary>
        private const double SHARP_FUDGE_FACTOR = 4d;

        /// <summary>
        /// Reference white in the 0..255 Lab encoding used here (L 255, a and b offset to 128).
        /// GetGraphicsEngineSetupFilterLab compares the custom white point with it, and a white
        /// equal to it together with a black L of 0 produces no black/white settings.
        /// </summary>
        private static readonly LantavoLabColorValue _pureLabWhite = new LantavoLabColorValue(255, 128, 128);
        /// <summary>
        /// Backing field of MaximumTextRenderSize. It starts at the floor of 100 and only the
        /// property setter changes it, clamping on the way in.
        /// </summary>
        private static int _maximumTextRenderSize = MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE;

        /// <summary>
        /// Translates a compact string of dash-prefixed single-character switches into engine
        /// parameter text. LantavoDorrelorOptionReader supplies characters and tokens; each
        /// recognised switch appends one fragment to _gffString. For example "-k -G50,30" yields "
        /// /do_truetype_text /raster_density=(50/100) /graylevel_vector=(30/100)".
        /// </summary>
        private sealed class LantavoDorrelorOptionParser
        {
            /// <summary>
            /// Reader owned by this parser; ParseString points it at a new string before each
            /// parse, so one parser instance handles one string at a time.
            /// </summary>
            private readonly LantavoDorrelorOptionReader _optionReader;
            /// <summary>
            /// Accumulates the translated fragments. ParseString resets it to empty at the start,
            /// and every DoDorrelorOption method only appends to it.
            /// </summary>
            private string _gffString;

            /// <summary>
            /// The parser holds no option state besides the reader and the accumulated text, so a
            /// fresh instance can be created per parse, as
            /// GetGraphicsEngineSetupHpglSettingInnerString does.
            /// </summary>
            public LantavoDorrelorOptionParser()
            {
                _optionReader = new LantavoDorrelorOptionReader();
            }

            /// <param name="paraString">will be empty if not present</param>
            /// <param name="isDone">the last parameter did not terminate with "," so the whole command is parsed</param>
            /// <returns> true if the para was not empty</returns>
            private bool ReadOptionalPara(out string paraString, ref bool isDone)
            {
                // When an earlier call already found the end of the command, nothing is read and
                // paraString stays empty, so later positional parameters are simply skipped.
                paraString = string.Empty;
                if (isDone == false)
                {
                    _optionReader.SkipWhitespace();
                    paraString = _optionReader.ReadText();
                }

                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar();
                }
                else
                {
                    isDone = true;
                }

                // An empty parameter such as the middle one in "-p1,,3" still consumes its comma
                // but returns false, so its fragment is not written.
                return paraString.Length != 0;
            }

            /// <summary>
            /// Handles "-S": reads up to four comma-separated values and writes them as arithmetic
            /// text for the engine to evaluate. Example "-S100,200,300,400" gives " /viewport=(
            /// /xoffs=(100/40*25.4*7200) /yoffs=(200/40*25.4*7200) /xsize=((300-100)/40*25.4*7200)
            /// /ysize=((400-200)/40*25.4*7200))". Only the first value is read unconditionally; the
            /// rest depend on a following comma.
            /// </summary>
            private void DoDorrelorOptionClipLimits()
            {
                // Default used by the ysize expression when no y offset follows, so "-S10,20"
                // leaves yoffs out and a later ysize would subtract "0".
                string yoffsString = "0";
                _gffString += " /viewport=(";
                // The x offset string is kept because the xsize expression subtracts it from the x
                // end value.
                string xoffsString = _optionReader.ReadText();
                _gffString += " /xoffs=(" + xoffsString + "/40*25.4*7200)";
                // Whitespace is skipped first because ReadText stops in front of whitespace, and
                // the comma test must see the next real character.
                _optionReader.SkipWhitespace();
                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar(); // eat the "," char
                    yoffsString = _optionReader.ReadText();
                    _gffString += " /yoffs=(" + yoffsString + "/40*25.4*7200)";
                }

                _optionReader.SkipWhitespace();
                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar(); // eat the "," char
                    string xsizeString = _optionReader.ReadText();
                    // The size is written as "(size-offset)/40*25.4*7200", scaled like the offsets.
                    _gffString += " /xsize=((" + xsizeString + "-" + xoffsString + ")/40*25.4*7200)";
                }

                _optionReader.SkipWhitespace();
                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar(); // eat the "," char
                    string ysizeString = _optionReader.ReadText();
                    _gffString += " /ysize=((" + ysizeString + "-" + yoffsString + ")/40*25.4*7200)";
                }

                // Closes the group opened above; it is written whichever of the optional values
                // were present.
                _gffString += ")";
            }

            /// <summary>
            /// Handles "-G": the first value becomes raster_density divided by 100 and an optional
            /// second value graylevel_vector divided by 100, both as expression text, so "-G50"
            /// writes only the raster part.
            /// </summary>
            private void DoDorrelorOptionGray()
            {
                string rasterString = _optionReader.ReadText();
                _gffString += " /raster_density=(" + rasterString + "/100)";
                _optionReader.SkipWhitespace();
                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar(); // eat the "," char
                    string vectorString = _optionReader.ReadText();
                    _gffString += " /graylevel_vector=(" + vectorString + "/100)";
                }
            }

            /// <summary>
            /// Handles "-Y": with one value it is used for both min_halftone_vector and
            /// min_halftone_raster, so "-Y5" writes both as 5, while "-Y5,7" writes vector 5 and
            /// raster 7.
            /// </summary>
            private void DoDorrelorOptionMinHalftone()
            {
                string halftoneVectorString = _optionReader.ReadText();
                _gffString += " /min_halftone_vector=" + halftoneVectorString;
                _optionReader.SkipWhitespace();
                if (_optionReader.PeekCharOptional() == ',')
                {
                    _optionReader.ReadChar(); // eat the "," char
                    string halftoneRasterString = _optionReader.ReadText();
                    _gffString += " /min_halftone_raster=" + halftoneRasterString;
                }
                else
                {
                    _gffString += " /min_halftone_raster=" + halftoneVectorString;
                }
            }

            /// <summary>
            /// Handles "-D": the single token becomes the value of assumed_rtl_dpi through the
            /// shared parameter creator.
            /// </summary>
            private void DoDorrelorOptionRtlDpi()
            {
                string rtl = _optionReader.ReadText();

                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("assumed_rtl_dpi", rtl);
            }

            /// <summary>
            /// Handles "-F": the token, which may be quoted to keep spaces such as "Arial Bold",
            /// becomes truetype_font_name.
            /// </summary>
            private void DoDorrelorOptionFontName()
            {
                string fontname = _optionReader.ReadText();
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("truetype_font_name", fontname);
            }

            /// <summary>
            /// Handles "-p": each group of three comma-separated values opens one do_pen group with
            /// nr, a single grey value used for r, g and b, and w. "-p1,2,3,4,5,6" yields two
            /// groups, ( /nr=1 /r=2 /g=2 /b=2 /w=3) and ( /nr=4 /r=5 /g=5 /b=5 /w=6).
            /// </summary>
            private void DoDorrelorOptionPenSettings()
            {
                bool isDone = false;
                // The loop continues while the third parameter of a group was followed by a comma;
                // a group that ends early still writes its opening and closing text with the
                // parameters it had.
                do
                {
                    string paraString;

                    _gffString += " /do_pen=(";
                    if (ReadOptionalPara(out paraString, ref isDone))
                    {
                        _gffString += " /nr=" + paraString;
                    }

                    if (ReadOptionalPara(out paraString, ref isDone))
                    {
                        // One value is written to all three colour channels, so a pen defined here
                        // is always grey.
                        _gffString += " /r=" + paraString + " /g=" + paraString + " /b=" + paraString;
                    }

                    if (ReadOptionalPara(out paraString, ref isDone))
                    {
                        _gffString += " /w=" + paraString;
                    }

                    _gffString += ")";
                } while (isDone == false);
            }

            /// <summary>
            /// Handles "-Z": the token is prefixed with "mode=" and passed as the value of
            /// dither_options_fill, so "-Z3" passes "mode=3".
            /// </summary>
            private void DoDorrelorOptionDitherFill()
            {
                string modeString = _optionReader.ReadText();
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_fill", "mode=" + modeString);
            }

            /// <summary>
            /// Handles "-N" in the same way as "-Z", but for dither_options_line.
            /// </summary>
            private void DoDorrelorOptionDitherLine()
            {
                string modeString = _optionReader.ReadText();
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_line", "mode=" + modeString);
            }

            /// <summary>
            /// Handles "-h" in the same way as "-Z", but for dither_options_raster.
            /// </summary>
            private void DoDorrelorOptionDitherRaster()
            {
                string modeString = _optionReader.ReadText();
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_raster", "mode=" + modeString);
            }

            /// <summary>
            /// Handles "-W": the token is written unchanged as line_width_offset_px.
            /// </summary>
            private void DoDorrelorOptionLineWidthOffset()
            {
                string offsetString = _optionReader.ReadText();

                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("line_width_offset_px", offsetString);
            }

            /// <summary>
            /// Handles "-:": forces min_width_pu to 0 and writes the token as min_width_px, so
            /// "-:2" gives " /min_width_pu=0 /min_width_px=2".
            /// </summary>
            private void DoDorrelorOptionMinWidth()
            {
                string lineWidthString = _optionReader.ReadText();
                _gffString += " /min_width_pu=0";
                _gffString += " /min_width_px=" + lineWidthString;
            }

            /// <summary>
            /// Handles "-a" without reading an argument; it switches on both do_merge and
            /// do_merge_override.
            /// </summary>
            private void DoDorrelorOptionMerge()
            {
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", "Y");
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge_override", "Y");
            }

            /// <summary>
            /// Handles "-2" without an argument by writing is_default_source_transparent as N.
            /// </summary>
            private void DoDorrelorOptionSrcXpar()
            {
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("is_default_source_transparent", "N");
            }

            /// <summary>
            /// Handles "-9" without an argument by writing text_default_16bit as Y.
            /// </summary>
            private void DoDorrelorOptionText16Bit()
            {
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("text_default_16bit", "Y");
            }

            /// <summary>
            /// Handles "-e" without an argument by writing do_round_end_cappings as N.
            /// </summary>
            private void DoDorrelorOptionEndCappings()
            {
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_round_end_cappings", "N");
            }

            private void DoDorrelorOptionBlack()
            {
                // NOTE: no value or "Y": create pure black, which is the same as omitting this parameter
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_black_only", "Y");
            }

            /// <summary>
            /// Handles "-c"; it writes enable_pen_overrides as N, whereas "-u" writes the same name
            /// as a bare flag through DoDorrelorOptionGenericFlag.
            /// </summary>
            private void DoDorrelorOptionDisablePenOverrides()
            {
                _gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("enable_pen_overrides", "N");
            }

            /// <summary>
            /// Appends a bare flag with no value, for example " /do_auto_rotate" for "-R".
            /// </summary>
            private void DoDorrelorOptionGenericFlag(string gffOptionName)
            {
                _gffString += " /" + gffOptionName;
            }

            /// <summary>
            /// Reads one switch: leading whitespace, a '-', then exactly one character as the
            /// option name. At the end of the string ReadChar throws InvalidOperationException,
            /// which is how ParseString's loop ends.
            /// </summary>
            private void ParseOneOption()
            {
                _optionReader.SkipWhitespace();

                char minusChar = _optionReader.ReadChar();
                // A character other than '-' has already been consumed when this returns, so
                // ParseString's loop moves past unexpected characters one per call, including the
                // arguments of unknown switches.
                if (minusChar != '-')
                {
                    // error: expected an option name (minus character) BUT WE IGNORE THIS SIMPLY STOP WORKING
                    return;
                }

                char firstOptionChar = _optionReader.ReadChar();
                // Option names are a single character and case-sensitive: "-p" sets pens while
                // "-P" sets photo raster mode.
                string optionName = string.Empty + firstOptionChar;

                ParseOneOptionOptionName(optionName);
            }

            /// <summary>
            /// Maps the one-character name to its handler. Names not listed fall through with no
            /// output, and their arguments are then skipped by ParseOneOption as non-dash
            /// characters.
            /// </summary>
            private void ParseOneOptionOptionName(string optionName)
            {
                switch (optionName)
                {
                    case "S":
                        DoDorrelorOptionClipLimits();
                        break;
                    case "G":
                        DoDorrelorOptionGray();
                        break;
                    case "Y":
                        DoDorrelorOptionMinHalftone();
                        break;
                    case "D":
                        DoDorrelorOptionRtlDpi();
                        break;
                    case "F":
                        DoDorrelorOptionFontName();
                        break;
                    case "p":
                        DoDorrelorOptionPenSettings();
                        break;
                    case "Z":
                        DoDorrelorOptionDitherFill();
                        break;
                    case "N":
                        DoDorrelorOptionDitherLine();
                        break;
                    case "h":
                        DoDorrelorOptionDitherRaster();
                        break;
                    case "W":
                        DoDorrelorOptionLineWidthOffset();
                        break;
                    case ":":
                        DoDorrelorOptionMinWidth();
                        break;
                    case "A":
                        DoDorrelorOptionGenericFlag("do_reduce_to_inked_area");
                        break;
                    case "X":
                        DoDorrelorOptionGenericFlag("do_inked_area");
                        break;
                    case "b":
                        DoDorrelorOptionGenericFlag("do_add_border");
                        break;
                    case "a":
                        DoDorrelorOptionMerge();
                        break;
                    case "k":
                        DoDorrelorOptionGenericFlag("do_truetype_text");
                        break;
                    case "R":
                        DoDorrelorOptionGenericFlag("do_auto_rotate");
                        break;
                    case "P":
                        DoDorrelorOptionGenericFlag("do_photo_raster_mode");
                        break;
                    case "u":
                        DoDorrelorOptionGenericFlag("enable_pen_overrides");
                        break;
                    case "c":
                        DoDorrelorOptionDisablePenOverrides();
                        break;
                    case "e":
                        DoDorrelorOptionEndCappings();
                        break;
                    case "r":
                        DoDorrelorOptionBlack();
                        break;
                    case "2":
                        DoDorrelorOptionSrcXpar();
                        break;
                    case "9":
                        DoDorrelorOptionText16Bit();
                        break;
                }
            }

            /// <summary>
            /// Returns the translated text for the whole option string, or an empty string for null
            /// or empty input. Parsing stops when the reader runs past the end; fragments appended
            /// before that point are kept.
            /// </summary>
            public string ParseString(string additionalOptionString)
            {
                _gffString = string.Empty;
                // Skipping null and empty input also keeps SetString from being called with null,
                // since it reads the string's Length.
                if (string.IsNullOrEmpty(additionalOptionString) == false) // some optimization
                {
                    _optionReader.SetString(additionalOptionString);

                    try
                    {
                        // The loop has no exit condition of its own; it ends when ReadChar or
                        // PeekChar throws InvalidOperationException at the end of the string.
                        while (true)
                        {
                            ParseOneOption();
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // end of string reached
                        // ignore this simple by stopping
                    }
                }

                return _gffString;
            }
        }

        /// <summary>
        /// Cursor over the option string with three access styles: ReadChar and PeekChar throw
        /// InvalidOperationException at the end, PeekCharOptional returns a sentinel instead, and
        /// ReadText reads one token. The parser relies on those exceptions to detect the end.
        /// </summary>
        private sealed class LantavoDorrelorOptionReader
        {
            /// <summary>
            /// Text being read; set by SetString and not changed afterwards.
            /// </summary>
            private string _additionalOptionString;
            /// <summary>
            /// Position of the next character, from 0 up to _endIndex; ReadChar advances it and
            /// UnReadChar steps it back.
            /// </summary>
            private int _index;
            /// <summary>
            /// Length of the current string; _index equal to it means all characters are consumed.
            /// </summary>
            private int _endIndex;

            /// <summary>
            /// Starts reading a new string from its first character. The argument must not be null
            /// because its Length is read.
            /// </summary>
            public void SetString(string st)
            {
                _additionalOptionString = st;
                _index = 0;
                _endIndex = _additionalOptionString.Length;
            }

            private static bool IsWhitespace(char ch)
            {
                // Recognises only space, tab, carriage return, line feed and form feed; other
                // Unicode spaces count as ordinary text characters.
                return (ch == ' ') || (ch == '\t') || (ch == '\r') || (ch == '\n') || (ch == '\f');
            }

            public void SkipWhitespace()
            {
                // Nothing to skip at the end of the string.
                if (_index == _endIndex)
                {
                    // Returning here avoids the peek loop at the end of the string.
                    return;
                }

                // Whitespace that runs to the end of the string stops at its end, where
                // PeekCharOptional gives no whitespace.
                while (IsWhitespace(PeekCharOptional()))
                {
                    ReadChar();
                }
            }

            /// <summary>
            /// Unlike PeekCharOptional, throws at the end; ReadText uses it right after stepping
            /// back one character.
            /// </summary>
            public char PeekChar()
            {
                if (_index == _endIndex)
                {
                    throw new InvalidOperationException("Cannot peek after last character");
                }

                return _additionalOptionString[_index];
            }

            public char PeekCharOptional()
            {
                if (_index == _endIndex)
                {
                    return '\u00FF';
                }

                return _additionalOptionString[_index];
            }

            /// <summary>
            /// Returns the current character and advances; at the end it throws
            /// InvalidOperationException, which both ReadText and ParseString use to detect the end
            /// of the string.
            /// </summary>
            public char ReadChar()
            {
                if (_index == _endIndex)
                {
                    throw new InvalidOperationException("Cannot read after last character");
                }

                char result = _additionalOptionString[_index];
                _index++;
                return result;
            }

            /// <summary>
            /// Steps back one character so the last one read is seen again; at position 0 nothing
            /// happens.
            /// </summary>
            private void UnReadChar()
            {
                if (_index > 0)
                {
                    _index--;
                }
            }

            /// <summary>
            /// Reads one token. Leading whitespace is skipped; a quoted token runs to the closing
            /// quote and keeps spaces and commas, while an unquoted token stops before whitespace
            /// or a comma, which stay unread for the caller. "Arial Bold",3 gives Arial Bold and
            /// leaves ",3"; 50,30 gives 50 and leaves ",30".
            /// </summary>
            public string ReadText()
            {
                // reads up to an optional ',' char, but may have quotes
                bool hasQuote = false;
                bool hasBackslash = false;
                // Characters are appended one by one, so the length of result tells the exception
                // handler whether anything was read.
                string result = string.Empty;

                try
                {
                    char ch;

                    // skip whitespace
                    do
                    {
                        // Reaching the end while still in leading whitespace throws with an empty
                        // result, which the handler below passes on to the caller.
                        ch = ReadChar();
                    } while (IsWhitespace(ch));

                    // unread last char
                    UnReadChar();

                    // The opening quote is consumed and not stored; two quotes in a row yield an
                    // empty token without an exception.
                    if (PeekChar() == '"')
                    {
                        hasQuote = true;
                        ReadChar();
                    }

                    bool isDone = false;
                    do
                    {
                        // Inside quotes, the end of the string before a closing quote throws here;
                        // the handler then returns the characters collected so far.
                        ch = ReadChar();
                        if (hasQuote)
                        {
                            // The closing quote ends the token and, like the opening one, is not
                            // added to the result.
                            if (ch == '"')
                            {
                                if (hasBackslash)
                                {
                                    hasBackslash = false;
                                }
                                else
                                {
                                    isDone = true;
                                }
                            }
                        }
                        else
                        {
                            // Stepping back leaves the comma or whitespace for the caller, which
                            // uses it to decide whether another parameter follows.
                            if (IsWhitespace(ch) || (ch == ','))
                            {
                                isDone = true;
                                UnReadChar();
                            }
                        }

                        if (isDone == false)
                        {
                            result += ch;
                        }
                    } while (isDone == false);
                }
                catch (InvalidOperationException)
                {
                    // end of string reached
                    if (result.Length == 0)
                    {
                        // Rethrown only when nothing was read, so a token that runs to the end of
                        // the string is returned normally and only a missing token reaches
                        // ParseString as end of input.
                        throw;
                    }

                    // a whitespace terminated string or the end of string while not in quote was handled - we output the result
                }

                // An empty string is returned without an exception when the token was an empty
                // quoted string or the first character was a comma.
                return result;
            }
        }

        /// <summary>
        ///     The maximum render size is set upon GraphicsEngineFactory initialization, but following
        ///     this it is configurable anytime. For a full overview information on why we need the size
        ///     cut off, please have a look at the detailed description in the factory code. But
        ///     following one short passage for understanding: The render size is the length in pixels
        ///     of the whole text at given resolution. The specified work has to be rendered to a bitmap
        ///     of exactly this size at first i. e. some characters could mostly be shorter than others.
        ///     This is no error per se, but it can be if you then want to print or display this text
        ///     scaled. The imaginary word "Bb" with the size of 50 would leed to an abnormal small font
        ///     rendition B and to a rendition of the full earlier render size of b. But with a render
        ///     size cut off of 100 the following character would only be rendered to bitmap of the
        ///     given render size. If the text is scaled up to that pixel size it is equal for any
        ///     character contained.
        /// </summary>
        public static int MaximumTextRenderSize
        {
            // Read by GetGraphicsEngineSetupStamping as the render_size_limit of stamp text.
            get { return _maximumTextRenderSize; }
            // Values below 100 are raised to 100: setting 50 stores 100, while 300 is stored
            // unchanged.
            set { _maximumTextRenderSize = Math.Max(MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE, value); }
        }

        /// <summary>
        ///     Provides a parameter string containing the given value, that can be safely be appended
        ///     to a GraphicsEngine setup string.
        /// </summary>
        /// <param name="value">The alpha value as LantavoRgbColorValue to write as parameter.</param>
        /// <returns>The parameter string, or String.Empty if an error occurred.</returns>
        public static string CreateParameterString(string name, LantavoRgbColorValue value)
        {
            // Writes an RGB colour as a named group; when all three channels are equal a single
            // "all" entry replaces r, g and b, so (200,200,200) becomes one all=200 entry and
            // (200,10,10) becomes r, g and b entries.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentException("Empty string", "name");
            } 

            string innerValueString;

            // The comparison is on the stored values, so a colour like (0,0,0) also uses the "all"
            // form.
            if (value.ValueR == value.ValueG && value.ValueR == value.ValueB)
            {
                // Channel values are formatted with the invariant culture so the engine never sees
                // locale-specific digits.
                innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("all", value.ValueR.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("r", value.ValueR.ToString(CultureInfo.InvariantCulture)) +
                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("g", value.ValueG.ToString(CultureInfo.InvariantCulture)) +
                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("b", value.ValueB.ToString(CultureInfo.InvariantCulture));
            }

            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(name, innerValueString);
        }

        /// <summary>
        ///     Provides a parameter string containing the given value, that can be safely be appended
        ///     to a GraphicsEngine setup string.
        /// </summary>
        /// <param name="value">The color value as LantavoLabColorValue to write as parameter.</param>
        /// <returns>The parameter string, or String.Empty if an error occurred.</returns>
        public static string CreateParameterString(string name, LantavoLabColorValue value)
        {
            // Writes a Lab colour as a named group with L, a and b entries in that order; unlike
            // the RGB overload there is no shortened form for equal channels.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentException("Empty string", "name");
            } 

            string innerValueString;

            // Values are formatted with the invariant culture; they are written as stored, with no
            // offset or clamping in this method.
            innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("L", value.ValueL.ToString(CultureInfo.InvariantCulture)) +
                               LantavoGraphicsEngineParameterCreator.CreateParameterString("a", value.ValueA.ToString(CultureInfo.InvariantCulture)) +
                               LantavoGraphicsEngineParameterCreator.CreateParameterString("b", value.ValueB.ToString(CultureInfo.InvariantCulture));

            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(name, innerValueString);
        }
        
        /// <summary>
        /// Maps an image format to the reader type name. Tiff and Tiff2000TPlus share "tif", and
        /// Automatic asks the engine to detect the type; any other value throws ArgumentException.
        /// </summary>
        private static string GetParamsFromFiletype(LantavoImageDataFormat dataFormat)
        {
            switch (dataFormat)
            {
                case LantavoImageDataFormat.Automatic:
                    return "detect";
                case LantavoImageDataFormat.Bmp:
                    return "bmp";
                case LantavoImageDataFormat.Gif:
                    return "gif";
                case LantavoImageDataFormat.Jpeg:
                    return "jpg";
                case LantavoImageDataFormat.Jpeg2000:
                    return "j2k";
                case LantavoImageDataFormat.Tiff:
                case LantavoImageDataFormat.Tiff2000TPlus:
                    return "tif";
                case LantavoImageDataFormat.Iff:
                    return "iff";
                case LantavoImageDataFormat.Tga:
                    return "tga";
                case LantavoImageDataFormat.Pcx:
                    return "pcx";
                case LantavoImageDataFormat.Pcd:
                    return "pcd";
                case LantavoImageDataFormat.Png:
                    return "png";
                case LantavoImageDataFormat.Ldf:
                    return "ldf";
                // Formats not listed, including new enum members, fail here instead of producing
                // an unknown type name.
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not translatable for graphics engine", dataFormat), "dataFormat");
            }
        }

        /// <summary>
        /// Maps the RGB clamp mode to its engine keyword. An unknown value is traced as an error
        /// and yields an empty string, so the parameter is left out of the group it belongs to.
        /// </summary>
        private static string CreateParameterString(string name, LantavoClampRgb value)
        {
            switch (value)
            {
                case LantavoClampRgb.Clip:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, "clip");
                case LantavoClampRgb.Scale:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, "scale");
                case LantavoClampRgb.Simple:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, "simple");
                default:
                    LantavoTracer.TraceError("Invalid LantavoClampRgb {0}", value);
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// Maps the descreen mode to its engine keyword. An unknown value is traced and written as
        /// "default", so the parameter is never missing from the shsm_jane group.
        /// </summary>
        private static string CreateParameterString(string name, LantavoDescreenMode value)
        {
            string innerParameterString;
            switch (value)
            {
                case LantavoDescreenMode.Default:
                    innerParameterString = "default";
                    break;
                case LantavoDescreenMode.LSteered:
                    innerParameterString = "l_steered";
                    break;
                case LantavoDescreenMode.LOnly:
                    innerParameterString = "l_only";
                    break;
                case LantavoDescreenMode.Mixed:
                    innerParameterString = "mixed";
                    break;
                case LantavoDescreenMode.SnapToGrey:
                    innerParameterString = "snap_to_grey";
                    break;
                case LantavoDescreenMode.RgbLSteered:
                    innerParameterString = "rgb_l_steered";
                    break;
                case LantavoDescreenMode.RgbLOnly:
                    innerParameterString = "rgb_l_only";
                    break;
                // RgbMixed is written with the same keyword as Mixed and LabMixed.
                case LantavoDescreenMode.RgbMixed:
                    innerParameterString = "mixed";
                    break;
                case LantavoDescreenMode.RgbSnapToGrey:
                    innerParameterString = "rgb_snap_to_grey";
                    break;
                case LantavoDescreenMode.LabLSteered:
                    innerParameterString = "lab_l_steered";
                    break;
                case LantavoDescreenMode.LabLOnly:
                    innerParameterString = "lab_l_only";
                    break;
                case LantavoDescreenMode.LabMixed:
                    innerParameterString = "mixed";
                    break;
                case LantavoDescreenMode.LabSnapToGrey:
                    innerParameterString = "lab_snap_to_grey";
                    break;
                default:
                    innerParameterString = "default";
                    LantavoTracer.TraceError("Invalid LantavoDescreenMode {0}", value);
                    break;
            }

            return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, innerParameterString);
        }
        
        /// <summary>
        /// Builds the four settings of one despeckle-type step, all named after the prefix:
        /// "fill_hole" gives fill_hole, fill_hole_neighbor_is_8, fill_hole_size and
        /// fill_hole_area_size. An inactive setting yields an empty string, which
        /// GetGraphicsEngineSetupFilter(LantavoFilterModifyMonochrome) checks.
        /// </summary>
        private static string GetGraphicsEngineSetupDespeckle(string prefix, LantavoDespeckleSetting options)
        {
            string result = string.Empty;

            if (options.Active)
            {
                // FilterSize and RelativeAreaSize are cast to int, so any fractional part is
                // dropped before writing.
                result = LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix, options.Active)
                      + LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_neighbor_is_8", options.AllPixelNeighbors)
                      + LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_size", (int)options.FilterSize)
                      + LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_area_size", (int)options.RelativeAreaSize);
            }

            return result;
        }

        /// <summary>
        /// Turns one Lab colour exchange into an ex_color/to_color pair followed by the shift
        /// options. The Lab values are carried in an RGB colour object: L in the R slot and a and b
        /// offset by 128 into G and B, so L 50, a -20, b 30 becomes 50, 108, 158.
        /// </summary>
        private static string GetGraphicsEngineSetupExchange(LantavoColorExchange colorExchange)
        {
            // Convert.ToInt16 throws OverflowException for values outside the short range; the
            // (short) cast on L does not check.
            var sourceColor = new LantavoRgbColorValue {ValueR = (short)colorExchange.SourceColor.ValueL, ValueG = Convert.ToInt16(colorExchange.SourceColor.ValueA + 128), ValueB = Convert.ToInt16(colorExchange.SourceColor.ValueB + 128)};
            var targetColor = new LantavoRgbColorValue { ValueR = (short) colorExchange.TargetColor.ValueL, ValueG = Convert.ToInt16(colorExchange.TargetColor.ValueA + 128), ValueB     = Convert.ToInt16(colorExchange.TargetColor.ValueB + 128) };
            string parameters = CreateParameterString("ex_color", sourceColor) + CreateParameterString("to_color", targetColor);

            // A radius of zero or less leaves color_radius out so the engine uses its own default.
            if (colorExchange.ExchangeRadius > 0)
            {
                parameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("color_radius", (int)colorExchange.ExchangeRadius);
            }

            // Appended to every exchange entry as fixed text.
            parameters += " /l_factor=2.55 /mode=shift";

            return parameters;
        }

        /// <summary>
        /// Builds one exchange_color group holding an "/entry " block per colour exchange, but only
        /// for the Lab colour space and an active filter. An empty exchange list produces no group
        /// at all.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterColorExchange filterColorExchange, LantavoFilterChainColorSpace colorSpace)
        {
            string result = string.Empty;
            string entries = string.Empty;

            if (colorSpace == LantavoFilterChainColorSpace.Lab && filterColorExchange.Active)
            {
                foreach (LantavoColorExchange colorExchange in filterColorExchange.ColorExchanges)
                {
                    entries += @"/entry " + GetGraphicsEngineSetupExchange(colorExchange);
                }

                // Checking the joined text instead of the list count means a group is written only
                // when at least one entry produced text.
                if (!string.IsNullOrEmpty(entries))
                {
                    result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("exchange_color", entries);
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the sharpen/smooth filter from the mode and filter radius: a radius of 0 uses
        /// the simple sharp_new, smooth_new or shsm_new groups, any other radius uses shsm_jane
        /// with Gaussian width. Only RGB, Gray and Lab produce output; Off and other colour spaces
        /// return an empty string.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterSharpSmooth filterSharpSmooth, LantavoFilterChainColorSpace colorSpace)
        {
            string result = string.Empty;

            if (colorSpace == LantavoFilterChainColorSpace.Rgb || colorSpace == LantavoFilterChainColorSpace.Gray || colorSpace == LantavoFilterChainColorSpace.Lab)
                switch (filterSharpSmooth.Mode)
                {
                    case LantavoSharpSmoothMode.Off:
                        break;
                    case LantavoSharpSmoothMode.Sharpen:
                        // Strength is SharpValue divided by SHARP_FUDGE_FACTOR, so 60 becomes 15.
                        if (filterSharpSmooth.FilterRadius == 0)
                        {
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("sharp_new",
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                                                                            "strength",
                                                                                            filterSharpSmooth.SharpValue /
                                                                                            SHARP_FUDGE_FACTOR) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
                        }
                        else
                        {
                            // For shsm_jane, sharpening uses smooth_value 0 and sharp_value 1 with
                            // both factors set to SharpValue percent: 60 becomes 0.6.
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("shsm_jane", 
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value",0) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", 1) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", filterSharpSmooth.SharpValue*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor",filterSharpSmooth.SharpValue*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um",filterSharpSmooth.FilterRadius) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered",filterSharpSmooth.GreySteered) +
                                                                                        CreateParameterString("mode",filterSharpSmooth.DescreenMode) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey",filterSharpSmooth.SimpleGrey) +
                                                                                        CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode));
                        }
                        break;
                    case LantavoSharpSmoothMode.Smooth:
                        // The smooth strength is cast to int, so 12.7 is written as 12.
                        if (filterSharpSmooth.FilterRadius == 0)
                        {
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("smooth_new",
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                                                                            "strength",
                                                                                            (int)filterSharpSmooth.SmoothValue) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
                        }
                        else
                        {
                            // Smoothing reuses shsm_jane with the factors negated: SmoothValue 40
                            // becomes -0.4 for both factors.
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("shsm_jane",
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value", 0) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", 1) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", -filterSharpSmooth.SmoothValue*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor", -filterSharpSmooth.SmoothValue*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", filterSharpSmooth.FilterRadius) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered", filterSharpSmooth.GreySteered) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey", filterSharpSmooth.SimpleGrey) +
                                                                                        CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode) +
                                                                                        CreateParameterString("mode", filterSharpSmooth.DescreenMode));
                        }
                        break;
                    case LantavoSharpSmoothMode.Adaptive:
                        // The adaptive strengths go through DescreenValueToStrength, while the
                        // limits are written as given.
                        if (filterSharpSmooth.FilterRadius == 0)
                        {
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("shsm_new",
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                                                                            "smooth",
                                                                                            filterSharpSmooth.AdaptiveSmoothLimit) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp",
                                                                                                                                              filterSharpSmooth.AdaptiveSharpLimit) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("strength_smooth",
                                                                                                                                              filterSharpSmooth.
                                                                                                                                                  AdaptiveSmoothLevel.
                                                                                                                                                  DescreenValueToStrength()) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("strength_sharp",
                                                                                                                                              filterSharpSmooth.
                                                                                                                                                  AdaptiveSharpLevel.
                                                                                                                                                  DescreenValueToStrength()) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
                        }
                        else
                        {
                            // With a radius, the adaptive limits and levels are scaled by 0.01, so
                            // a smooth limit of 30 becomes smooth_value 0.3.
                            result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("shsm_jane",
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value", filterSharpSmooth.AdaptiveSmoothLimit * 0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", filterSharpSmooth.AdaptiveSharpLimit * 0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", filterSharpSmooth.AdaptiveSmoothLevel*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor", filterSharpSmooth.AdaptiveSharpLevel*0.01) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", filterSharpSmooth.FilterRadius) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered", filterSharpSmooth.GreySteered) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("transfer_factor", filterSharpSmooth.TransferFactor) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("primal_transfer", filterSharpSmooth.PrimalTransfer) +
                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey", filterSharpSmooth.SimpleGrey) +
                                                                                        CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode) +
                                                                                        CreateParameterString("mode", filterSharpSmooth.DescreenMode));
                        }
                        break;
                }

            return result;
        }

        /// <summary>
        /// Builds the monochrome modification step: despeckle and hole filling are grouped in
        /// modify_bw only for the Monochrome colour space and only if at least one is active. The
        /// invert flag is handled separately below.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterModifyMonochrome filterModifyMonochrome, LantavoFilterChainColorSpace colorSpace)
        {
            string result = string.Empty;

            if (colorSpace == LantavoFilterChainColorSpace.Monochrome)
            {
                string innerBuffer = GetGraphicsEngineSetupDespeckle("despeckle", filterModifyMonochrome.Despeckle) +
                                     GetGraphicsEngineSetupDespeckle("fill_hole", filterModifyMonochrome.HoleFilling);

                if (!string.IsNullOrEmpty(innerBuffer))
                {
                    result += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("modify_bw", innerBuffer);
                }
            }

            // Invert is appended for any colour space, even when the modify_bw group was not
            // written.
            if (filterModifyMonochrome.Invert)
            {
                result += LantavoGraphicsEngineParameterCreator.CreateParameterString("invert");
            }

            return result;
        }

        /// <summary>
        /// Builds the auto_threshold1 group, only for Gray and an active filter; otherwise the
        /// result is empty.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterAutoThreshold filterAutoThreshold, LantavoFilterChainColorSpace colorSpace)
        {
            string result = string.Empty;

            if (colorSpace == LantavoFilterChainColorSpace.Gray && filterAutoThreshold.Active)
            {
                string parameters;

                // The radius is written either as pixels (radius) or as millimetres (radius_mm),
                // never both.
                if (filterAutoThreshold.RadiusIsPixel)
                {
                    parameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("radius", filterAutoThreshold.Radius);
                }
                else
                {
                    parameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("radius_mm", filterAutoThreshold.Radius);
                }

                // Two values are transformed on the way: min_white is 255 minus MinimumWhite, so
                // 200 becomes 55, and offset is negated, so 5 becomes -5. The chop and maximum
                // values are cast to int.
                parameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("chop_black", (int)filterAutoThreshold.ChopBlack) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("chop_white", (int)filterAutoThreshold.ChopWhite) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("max_black", (int)filterAutoThreshold.MaximumBlack) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("min_white", 255 - filterAutoThreshold.MinimumWhite) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", -filterAutoThreshold.Offset) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("contrast", filterAutoThreshold.DifferenceFactor);

                result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("auto_threshold1", parameters);
            }

            return result;
        }
        
        /// <summary>
        /// Dispatches the black/white point step by colour space: RGB with or without snap-grey,
        /// Lab with gamma adjust, Gray with the point alone, and an empty string for Monochrome and
        /// Cmyk.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection, LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterSnapGrey filterSnapGrey, LantavoFilterChainColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case LantavoFilterChainColorSpace.Rgb:
                    // GetGraphicsEngineSetupFilterChain passes null when KeepSaturation is off, so
                    // the snap-grey step is then written separately.
                    if (filterSnapGrey == null)
                    {
                        return GetGraphicsEngineSetupFilterRgb(filterBlackWhitePoint, filterGreyCorrection);
                    }
                    return GetGraphicsEngineSetupFilterRgb(filterBlackWhitePoint, filterGreyCorrection, filterSnapGrey);
                case LantavoFilterChainColorSpace.Lab:
                    return GetGraphicsEngineSetupFilterLab(filterBlackWhitePoint, filterGammaAdjust);
                case LantavoFilterChainColorSpace.Gray:
                    return GetGraphicsEngineSetupFilterGrey(filterBlackWhitePoint);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Builds RGB black/white input points and the grey table, then hands them as innerParams
        /// to the snap-grey builder so everything ends up in one shsm_jane group. If nothing is set
        /// there and snap-grey is at its neutral values, the result is empty.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection, LantavoFilterSnapGrey filterSnapGrey)
        {
            string imporExportSetup = String.Empty;

            (bool isFracted, LantavoRgbColorValue black, LantavoRgbColorValue white) = filterBlackWhitePoint.CreateFractionedBlackWhiteColor();

            // CreateFractionedBlackWhiteColor decides whether any black/white values are written;
            // when it returns false, black_in and white_in are left out.
            if (isFracted)
            {
                imporExportSetup += CreateParameterString("black_in", black) + CreateParameterString("white_in", white);
            }

            if (filterGreyCorrection.Active)
            {
                string greyTable = String.Empty;

                // Each grey correction becomes one "rgb" colour group; the order of the list is
                // kept in the table.
                foreach (LantavoGreyCorrection exChange in filterGreyCorrection.GreyCorrections)
                {
                    var greyCorrection = new LantavoRgbColorValue(exChange.Value.Value0, exChange.Value.Value1, exChange.Value.Value2);
                    greyTable += CreateParameterString("rgb", greyCorrection);
                }
                if (!String.IsNullOrEmpty(greyTable))
                {
                    // The table text is trimmed and passed through MaskPercentCharacters before
                    // being wrapped by hand in a grey_tbl group.
                    imporExportSetup += "/grey_tbl=(" + greyTable.Trim().MaskPercentCharacters() + ") ";
                }
            }

            return GetGraphicsEngineSetupFilter(filterSnapGrey, LantavoFilterChainColorSpace.Rgb, imporExportSetup);
        }

        /// <summary>
        /// Builds the RGB black/white and grey-table step as a stand-alone flt/create group, used
        /// when snap-grey is written on its own line. It returns an empty string when neither part
        /// produced text.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection)
        {
            string resultString = String.Empty;
            string innerValueString = String.Empty;

            (bool isFracted, LantavoRgbColorValue black, LantavoRgbColorValue white) = filterBlackWhitePoint.CreateFractionedBlackWhiteColor();

            if (isFracted)
            {
                // no_clamp_bw_point and bw_mode 0 are written together with the black and white
                // colours, and only when those colours are present.
                innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true) +
                                   CreateParameterString("black", black) +
                                   CreateParameterString("white", white) +
                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("bw_mode", 0);
            }

            if (filterGreyCorrection.Active)
            {
                string greyTable = String.Empty;

                foreach (LantavoGreyCorrection exChange in filterGreyCorrection.GreyCorrections)
                {
                    var greyCorrection = new LantavoRgbColorValue(exChange.Value.Value0, exChange.Value.Value1, exChange.Value.Value2);
                    greyTable += CreateParameterString("rgb", greyCorrection);
                }

                if (!String.IsNullOrEmpty(greyTable))
                {
                    // tbl_change is added only together with a non-empty grey table.
                    innerValueString += "/grey_tbl=(" + greyTable.Trim().MaskPercentCharacters() + ") " + LantavoGraphicsEngineParameterCreator.CreateParameterString("tbl_change", true);
                }
            }

            if (!String.IsNullOrEmpty(innerValueString))
            {
                // The inner text is trimmed and then nested twice, producing a flt group
                // containing a create group.
                resultString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("flt", LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", innerValueString.Trim()));
            }

            return resultString;
        }

        /// <summary>
        /// Writes Gray black and white points as integers in a bw_point group when
        /// CreateFractionedBlackWhiteGray reports values; otherwise returns an empty string.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterGrey(LantavoFilterBlackWhitePoint filterBlackWhitePoint)
        {
            string resultString = String.Empty;
            (bool isFracted, short blackGray, short whiteGray) = filterBlackWhitePoint.CreateFractionedBlackWhiteGray();
            if (isFracted)
            {
                resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point",
                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true) +
                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("black_point", (int) blackGray) +
                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("white_point", (int) whiteGray));
            }

            return resultString;
        }

        /// <summary>
        /// Builds the Lab bw_point group from black L, a custom white point and the gamma adjust
        /// settings. When black is 0, white equals _pureLabWhite and no gamma adjust is set,
        /// nothing is written.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterLab(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGammaAdjust filterGammaAdjust)
        {
            string resultString = String.Empty;
            byte blackLabL = 0;

            // A negative black value keeps the default of 0. Convert.ToByte throws
            // OverflowException for values above the byte range.
            if (filterBlackWhitePoint.BlackPoint.Value.Value0 >= 0)
            {
                blackLabL = Convert.ToByte(filterBlackWhitePoint.BlackPoint.Value.Value0);
            }

            byte whiteLabL = 255;
            byte whiteLabA = 128;
            byte whiteLabB = 128;

            // A negative white L keeps the whole white point at its default of 255/128/128,
            // including a and b.
            if (filterBlackWhitePoint.WhitePoint.Value.Value0 >= 0)
            {
                whiteLabL = Convert.ToByte(filterBlackWhitePoint.WhitePoint.Value.Value0);
                // a and b are offset by 128 and clamped to 0..255: an a of -200 gives -72 and is
                // written as 0, an a of 10 gives 138.
                whiteLabA = Convert.ToByte(Math.Min(255, Math.Max(0, filterBlackWhitePoint.WhitePoint.Value.Value1 + 128)));
                whiteLabB = Convert.ToByte(Math.Min(255, Math.Max(0, filterBlackWhitePoint.WhitePoint.Value.Value2 + 128)));
            }

            var customWhitePoint = new LantavoLabColorValue(whiteLabL, whiteLabA, whiteLabB);
            string innerValueString = String.Empty;
            // ValueEquals is called with true as its second argument; the result decides whether
            // bw_mode, black_point and white_point_lab are written.
            if (blackLabL > 0 || !customWhitePoint.ValueEquals(_pureLabWhite, true))
            {
                innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("bw_mode", filterBlackWhitePoint.KeepSaturation) +
                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("black_point", (int)blackLabL) +
                                   CreateParameterString("white_point_lab", customWhitePoint);
            }

            // Gamma adjust text is added to the same bw_point group, so the group exists if either
            // part is non-empty.
            string adjustGammaSetup = CreateFilterGammaAdjustSetup(filterGammaAdjust);
            if (!string.IsNullOrEmpty(innerValueString) || !string.IsNullOrEmpty(adjustGammaSetup))
            {
                resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point", innerValueString + adjustGammaSetup);
            }

            return resultString;
        }

        /// <summary>
        /// Writes brightness, green/red and blue/yellow adjustments when any of them differs from
        /// zero by more than 0.001; all three are then written, including the ones that are zero.
        /// </summary>
        private static string CreateFilterGammaAdjustSetup(LantavoFilterGammaAdjust filterGammaAdjust)
        {
            string resultString = string.Empty;

            if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001) ||
                !LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaGreenRed, 0.001) ||
                !LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaBlueYellow, 0.001))
            {
                resultString = LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gamma", filterGammaAdjust.Brightness) +
                               LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gr", filterGammaAdjust.GammaGreenRed) +
                               LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_by", filterGammaAdjust.GammaBlueYellow);
            }
            return resultString;
        }

        /// <summary>
        /// Writes only the brightness as gamma, and only when it differs from zero by more than
        /// 0.001; used for Gray when the plain gamma is 1.
        /// </summary>
        private static string CreateFilterBrightnessAdjustSetup(LantavoFilterGammaAdjust filterGammaAdjust)
        {
            string resultString = string.Empty;

            if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001))
            {
                resultString = LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma", filterGammaAdjust.Brightness);
            }
            return resultString;
        }

        /// <summary>
        /// Builds gamma and colour-balance steps for RGB and Gray; Lab, Monochrome and Cmyk give an
        /// empty string. For RGB up to two flt/create groups are written, one for the per-channel
        /// gamma and one for brightness and colour balance.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterRgbGrayAdjust(LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterChainColorSpace colorSpace)
        {
            string resultString = string.Empty;

            switch (colorSpace)
            {
                case LantavoFilterChainColorSpace.Rgb:
                    // no_clamp_bw_point leads the gamma group text.
                    string innerValueString = LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true);

                    bool createNewFilter;
                    // A single "all" value is used only when the first gamma is not 1 and all
                    // three are equal, so (1.2,1.2,1.2) writes all=1.2 while (1,1,1) and (1.2,1,1)
                    // write separate r, g and b values.
                    if (filterGammaAdjust.Gamma.Value0 != 1 && filterGammaAdjust.Gamma.AllSameValue(3))
                    {
                        createNewFilter = true;
                        innerValueString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gamma", LantavoGraphicsEngineParameterCreator.CreateParameterString("all", filterGammaAdjust.Gamma.Value0));
                    }
                    else
                    {
                        createNewFilter = true;
                        innerValueString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gamma", LantavoGraphicsEngineParameterCreator.CreateParameterString("r", filterGammaAdjust.Gamma.Value0) +
                                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("g", filterGammaAdjust.Gamma.Value1) +
                                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("b", filterGammaAdjust.Gamma.Value2));
                    }

                    // createNewFilter is set to true in both branches above, so the gamma group is
                    // written for every RGB chain.
                    if (createNewFilter)
                    {
                        innerValueString +=  LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma_is_cmy", filterGammaAdjust.GammaIsCmy);

                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("flt", LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", innerValueString));
                    }

                    // Same 0.001 tolerance as CreateFilterGammaAdjustSetup; when all three are
                    // near zero the second group is left out.
                    if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001) ||
                        !LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaGreenRed, 0.001) ||
                        !LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaBlueYellow, 0.001))
                    {
                        string innerValue2String = LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gamma=all", filterGammaAdjust.Brightness) +
                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gr", filterGammaAdjust.GammaGreenRed) +
                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_by", filterGammaAdjust.GammaBlueYellow);

                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("flt", LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", innerValue2String));
                    }

                    break;
                case LantavoFilterChainColorSpace.Gray:
                    // For Gray only the first gamma value counts; a value of exactly 1 falls back
                    // to writing brightness alone, if it is set.
                    if (filterGammaAdjust.Gamma.Value0 != 1)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point", LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma", filterGammaAdjust.Gamma.Value0));
                    }
                    else
                    {
                        string adjustBrightnessSetup = CreateFilterBrightnessAdjustSetup(filterGammaAdjust);
                        if (!string.IsNullOrWhiteSpace(adjustBrightnessSetup))
                        {
                            resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point", adjustBrightnessSetup);
                        }
                    }

                    break;
            }

            return resultString;
        }

        /// <summary>
        /// Builds the lab_adjust group for the Lab colour space when any saturation index or the
        /// contrast is non-zero. All five values are written then, converted by
        /// LabGammaIndexToValue and LabSetContrastToIndex.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterLabAdjust(LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterChainColorSpace colorSpace)
        {
            string resultString = string.Empty;

            if (colorSpace == LantavoFilterChainColorSpace.Lab)
            {
                if (filterGammaAdjust.Saturation.GammaAPlus != 0 ||
                    filterGammaAdjust.Saturation.GammaBPlus != 0 ||
                    filterGammaAdjust.Saturation.GammaAMinus != 0 ||
                    filterGammaAdjust.Saturation.GammaBMinus != 0 ||
                    filterGammaAdjust.Contrast != 0)
                {
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("lab_adjust",
                                                                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("a_plus_gamma", filterGammaAdjust.Saturation.GammaAPlus.LabGammaIndexToValue()) +
                                                                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("a_minus_gamma", filterGammaAdjust.Saturation.GammaAMinus.LabGammaIndexToValue()) +
                                                                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("b_plus_gamma", filterGammaAdjust.Saturation.GammaBPlus.LabGammaIndexToValue()) +
                                                                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("b_minus_gamma", filterGammaAdjust.Saturation.GammaBMinus.LabGammaIndexToValue()) +
                                                                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("l_contrast", filterGammaAdjust.Contrast.LabSetContrastToIndex()));
                }
            }

            return resultString;
        }

        /// <summary>
        /// Dispatches the snap-black-white step: RGB writes an rgb_cut group, Gray a bw_point group
        /// with cut values, and other colour spaces an empty string.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterSnapBlackWhite filterSnapBlackWhite, LantavoFilterChainColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case LantavoFilterChainColorSpace.Rgb:
                    return GetGraphicsEngineSetupFilterRgb(filterSnapBlackWhite);
                case LantavoFilterChainColorSpace.Gray:
                    return GetGraphicsEngineSetupFilterGrey(filterSnapBlackWhite);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Writes black and white RGB colours in an rgb_cut group when
        /// CreateFractionedBlackWhiteColor reports values.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterSnapBlackWhite filterSnapBlackWhite)
        {
            string resultString = String.Empty;

            (bool fracted, LantavoRgbColorValue black, LantavoRgbColorValue white) = filterSnapBlackWhite.CreateFractionedBlackWhiteColor();

            if (fracted)
            {
                resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("rgb_cut", CreateParameterString("black", black) + CreateParameterString("white", white));
            }

            return resultString;
        }

        /// <summary>
        /// Writes black_cut and white_cut as integers in a bw_point group when
        /// CreateFractionedBlackWhiteGray reports values.
        /// </summary>
        private static string GetGraphicsEngineSetupFilterGrey(LantavoFilterSnapBlackWhite filterSnapBlackWhite)
        {
            string resultString = String.Empty;

            (bool fracted, short blackGrey, short whiteGrey) = filterSnapBlackWhite.CreateFractionedBlackWhiteGray();

            if (fracted)
            {
                resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point",
                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("black_cut", (int) blackGrey) +
                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("white_cut", (int) whiteGrey));
            }

            return resultString;
        }

        /// <summary>
        /// Builds the RGB snap-grey step as a shsm_jane group, optionally prefixed by innerParams
        /// from the black/white builder. Outside RGB the result is empty.
        /// </summary>
        private static string GetGraphicsEngineSetupFilter(LantavoFilterSnapGrey filterSnapGrey, LantavoFilterChainColorSpace colorSpace, string innerParams)
        {
            string resultString = string.Empty;
            if (colorSpace == LantavoFilterChainColorSpace.Rgb)
            {
                // The group is written when innerParams has text or the snap-grey settings differ
                // from neutral: output maximum not 255 or input and output saturation points not
                // equal.
                if (!string.IsNullOrEmpty(innerParams) || filterSnapGrey.OutputSaturationMaximum != 255|| 
                    filterSnapGrey.InputSaturationLow != filterSnapGrey.OutputSaturationLow || 
                    filterSnapGrey.InputSaturationHigh != filterSnapGrey.OutputSaturationHigh)
                {
                    byte outputMaximum = filterSnapGrey.OutputSaturationMaximum;

                    byte inputLow = filterSnapGrey.InputSaturationLow;
                    byte outputLow = filterSnapGrey.OutputSaturationLow;
                    // Second input point derived from the first: inputLow 50 gives 60 and 244
                    // gives 254, while 0 or values from 245 up give 255.
                    double inputHigh;

                    //InputHigh significant difference to the low value and inside the shsm_jane logic value range
                    if ((inputLow > 0) && (inputLow + 10 < 255))
                    {
                        inputHigh = inputLow + 10;
                    }
                    //InputHigh significant bigger then the low value, but outside the shsm_jane logic value range
                    else if ((inputLow > 0) && (Math.Round(inputLow * 2d) < 255))
                    {
                        inputHigh = Math.Round(inputLow * 2d);
                    }
                    else
                    {
                        inputHigh = 255;
                    }

                    // The filter's own high output value is written unchanged as sat_out_2, and
                    // gauss_width_um is fixed at 0.
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("shsm_jane", innerParams +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("snap_to_grey", true) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_max", outputMaximum) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_in_1", inputLow) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_in_2", inputHigh) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_1", outputLow) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_2", filterSnapGrey.OutputSaturationHigh) +
                              LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", 0));
                }
            }
            return resultString;
        }

        /// <summary>
        /// Shared setting read when rendering intents are chosen and when gamut warnings are built;
        /// it affects every later call that produces ICC parameters.
        /// </summary>
        public static bool UseCheckGamutExtended { get; set; }

        /// <summary>
        ///     Provides a parameter string containing the given value, that can be safely be appended
        ///     to a GraphicsEngine setup string.
        /// </summary>
        /// <param name="value">LantavoRenderingIntent value.</param>
        /// <param name="gamutWarning">When set true, shows an red tinted image preview</param>
        /// <param name="useCheckGamutEx">Use color aware gamut limiting of out-of-gamut colors</param>
        /// <returns>The parameter string, or String.Empty if an error occurred.</returns>
        public static string CreateParameterString(string name, LantavoRenderingIntent value, bool gamutWarning, bool useCheckGamutEx)
        {
            // Maps the rendering intent to its keyword. Saturation is written as "perceptual" when
            // both a gamut warning and extended gamut checking are requested; other unknown values
            // throw ArgumentException.
            string intent;

            switch (value)
            {
                case LantavoRenderingIntent.Absolute:
                    intent = "absolute";
                    break;
                case LantavoRenderingIntent.Perceptual:
                    intent = "perceptual";
                    break;
                case LantavoRenderingIntent.Relative:
                    intent = "relative";
                    break;
                case LantavoRenderingIntent.Saturation:
                    // The ICC builders in this class that pass false, false for these flags keep
                    // "saturation" unchanged.
                    if (gamutWarning && useCheckGamutEx)
                    {
                        intent = "perceptual";
                    }
                    else
                    {
                        intent = "saturation";
                    }
                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid rendering intent {0}", value), "value");
            }

            return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, intent);
        }

        /// <summary>
        /// Returns render bits per colour mode: 8 for gray, 1 for monochrome, and for DeviceRgb 32
        /// when the managed colour space is DeviceCmyk or DeviceMonochrome, else 24. Other modes
        /// throw.
        /// </summary>
        public static int ConvertColorModeToRenderBits(LantavoColorMode color, LantavoColorManagementColorSpace colorSpace)
        {
            switch (color)
            {
                case LantavoColorMode.DeviceRgb:
                    return colorSpace == LantavoColorManagementColorSpace.DeviceCmyk || colorSpace == LantavoColorManagementColorSpace.DeviceMonochrome ? 32 : 24;
                case LantavoColorMode.GrayScale:
                    return 8;
                case LantavoColorMode.Monochrome:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException("color", color, "Invalid color value");
            }
        }

        #region Gff Creation for ICP/Import Jobs ---------------------------------------------------------------------

        /// <summary>
        /// Converts a millimetre area of interest to pixel cut_x, cut_y, cut_len and cut_lin values
        /// using the horizontal dpi for x and width and the vertical dpi for y and height. A
        /// rectangle with zero area yields an empty string.
        /// </summary>
        public static string GetGraphicsEngineSetupRectangleInnerString(LantavoMillimeterRectangle rectangle, LantavoResolution resolution)
        {
            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            string parameters = String.Empty;

            if (rectangle.Area > 0)
            {
                // The zero-dpi check only applies when there is an area to convert, so a zero-area
                // rectangle with zero resolution is accepted.
                if (resolution.HorizontalDpi == 0 || resolution.VerticalDpi == 0)
                {
                    throw new ArgumentException("Cannot calculate area of interest with zero resolution");
                }

                long xOffsetPixel = rectangle.Position.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
                long yOffsetPixel = rectangle.Position.Top.FromMillimeterToPixel(resolution.VerticalDpi);
                long widthPixel = rectangle.Size.Width.FromMillimeterToPixel(resolution.HorizontalDpi);
                long heightPixel = rectangle.Size.Height.FromMillimeterToPixel(resolution.VerticalDpi);

                parameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_x", xOffsetPixel) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_y", yOffsetPixel) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_len", widthPixel) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_lin", heightPixel);
            }

            return parameters;
        }

        /// <summary>
        /// Writes a config group with x_dpi and y_dpi as its own setup line. A horizontal dpi of 0
        /// yields an empty string, without checking the vertical dpi.
        /// </summary>
        public static string GetGraphicsEngineSetupResolutionString(LantavoResolution resolution)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            string setupString = string.Empty;

            if (resolution.HorizontalDpi != 0)
            {
                setupString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config",
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", resolution.HorizontalDpi) +
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("y_dpi", resolution.VerticalDpi));
            }

            return AddFilterSetupLine(setupString);
        }

        /// <summary>
        /// Converts a millimetre border to pixels through ToPixelBorder and writes it as a border
        /// group on its own line; a horizontal dpi of 0 yields an empty string.
        /// </summary>
        public static string GetGraphicsEngineSetupBorderString(LantavoMillimeterBorder border, LantavoResolution resolution)
        {
            if (border == null)
            {
                throw new ArgumentNullException("border");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            string setupString = string.Empty;

            if (resolution.HorizontalDpi != 0)
            {
                var pixelBorder = border.ToPixelBorder(resolution);

                setupString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("border",
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("t", pixelBorder.Top) +
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("l", pixelBorder.Left) +
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("r", pixelBorder.Right) +
                                                                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("b", pixelBorder.Bottom));
            }

            return AddFilterSetupLine(setupString);
        }

        /// <summary>
        /// Builds the HPGL-specific part of the hg group: merge, snapping, line and raster
        /// settings, colour mode flags, optional fixed pens and the translated additional option
        /// string, in that order.
        /// </summary>
        public static string GetGraphicsEngineSetupHpglSettingInnerString(LantavoHpglSetting hpglSetting, LantavoColorMode color, bool isInkedArea)
        {
            if (hpglSetting == null)
            {
                throw new ArgumentNullException("hpglSetting");
            }

            string hpglString = String.Empty;

            if (hpglSetting != null)
            {
                string ditherMode = String.Empty;

                int vectorMode;
                // Line and EquidistantFill map to dither modes 4 and 0; any other raster mode
                // leaves ditherMode empty.
                switch (hpglSetting.LineRasterMode)
                {
                    case LantavoHpglLineRasterMode.Line:
                        vectorMode = 4;
                        break;
                    case LantavoHpglLineRasterMode.EquidistantFill:
                        vectorMode = 0;
                        break;
                    default:
                        vectorMode = -1;
                        break;
                }

                // -1 marks an unmapped mode, so the dither option value stays empty instead of
                // "mode=-1".
                if (vectorMode != -1)
                {
                    ditherMode = "mode=" + vectorMode.ToString(CultureInfo.InvariantCulture);
                }

                string rasterDitherMode = String.Empty;

                int rasterMode;
                // Threshold, FloydSteinberg and JJN map to raster modes 8, 6 and 4; other values
                // leave the raster dither value empty.
                switch (hpglSetting.RtlRasterMode)
                {
                    case LantavoHpglRtlRasterMode.Threshold:
                        rasterMode = 8;
                        break;
                    case LantavoHpglRtlRasterMode.FloydSteinberg:
                        rasterMode = 6;
                        break;
                    case LantavoHpglRtlRasterMode.JJN:
                        rasterMode = 4;
                        break;
                    default:
                        rasterMode = -1;
                        break;
                }

                if (rasterMode != -1)
                {
                    rasterDitherMode = "mode=" + rasterMode.ToString(CultureInfo.InvariantCulture);
                }

                string isMonochrome;
                string doGreyScale;
                string hpcBits;

                // Monochrome writes is_mono with 1 hpc bit, GrayScale writes grayscale with 24
                // bits, and every other mode writes colour with 24 bits.
                switch (color)
                {
                    case LantavoColorMode.Monochrome:
                        isMonochrome = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", true);
                        doGreyScale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", true);
                        hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 1);
                        break;
                    case LantavoColorMode.GrayScale:
                        isMonochrome = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", false);
                        doGreyScale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", true);
                        hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 24);
                        break;
                    default:
                        isMonochrome = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", false);
                        doGreyScale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", false);
                        hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 24);
                        break;
                }

                string doMerge;

                // Both merge flags are written in either case, set to the same value.
                if (hpglSetting.Merge)
                {
                    doMerge = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", true) + LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge_override", true);
                }
                else
                {
                    doMerge = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", false) + LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge_override", false);
                }


                // The same dither value is used for both line and fill dithering. color_lock and
                // width_lock are the inverse of the ByFile flags.
                hpglString = doMerge +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("do_snap_to_solid", hpglSetting.SnapToSolid) + LantavoGraphicsEngineParameterCreator.CreateParameterString("do_photo_raster_mode", hpglSetting.UsePhotoRasterMode) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_ps", isInkedArea) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("do_round_end_cappings", hpglSetting.UseRoundEndCappings) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("raster_density", hpglSetting.RasterDensity) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("line_width_offset_px", hpglSetting.LineWidthCompensation) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("color_lock", !hpglSetting.PenColorByFile) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("width_lock", !hpglSetting.PenWidthByFile) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_line", ditherMode) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_fill", ditherMode) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_raster", rasterDitherMode) +
                    isMonochrome + doGreyScale + hpcBits + String.Empty;

                // Fixed pens are written only if colour or width is not taken from the file; each
                // pen gets only the parts that are fixed.
                if (!hpglSetting.PenColorByFile || !hpglSetting.PenWidthByFile)
                {
                    foreach (LantavoHpglPen hpglPen in hpglSetting.HpglPens)
                    {
                        string innerInnerString = String.Empty;

                        if (!hpglSetting.PenWidthByFile)
                        {
                            // Width is formatted with the invariant culture, so 0.5 stays "0.5" in
                            // every locale.
                            innerInnerString = "/w=" + hpglPen.Width.ToString(CultureInfo.InvariantCulture); // CREATE PEN
                        }

                        if (!hpglSetting.PenColorByFile)
                        {
                            // CREATE PEN
                            if (!hpglSetting.PenWidthByFile)
                            {
                                // The space separates the width from the colour only when both are
                                // written.
                                innerInnerString += " ";
                            }

                            innerInnerString += "/r=" + hpglPen.Color.ValueR.ToString(CultureInfo.InvariantCulture) +
                                                " /g=" + hpglPen.Color.ValueG.ToString(CultureInfo.InvariantCulture) +
                                                " /b=" + hpglPen.Color.ValueB.ToString(CultureInfo.InvariantCulture);
                        }

                        // A pen with fixed width 0.5 and fixed colour 10,20,30 becomes
                        // "/do_pen=(/nr=1 /w=0.5 /r=10 /g=20 /b=30) ".
                        hpglString += "/do_pen=(/nr=" + hpglPen.PenNumber.ToString(CultureInfo.InvariantCulture) + " " + innerInnerString + ") ";
                    }
                }

                // The translated additional options are appended last, after all generated
                // settings.
                var dorrelorConverter = new LantavoDorrelorOptionParser();
                string additionalParameterParameter = dorrelorConverter.ParseString(hpglSetting.AdditionalParameter);
                hpglString += additionalParameterParameter;
            }

            return hpglString;
        }

        /// <summary>
        /// Builds the full HPGL read statement: input file, colour bits, minimum widths, dpi, page
        /// index, rotation, optional viewport, then the HPGL setting part, all wrapped in an hg
        /// group and followed by an optional skip_x group.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadHpglString(string fileName, int pageIndex, LantavoColorMode color, LantavoResolution resolution, LantavoHpglSetting hpglSetting,
                                                                      LantavoMillimeterRectangle rectangle, LantavoRotation rotation, double minimumLineWidth, double minimumGrayscale,
                                                                      double minimumDitheredLineWidth, bool isInkedArea)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (hpglSetting == null)
            {
                throw new ArgumentNullException("hpglSetting");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            string colorSettings = String.Empty;

            // Colour modes other than these three add no colour settings.
            switch (color)
            {
                case LantavoColorMode.DeviceRgb:
                    colorSettings = "/bits=25 /rgb_24=Y ";
                    break;
                case LantavoColorMode.GrayScale:
                    colorSettings = "/gray=Y /bits=8 /rgb_24=Y ";
                    break;
                case LantavoColorMode.Monochrome:
                    colorSettings = "/bits=1 ";
                    break;
            }

            string skipSetup = String.Empty;

            string viewportSetup = String.Empty;

            // The viewport and skip_x groups are written only for a rectangle with a positive
            // area; the pixel conversion uses the same dpi split as
            // GetGraphicsEngineSetupRectangleInnerString.
            if (rectangle != null && rectangle.Area > 0)
            {
                long xOffsetPixel = rectangle.Position.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
                long yOffsetPixel = rectangle.Position.Top.FromMillimeterToPixel(resolution.VerticalDpi);
                long widthPixel = rectangle.Size.Width.FromMillimeterToPixel(resolution.HorizontalDpi);
                long heightPixel = rectangle.Size.Height.FromMillimeterToPixel(resolution.VerticalDpi);

                viewportSetup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("viewport_hpgl",
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("xoffs", xOffsetPixel) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("yoffs", yOffsetPixel) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("xsize", widthPixel) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("ysize", heightPixel));

                // The skip length follows the rotation: 0 and 180 degrees use the width in pixels,
                // 90 and 270 degrees the height. Any other rotation is traced and leaves skip_x
                // out.
                switch (rotation)
                {
                    case LantavoRotation.Reset:
                    case LantavoRotation.Full180:
                        skipSetup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("skip_x", LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", 0) + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("len", widthPixel));
                        break;
                    case LantavoRotation.Right90:
                    case LantavoRotation.Left270:
                        skipSetup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("skip_x", LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", 0) + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("len", heightPixel));
                        break;
                    default:
                        LantavoTracer.TraceWarning("Unexpected rotation {0}", rotation);
                        break;
                }
            }

            // Only the horizontal dpi is written as dpi, and the rotation is converted with
            // RotationToGffAngle.
            string hpglStringParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + colorSettings +
                                         LantavoGraphicsEngineParameterCreator.CreateParameterString("min_width_pt", minimumLineWidth) + LantavoGraphicsEngineParameterCreator.CreateParameterString("line_snap_threshold_width_pt", minimumDitheredLineWidth) +
                                         LantavoGraphicsEngineParameterCreator.CreateParameterString("min_halftone", minimumGrayscale) +
                                         LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi", resolution.HorizontalDpi) + LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) + LantavoGraphicsEngineParameterCreator.CreateParameterString("rotate", LantavoJobExtensions.RotationToGffAngle(rotation)) + viewportSetup;

            if (hpglSetting != null)
            {
                // test setup from hpglSetting
                hpglStringParameter += GetGraphicsEngineSetupHpglSettingInnerString(hpglSetting, color, isInkedArea);
            }

            // The hg group and the skip group are joined by a space, then trimmed and ended with a
            // newline by AddFilterSetupLine.
            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("hg", hpglStringParameter) + " " + skipSetup);
        }

        /// <summary>
        /// Reads an HPGL file with default HPGL settings, zero minimum widths and grayscale, and no
        /// inked area.
        /// </summary>
        public static string ConvertSetupFileReadHpgl(string fileName, int pageIndex, LantavoColorMode color, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, LantavoRotation rotation)
        {
            var hpglSetting = new LantavoHpglSetting();
            return GetGraphicsEngineSetupFileReadHpglString(fileName, pageIndex, color, resolution, hpglSetting, rectangle, rotation, 0, 0, 0, false);
        }

        /// <summary>
        /// Builds the PostScript read statement as a gs group: file, render bits, page index, both
        /// dpi values, optional cut values, the rip flag and the caller's additional parameter text
        /// at the end.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadPostscriptString(string fileName, int pageIndex, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, string additionalParameter)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            // Both calls can throw: an unsupported colour mode, or a non-empty rectangle with zero
            // resolution.
            int renderBits = ConvertColorModeToRenderBits(color, colorSpace);
            string innerParameters = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);

            string parametersString = LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", renderBits) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", resolution.HorizontalDpi) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("y_dpi", resolution.VerticalDpi) + innerParameters + " " +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("rip", true) + " " + additionalParameter;

            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gs", parametersString));
        }

        /// <summary>
        /// Builds a gs statement that renders all pages of a PostScript file to separate outputs
        /// named after outPathAndName. f_page_finished_stdcall receives the literal text "{0}", and
        /// iccParameter is appended unchanged at the end.
        /// </summary>
        public static string GetGraphicsEngineSetupFileSeparatePostscriptMultipageString(string fileName, string outPathAndName, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, string iccParameter)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            int renderBits = ConvertColorModeToRenderBits(color, colorSpace);

            string parametersString = LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", renderBits) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("pages", "all") +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("f_page_finished_stdcall", "{0}") +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("n_out_prototype", outPathAndName) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", resolution.HorizontalDpi) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("y_dpi", resolution.VerticalDpi) + " " +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("rip", true) + iccParameter;

            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gs", parametersString));
        }

        /// <summary>
        /// Builds an enhance_bw line from the PostScript minimum feature size scaled by the given
        /// factor, or an empty string when the result is 0.
        /// </summary>
        public static string GetGraphicsEngineSetupEnhanceBlackWhiteString(LantavoPsSetting psSetting, double scaling)
        {
            if (psSetting == null)
            {
                throw new ArgumentNullException("psSetting");
            }

            string result = string.Empty;

            int interim;
            switch (psSetting.MinFeatureSize)
            {
                case LantavoPostscriptMinFeatureSize.Pixel1:
                    interim = 1;
                    break;
                case LantavoPostscriptMinFeatureSize.Pixel2:
                    interim = 2;
                    break;
                case LantavoPostscriptMinFeatureSize.Pixel3:
                    interim = 3;
                    break;
                default:
                    interim = 0;
                    break;
            }

            // Convert.ToInt32 rounds half to even before clamping to 0..3: size 2 at scaling 0.75
            // gives 1.5 and becomes 2, size 1 at 2.5 becomes 2, and size 3 at 2 is clamped to 3.
            int size = Math.Max(0, Math.Min(3, Convert.ToInt32(interim * scaling)));

            if (size > 0)
            {
                string parameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("size", size) + LantavoGraphicsEngineParameterCreator.CreateParameterString("method", 0);

                result = AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("enhance_bw", parameters));
            }

            return result;
        }

        /// <summary>
        /// Same as the overload with additional parameters, with an empty additional parameter
        /// text.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadPostscriptString(string fileName, int pageIndex, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace,
                                                                            LantavoResolution resolution, LantavoMillimeterRectangle rectangle)
        {
            return GetGraphicsEngineSetupFileReadPostscriptString(fileName, pageIndex, color, colorSpace, resolution, rectangle, string.Empty);
        }
        
        /// <summary>
        /// Builds a DWF read: an in group with the file name on its own line, then a reader group
        /// with type dwf, page index, horizontal dpi as render_dpi, render bits, minimum line
        /// weight and optional cut values.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadDwfString(string fileName, int pageIndex, LantavoColorMode color,
                                                                     LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution,
                                                                     int minimumLineWeight, LantavoMillimeterRectangle rectangle)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            string innerParameters = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);

            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("in", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("reader", "/type=dwf " +
                                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) +
                                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("render_dpi", resolution.HorizontalDpi) +
                                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("render_bits", ConvertColorModeToRenderBits(color, colorSpace)) +
                                                                                                       LantavoGraphicsEngineParameterCreator.CreateParameterString("min_line_weight", minimumLineWeight) + innerParameters));
        }

        /// <summary>
        /// Builds a raster read: an in group with the file name on its own line, then a reader
        /// group with the format type, page index, optional cut values, an optional icc file and
        /// ignore_unpack_errors set to true.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadRasterString(string fileName, int pageIndex, LantavoImageDataFormat imageDataFormat, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, string exportIccFileName)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            string innerParameters = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);

            string inString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("in", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;

            // GetParamsFromFiletype throws for formats it does not map, so unsupported formats
            // fail before any text is returned.
            var readerInnerString = LantavoGraphicsEngineParameterCreator.CreateParameterString("type", GetParamsFromFiletype(imageDataFormat)) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) + innerParameters;

            if (!string.IsNullOrEmpty(exportIccFileName))
            {
                readerInnerString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", exportIccFileName);
            }

            readerInnerString += LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_unpack_errors", true);

            return AddFilterSetupLine(inString + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("reader", readerInnerString));
        }

        #endregion

        #region Gff Creation Import Jobs ------------------------------------------------------------------------------

        /// <summary>
        /// Builds extra gs parameters for PostScript and PDF import: monochrome dithering,
        /// interpolation, font substitution, minimum line width, antialiasing and several renderer
        /// arguments passed through arg_extra.
        /// </summary>
        public static string GetAdditionalParameterForPostscriptImport(LantavoColorMode colorMode, LantavoPsSetting psSetting, LantavoResolution renderingDpi, string fallbackFont)
        {
            if (psSetting == null)
            {
                throw new ArgumentNullException("psSetting");
            }

            if (renderingDpi == null)
            {
                throw new ArgumentNullException("renderingDpi");
            }

            string additionalParameter = string.Empty;

            // Dither mode, screen frequency and do_icc are written only for Monochrome output.
            if (colorMode == LantavoColorMode.Monochrome)
            {
                string bwMode = string.Empty;
                // A dither mode not listed leaves bwMode empty and no dorrelor_bw_mode is written.
                switch (psSetting.DitherMode)
                {
                    case LantavoPostscriptDitherModeEx.ThresholdNew:
                        bwMode = "lmkip";
                        break;
                    case LantavoPostscriptDitherModeEx.NonClusteredDot:
                        bwMode = "pekip";
                        break;
                    case LantavoPostscriptDitherModeEx.ClusteredDot:
                        bwMode = "lekip";
                        break;
                    case LantavoPostscriptDitherModeEx.WhiteNoise:
                        bwMode = "wtkip";
                        break;
                    case LantavoPostscriptDitherModeEx.BlueNoise:
                        bwMode = "smkip";
                        break;
                    case LantavoPostscriptDitherModeEx.DotDiffusion:
                        bwMode = "ddkip";
                        break;
                    case LantavoPostscriptDitherModeEx.SpectoDraft:
                        bwMode = "fbkipnew";
                        break;
                }

                if (!string.IsNullOrEmpty(bwMode))
                {
                    additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("dorrelor_bw_mode", bwMode);
                }

                // A screen frequency of 0 or less leaves lpi out.
                if (psSetting.ScreenFrequency > 0)
                {
                    additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("lpi", psSetting.ScreenFrequency);
                }

                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", true);
            }

            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("apply_transparency", psSetting.ApplyTransparency);
            //has to be deactivated, otherwise no cmyk-direct color space output
            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_interpolation", false);
            
            // Interpolation control is passed to the renderer as -dInterpolateControl 0 or 1,
            // separate from do_interpolation above.
            if (psSetting.NoInterpolation)
            {
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", "-dInterpolateControl=0");
            }
            else
            {
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", "-dInterpolateControl=1");
            }

            if (!string.IsNullOrEmpty(fallbackFont))
            {
                // The fallback font is looked up in the system Fonts folder, and directory
                // separators are replaced by the alternate separator so the path reaches the
                // renderer with forward slashes on Windows.
                string fullName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fallbackFont).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", "-sSUBSTFONT=" + fullName);
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", "-sCIDFSubstFont=" + fullName);
            }

            // The configured minimum line width is converted to millimetres at the horizontal
            // rendering dpi.
            double minimumLineWidth = psSetting.MinLineWidth.PostscriptMinimumLineWidthToMillimeter(renderingDpi.HorizontalDpi);

            // The method is written in all cases, while the width itself is added only when
            // positive.
            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("min_line_width_method", (int)LantavoPsSetting.MinimumLineWidthMode);
            if (minimumLineWidth > 0)
            {
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("min_line_width_mm", minimumLineWidth);
            }

            // Antialiasing bits come from static LantavoPsSetting values and are written as the
            // numeric value of the enum when not None.
            if (LantavoPsSetting.TextAlphaBits != LantavoPostscriptAntialiasingMode.None)
            {
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", string.Format(CultureInfo.InvariantCulture, "-dTextAlphaBits={0}", Convert.ToByte(LantavoPsSetting.TextAlphaBits, CultureInfo.InvariantCulture)));
            }
            
            if (LantavoPsSetting.GraphicsAlphaBits != LantavoPostscriptAntialiasingMode.None)
            {
                additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", string.Format(CultureInfo.InvariantCulture, "-dGraphicsAlphaBits={0}", Convert.ToByte(LantavoPsSetting.GraphicsAlphaBits, CultureInfo.InvariantCulture)));
            }
            
            // AlignToPixels is converted to a byte and the annotations flag is written as true or
            // false; these and SCANCONVERTERTYPE 0 are written on every call.
            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", string.Format(CultureInfo.InvariantCulture, "-dAlignToPixels={0}", Convert.ToByte(LantavoPsSetting.AlignToPixels)));
            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", string.Format(CultureInfo.InvariantCulture, "-dShowAnnots={0}", psSetting.ShowAnnotations ? "true" : "false"));
            additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("arg_extra", string.Format(CultureInfo.InvariantCulture, "-dSCANCONVERTERTYPE={0}", 0));

            return additionalParameter;
        }

        /// <summary>
        /// Chooses the read builder from the file type of the extended command parameter. Images
        /// and scans use the raster reader, CAD files the DWF reader, PostScript and PDF the gs
        /// reader, and HPGL the hg reader; other types throw.
        /// </summary>
        public static string GetGraphicsEngineSetupFileReadString(LantavoGffCommandParameterExtended commandParameterExtended)
        {
            if (commandParameterExtended == null)
            {
                throw new ArgumentNullException("commandParameterExtended");
            }

            switch (commandParameterExtended.FileType)
            {
                case LantavoFileType.Image:
                case LantavoFileType.Scan:
                    return GetGraphicsEngineSetupFileReadRasterString(commandParameterExtended.InputFile, commandParameterExtended.PageIndex,
                                                                      commandParameterExtended.ImageDataFormat, commandParameterExtended.Resolution,
                                                                      commandParameterExtended.Rectangle, commandParameterExtended.IccContainer?.ExtractedIccProfileFileName);
                case LantavoFileType.CadFile:
                    // CAD monochrome is read as grayscale, and the line weight defaults to 0 when
                    // no file format setting is present.
                    int dwfMinimumLineWeight = 0;
                    LantavoColorMode colorModeDwf = commandParameterExtended.ColorMode;
                    if (colorModeDwf == LantavoColorMode.Monochrome) colorModeDwf = LantavoColorMode.GrayScale;
                    if (commandParameterExtended.FileFormatSetting != null) // use default below
                    {
                        dwfMinimumLineWeight = commandParameterExtended.FileFormatSetting.DwfMinimumLineWeight;
                    }

                    return GetGraphicsEngineSetupFileReadDwfString(commandParameterExtended.InputFile, commandParameterExtended.PageIndex, colorModeDwf, LantavoColorManagementColorSpace.None,
                                                                   commandParameterExtended.Resolution, dwfMinimumLineWeight, commandParameterExtended.Rectangle);
                case LantavoFileType.Postscript:
                case LantavoFileType.Pdf:
                    int index = commandParameterExtended.PageIndex;
                    LantavoPsSetting psSetting = commandParameterExtended.PsSetting;
                    string postscriptStringParameter = string.Empty;
                    // With a scan pass cache, size detection is switched off and the cache is
                    // passed on.
                    if (!string.IsNullOrEmpty(commandParameterExtended.ScanPassCache))
                    {
                        postscriptStringParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("get_sizes", false);
                        postscriptStringParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("scan_pass_cache", commandParameterExtended.ScanPassCache);
                    }

                    // Font fallback is used only when the file format setting enables the
                    // overwrite; otherwise null is passed and no substitution font is written.
                    if (psSetting != null)
                    {
                        // test setup from psSetting and with DORRELOR_OPTIONS
                        string fontFallback = null;
                        if (commandParameterExtended.FileFormatSetting != null && commandParameterExtended.FileFormatSetting.EnableFontFallbackOverwrite) // use default below
                        {
                            fontFallback = commandParameterExtended.FileFormatSetting.FallbackFont;
                        }

                        postscriptStringParameter += GetAdditionalParameterForPostscriptImport(commandParameterExtended.ColorMode, psSetting, commandParameterExtended.Resolution, fontFallback);
                    }

                    // ICC parameters are added only when a container exists, ICC is enabled and
                    // its colour space is not None.
                    if (commandParameterExtended.IccContainer != null && commandParameterExtended.IccContainer.UseIcc && commandParameterExtended.IccContainer.ColorSpace != LantavoColorManagementColorSpace.None)
                    {
                        postscriptStringParameter += GetIccParameterForPostscript(commandParameterExtended.IccContainer);
                    }

                    // DeviceRgb is passed for both RGB and CMYK jobs, so render bits depend only
                    // on the colour space: 32 for DeviceCmyk and DeviceMonochrome, else 24.
                    return GetGraphicsEngineSetupFileReadPostscriptString(commandParameterExtended.InputFile, index, LantavoColorMode.DeviceRgb /*Setup has to be the same for Cmyk and Rgb*/,
                                                                          commandParameterExtended.ColorSpace, commandParameterExtended.Resolution, commandParameterExtended.Rectangle,
                                                                          postscriptStringParameter);
                case LantavoFileType.HpglPlt:
                    // HPGL minimum widths default to 0 when no file format setting is present, and
                    // a missing HPGL setting is replaced by a default one; rotation is fixed to
                    // Reset.
                    double minimumLineWidth = 0;
                    double minimumGrayscale = 0;
                    double minimumDitheredLineWidth = 0;
                    if (commandParameterExtended.FileFormatSetting != null) // use default below
                    {
                        minimumLineWidth = commandParameterExtended.FileFormatSetting.HpglMinimumLineWidth;
                        minimumGrayscale = commandParameterExtended.FileFormatSetting.HpglMinimumGrayscale;
                        minimumDitheredLineWidth = commandParameterExtended.FileFormatSetting.HpglMinimumDitheredLineWidth;
                    }

                    LantavoHpglSetting hpglSetting = commandParameterExtended.HpglSetting;
                    if (hpglSetting == null)
                    {
                        hpglSetting = new LantavoHpglSetting();
                    }

                    return GetGraphicsEngineSetupFileReadHpglString(commandParameterExtended.InputFile, commandParameterExtended.PageIndex, commandParameterExtended.ColorMode, commandParameterExtended.Resolution, hpglSetting,
                                                                    commandParameterExtended.Rectangle, LantavoRotation.Reset, minimumLineWidth, minimumGrayscale, minimumDitheredLineWidth, false);
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not supported", commandParameterExtended.FileType));
            }
        }

        #endregion

        #region ICC Gff-Generation -----------------------------------------------------------------------------------

        /// <summary>
        /// Builds ICC-related gs parameters for PostScript from the container's target colour
        /// space: Lab conversion, no ICC for DeviceRgb and DeviceMonochrome, or CMYK handling with
        /// optional renderer arguments. Other colour spaces throw ArgumentException.
        /// </summary>
        public static string GetIccParameterForPostscript(LantavoIccContainer iccContainer)
        {
            if (iccContainer == null)
            {
                throw new ArgumentNullException("iccContainer");
            }
            string resultString = string.Empty;

            string fallbackOutputSpace;
            // The fallback output space is used for DeviceMonochrome output and for CMYK-to-CMYK;
            // unsupported values are traced and treated as rgb.
            switch (iccContainer.FallbackOutputColorSpace)
            {
                case LantavoColorManagementColorSpace.DeviceRgb:
                    fallbackOutputSpace = "rgb";
                    break;
                case LantavoColorManagementColorSpace.DeviceCmyk:
                    fallbackOutputSpace = "cmyk";
                    break;
                case LantavoColorManagementColorSpace.Lab:
                    fallbackOutputSpace = "lab";
                    break;
                default:
                    fallbackOutputSpace = "rgb";
                    LantavoTracer.TraceError("Unsupported fallback color space {0}", iccContainer.FallbackOutputColorSpace);
                    break;
            }

            switch (iccContainer.ColorSpace)
            {
                // Lab output uses both input profiles, the container's intent without gamut
                // adjustments, and the lab.icm profile with labu output.
                case LantavoColorManagementColorSpace.Lab:
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.CmykInputIccProfileFileName) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", iccContainer.RgbInputIccProfileFileName) +
                                    CreateParameterString("intent", iccContainer.RenderingIntent, false, false) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_FILENAME_LAB) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", true) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu");
                    // Embedded profiles are preferred when the flag is set
                    // ("icc_embedded_or_file"); otherwise the configured file is always used. RGB
                    // and CMYK are decided separately.
                    if (iccContainer.RgbUseEmbeddedProfile)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_embedded_or_file");
                    }
                    else
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_file_always");
                    }

                    if (iccContainer.CmykUseEmbeddedProfile)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_embedded_or_file");
                    }
                    else
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_file_always");
                    }

                    break;
                case LantavoColorManagementColorSpace.DeviceRgb:
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", false);
                    break;
                case LantavoColorManagementColorSpace.DeviceMonochrome:
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", false);
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", fallbackOutputSpace);
                    break;
                case LantavoColorManagementColorSpace.DeviceCmyk:
                    // CMYK to CMYK takes profiles from OutputProfile; CMYK to another fallback
                    // space uses the CMYK input profile for every role and forces cmyk output.
                    if (iccContainer.FallbackOutputColorSpace == LantavoColorManagementColorSpace.DeviceCmyk)
                    {
                        // special Cmyk device to cmyk device - remap intent using sDefaultCMYKProfile and output profile' using sPostRenderProfile
                        if (iccContainer.DisableColorManagementForDeviceCmyk)
                        {
                            // This argument is built by hand with quotes around the profile path,
                            // instead of through the parameter creator.
                            resultString += "/arg_extra=\"-sDefaultCMYKProfile=" + iccContainer.OutputProfile + "\"";
                        }
                        else
                        {
                            resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.CmykInputIccProfileFileName);
                        }

                        // With UseX3Profile the output profile goes to the renderer as a
                        // post-render profile and PDF/X-3 output intents are switched off;
                        // otherwise it is written as icc_out.
                        if (iccContainer.UseX3Profile)
                        {
                            resultString += "/arg_extra=\"-sPostRenderProfile=" + iccContainer.OutputProfile + "\"" +
                                            "/arg_extra=\"-dUsePDFX3Profile=0\"";
                        }
                        else
                        {
                            resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", iccContainer.OutputProfile);
                        }

                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", fallbackOutputSpace);
                    }
                    else
                    {
                        // device CMYK to other - use standard conversion
                        if (iccContainer.DisableColorManagementForDeviceCmyk)
                        {
                            // With colour management disabled for device CMYK, the CMYK input
                            // profile is passed as the renderer's default CMYK profile instead of
                            // icc_cmyk.
                            resultString += "/arg_extra=\"-sDefaultCMYKProfile=" + iccContainer.CmykInputIccProfileFileName + "\"";
                        }
                        else
                        {
                            resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.CmykInputIccProfileFileName);
                        }

                        if (iccContainer.UseX3Profile)
                        {
                            resultString += "/arg_extra=\"-sPostRenderProfile=" + iccContainer.CmykInputIccProfileFileName + "\"";
                            resultString += "/arg_extra=\"-dUsePDFX3Profile=0\"";
                        }
                        else
                        {
                            resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", iccContainer.CmykInputIccProfileFileName);
                        }

                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "cmyk");
                    }

                    // These RGB and colour-processing settings are added for both CMYK branches.
                    resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", iccContainer.RgbInputIccProfileFileName) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", true) +
                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("no_color_callbacks", true);

                    // Overprint selects the spot-capable device; without it the plain device flag
                    // is written.
                    if (iccContainer.EnableOverprint)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("use_dorrelor_spot_device", true);
                    }
                    else
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("use_dorrelor_device", true);
                    }
                    
                    // Fast colour is passed as a renderer argument only when enabled.
                    if (iccContainer.UseFastColor)
                    {
                        resultString += "/arg_extra=\"-dUseFastColor=true\"";
                    }

                    if (iccContainer.RgbUseEmbeddedProfile)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_embedded_or_file");
                    }
                    else
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_file_always");
                    }

                    if (iccContainer.CmykUseEmbeddedProfile)
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_embedded_or_file");
                    }
                    else
                    {
                        resultString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_file_always");
                    }

                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("ColorManagementColorSpace {0} not supported", iccContainer.ColorSpace));
            }

            return resultString;
        }
        
        /// <summary>
        /// Builds the icc group for raster input when the target is Lab or DeviceCmyk, converting
        /// to labu with lab.icm; other colour spaces give an empty string.
        /// </summary>
        public static string GetIccParameterForRaster(LantavoIccContainer iccContainer)
        {
            if (iccContainer == null)
            {
                throw new ArgumentNullException("iccContainer");
            }

            var rgbProfile = iccContainer.RgbInputIccProfileFileName;

            // A scanner profile, when present, replaces the RGB input profile.
            if (!string.IsNullOrWhiteSpace(iccContainer.ScannerIcc))
            {
                rgbProfile = iccContainer.ScannerIcc;
            }

            string result = string.Empty;

            if ((iccContainer.ColorSpace == LantavoColorManagementColorSpace.Lab) || iccContainer.ColorSpace == LantavoColorManagementColorSpace.DeviceCmyk)
            {
                string intermediateResult = string.Empty;
                // With an extracted embedded profile and the matching flag, that profile is
                // written before the configured one for the same key, so both icc_cmyk or both
                // icc_rgb entries appear in the group.
                if (!string.IsNullOrEmpty(iccContainer.ExtractedIccProfileFileName) && iccContainer.CmykUseEmbeddedProfile)
                {
                    intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.ExtractedIccProfileFileName);
                }

                intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.CmykInputIccProfileFileName);
                if (!string.IsNullOrEmpty(iccContainer.ExtractedIccProfileFileName) && iccContainer.RgbUseEmbeddedProfile)
                {
                    intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", iccContainer.ExtractedIccProfileFileName);
                }

                // The intent is chosen without gamut adjustments, and render_intent_by_icm and
                // ignore_missing are set to true.
                intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", rgbProfile) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_FILENAME_LAB) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu") +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_FILENAME_LAB) +
                                      CreateParameterString("intent", iccContainer.RenderingIntent, false, false) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_missing", true);

                result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", intermediateResult);
            }

            return result;
        }
        
        /// <summary>
        /// Same result as the container overload, built from separate values; the intent is written
        /// with the enum's ToString name rather than through the intent mapping.
        /// </summary>
        public static string GetIccParameterForRaster(LantavoColorManagementColorSpace colorSpace, LantavoRenderingIntent intent, bool useRgbEmbedded, bool useCmykEmbedded, bool compensateGrey, bool findDarkestBlack, string rgbInputProfile, string cmykInputProfile, string scannerIccProfileFileName, string profileExtractedFromFile)
        {
            if (!string.IsNullOrWhiteSpace(scannerIccProfileFileName))
            {
                rgbInputProfile = scannerIccProfileFileName;
            }

            string result = string.Empty;

            if ((colorSpace == LantavoColorManagementColorSpace.Lab) || colorSpace == LantavoColorManagementColorSpace.DeviceCmyk)
            {
                string intermediateResult = string.Empty;
                if (!string.IsNullOrEmpty(profileExtractedFromFile) & useCmykEmbedded)
                {
                    intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", profileExtractedFromFile);
                }

                intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", cmykInputProfile);
                if (!string.IsNullOrEmpty(profileExtractedFromFile) & useRgbEmbedded)
                {
                    intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", profileExtractedFromFile);
                }

                intermediateResult += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", rgbInputProfile) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_FILENAME_LAB) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu") +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_FILENAME_LAB) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("intent", intent.ToString()) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", findDarkestBlack) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", compensateGrey) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_missing", true);

                result = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", intermediateResult);
            }

            return result;
        }
        
        public static string GetIccParameterScannerRgbToDisplayRgb(LantavoColorMode colorMode, string scannerIcc, string displayIcc, LantavoRenderingIntent renderingIntent, bool compensateGrey, bool findDarkestBlack, bool gamutWarning)
        {
            if (displayIcc == null)
            {
                throw new ArgumentNullException("displayIcc");
            }

            // Returns an empty string unless a scanner profile is given and the colour mode is
            // DeviceRgb; then scanner RGB is converted to the display profile with rgb output.
            string doIccParameters = string.Empty;

            // only for DeviceRgb ColorMode
            if (!string.IsNullOrEmpty(scannerIcc) && colorMode == LantavoColorMode.DeviceRgb)
            {
                // scanner color space
                string innerString = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", scannerIcc) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", displayIcc) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "rgb") +
                                     CreateParameterString("intent", renderingIntent, gamutWarning, UseCheckGamutExtended) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", findDarkestBlack) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", compensateGrey) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true) +
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_missing", true);

                // The gamut warning settings are appended inside the same icc group.
                if (gamutWarning)
                {
                    innerString += GetIccParameterGamutWarning();
                }

                // conversion to rgb always
                doIccParameters = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", innerString);
            }

            return doIccParameters;
        }

        /// <summary>
        /// Builds an icc group converting from RGB, CMYK or Lab input to RGB or CMYK output with
        /// the setting's rendering intent. Unsupported spaces throw ArgumentException, and a null
        /// profile name for an RGB or CMYK side throws ArgumentNullException.
        /// </summary>
        public static string GetIccParameterInputToOutput(LantavoColorManagementColorSpace colorSpaceIn, string profileNameIn,
                                                          LantavoColorManagementColorSpace colorSpaceOut, string profileNameOut,
                                                          LantavoIccSetting iccSetting, bool compensateGrey, bool findDarkestBlack, bool gamutWarning)
        {
            if (iccSetting == null)
            {
                throw new ArgumentNullException("iccSetting");
            }

            // lab.icm is written as icc_lab for every conversion; a Lab input adds no further
            // input profile.
            string parametersString = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_FILENAME_LAB);

            switch (colorSpaceIn)
            {
                case LantavoColorManagementColorSpace.DeviceRgb:
                    if (profileNameIn == null)
                    {
                        throw new ArgumentNullException("profileNameIn");
                    }

                    parametersString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", profileNameIn);
                    break;
                case LantavoColorManagementColorSpace.DeviceCmyk:
                    if (profileNameIn == null)
                    {
                        throw new ArgumentNullException("profileNameIn");
                    }

                    parametersString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", profileNameIn);
                    break;
                case LantavoColorManagementColorSpace.Lab:
                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", colorSpaceIn), "colorSpaceIn");
            }

            switch (colorSpaceOut)
            {
                case LantavoColorManagementColorSpace.DeviceRgb:
                    if (profileNameOut == null)
                    {
                        throw new ArgumentNullException("profileNameOut");
                    }

                    parametersString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "rgb");
                    break;
                case LantavoColorManagementColorSpace.DeviceCmyk:
                    if (profileNameOut == null)
                    {
                        throw new ArgumentNullException("profileNameOut");
                    }

                    parametersString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "cmyk");
                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", colorSpaceOut), "colorSpaceOut");
            }

            // profileNameOut is written as icc_out after the output space has been validated
            // above.
            parametersString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", profileNameOut) +
                                CreateParameterString("intent", iccSetting.RenderingIntent, gamutWarning, UseCheckGamutExtended) +
                                LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", findDarkestBlack) +
                                LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", compensateGrey) +
                                LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true) +
                                LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_missing", true);

            if (gamutWarning)
            {
                parametersString += GetIccParameterGamutWarning();
            }

            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", parametersString);
        }

        #endregion

        #region Post Processing --------------------------------------------------------------------------------------

        /// <summary>
        /// Writes a mirror line for FixedMirror: mirror_y for 90 and 270 degree rotations, mirror_x
        /// otherwise. Automatic gives an empty string and any other value throws.
        /// </summary>
        public static string GetGraphicsEngineSetupMirror(LantavoMirroring mirror, LantavoRotation rotation)
        {
            string filterStatement = string.Empty;

            if (mirror != LantavoMirroring.Automatic)
            {
                if (mirror == LantavoMirroring.FixedMirror)
                {
                    if (rotation == LantavoRotation.Right90 || rotation == LantavoRotation.Left270)
                    {
                        filterStatement = LantavoGraphicsEngineParameterCreator.CreateParameterString("mirror_y");
                    }
                    else
                    {
                        filterStatement = LantavoGraphicsEngineParameterCreator.CreateParameterString("mirror_x");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("mirror", mirror, "Only fixed mirror values possible.");
                }
            }

            return AddFilterSetupLine(filterStatement);
        }

        /// <summary>
        /// Writes a rotate group with the angle from RotationToGffAngle as its own line.
        /// </summary>
        public static string GetGraphicsEngineSetupRotate(LantavoRotation rotation)
        {
            int angle = LantavoJobExtensions.RotationToGffAngle(rotation);

            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("rotate", LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", angle)));
        }

        /// <summary>
        /// Uses the same factor for both axes.
        /// </summary>
        public static string GetGraphicsEngineSetupScaleByFactor(double factor)
        {
            return GetGraphicsEngineSetupScaleByFactor(factor, factor);
        }

        /// <summary>
        /// Writes a scale group with both factors and the median scale method as its own line.
        /// </summary>
        public static string GetGraphicsEngineSetupScaleByFactor(double horizontalFactor, double verticalFactor)
        {
            return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("scale", LantavoGraphicsEngineParameterCreator.CreateParameterString("x_factor", horizontalFactor) +
                                                                                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("y_factor", verticalFactor) +
                                                                                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("scale_method", "median")));
        }

        #endregion

        #region PGF ---------------------------------------------------------------------------------------------------

        /// <summary>
        /// Writes a PGF file with fixed PGF options and no multipage append; the optional ICC file
        /// is passed through.
        /// </summary>
        public static string GetGraphicsEngineSetupPgfWrite(string imageFileName, string iccFileName)
        {
            if (string.IsNullOrEmpty(imageFileName))
            {
                throw new ArgumentException("Invalid file name", "imageFileName");
            }

            const string invariantPgfSetup = @"/entry=""PGF"" /pack=max";

            return GetGraphicsEngineSetupWriteFile(imageFileName, "pgf", invariantPgfSetup, false, iccFileName);
        }
        #endregion

        /// <summary>
        /// Builds a read of an existing raster file whose type comes from its extension, reading
        /// the first index with optional cut values and ICC file.
        /// </summary>
        public static string GetGraphicsEngineSetupReadDitheredFile(string fileName, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, string exportIccFileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Invalid file name", "fileName");
            }

            // The extension without its dot becomes the reader type, so "page.tif" gives "tif".
            // The name needs an extension, since Remove(0, 1) throws on an empty one.
            var fileType = Path.GetExtension(fileName).Remove(0, 1);
            string inString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("in", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;

            string iccFileString = string.Empty;
            if (!string.IsNullOrWhiteSpace(exportIccFileName))
            {
                iccFileString = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", exportIccFileName);
            }

            string rectangleParameters = string.Empty;
            // Without a rectangle the resolution is not used; with one,
            // GetGraphicsEngineSetupRectangleInnerString needs a non-null resolution.
            if (rectangle != null)
            {
                rectangleParameters = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);
            }

            return AddFilterSetupLine(inString + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("reader",
                                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("type", fileType) +
                                                                                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("use_first_index", true) +
                                                                                                        rectangleParameters + iccFileString));
        }

        /// <summary>
        /// Reads the whole file with no cut values.
        /// </summary>
        public static string GetGraphicsEngineSetupReadDitheredFile(string fileName, string exportIccFileName)
        {
            return GetGraphicsEngineSetupReadDitheredFile(fileName, null, null, exportIccFileName);
        }

        /// <summary>
        /// Builds a writer group with type, type-specific options and an optional icc file, then an
        /// out group with the file name and write mode, as one setup line.
        /// </summary>
        public static string GetGraphicsEngineSetupWriteFile(string fileName, string fileType, string fileTypeParameter, bool doMultipage, string iccFileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Invalid file name", "fileName");
            }

            if (string.IsNullOrEmpty(fileType))
            {
                throw new ArgumentException("Invalid file type", "fileType");
            }

            string iccParameter = string.Empty;
            if (!String.IsNullOrWhiteSpace(iccFileName))
            {
                iccParameter = " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", iccFileName);
            }

            string writerParameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("writer", LantavoGraphicsEngineParameterCreator.CreateParameterString("type", fileType) + fileTypeParameter + iccParameter) + Environment.NewLine;
            // Multipage output appends to an existing file; otherwise the file is created.
            string writeMode = doMultipage ? "append" : "create";

            string outNameString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("out", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName) +
                                                                                                 LantavoGraphicsEngineParameterCreator.CreateParameterString("mode", writeMode));

            return AddFilterSetupLine(writerParameterString + outNameString);
        }

        /// <summary>
        /// Builds a 45-degree evaluation stamp whose text size is one third of the given
        /// resolution, so 300 gives 100. The group is returned without AddFilterSetupLine.
        /// </summary>
        public static string GetEvaluationStampGraphicsEngineSetup(double resolution)
        {
            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("stamp",
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", 45) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("text", EVALUATION_LABEL_TEXT) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("size", resolution / 3) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("rel_distance", 0.3) +
                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("xalign", "center"));
        }

        /// <summary>
        /// Builds one ng_label stamp line for text, an image or both. Scale, rotation and colour
        /// mode adjust sizes, angle, anchor, borders and opacity. The result is empty when there is
        /// no content, opacity is 0, the anchor falls outside 0..1, or neither text nor an existing
        /// image remains.
        /// </summary>
        public static string GetGraphicsEngineSetupStamping(LantavoStampSetting stampSetting, LantavoMillimeterRectangle fullArea, double scale, LantavoRotation rotation, LantavoColorMode colorMode, LantavoMillimeterSize stampExtraOffset = null)
        {
            if (stampSetting == null)
            {
                throw new ArgumentNullException("stampSetting");
            }

            if (fullArea == null)
            {
                throw new ArgumentNullException("fullArea");
            }

            // ScaleWithImage scales font, image and spacing sizes, while ScalePositionWithImage
            // scales only the borders.
            double stampScale = stampSetting.ScaleWithImage ? scale : 1;
            double scalePositionScale = stampSetting.ScalePositionWithImage ? scale : 1;
            // The page rotation is added to the stamp angle and the anchor is rotated with it, so
            // the stamp keeps its place on the rotated page.
            double angle = stampSetting.Angle + rotation.ToAngle();
            LantavoAnchorPage stampAnchor = stampSetting.Anchor.AddRotation(rotation);

            // In monochrome mode a partial opacity is turned into a shade pattern here.
            GetGraphicsEngineSetupStampingGetOpacityAndAdditionalTextParameter(stampSetting, colorMode, out double opacity, out string additionalTextParameter);

            GetGraphicsEngineSetupStampingGetBorders(stampSetting, rotation, out double borderTop, out double borderRight, out double borderBottom, out double borderLeft);
            GetGraphicsEngineSetupStampingGetAnchors(stampAnchor, out double anchorLeft, out double anchorTop);
          

            string stampParameterString = string.Empty;

            if (!String.IsNullOrEmpty(stampSetting.TextContent) || !string.IsNullOrEmpty(stampSetting.ImagePath))
            {
                // Anchors are checked here although GetGraphicsEngineSetupStampingGetAnchors only
                // returns 0, 0.5 or 1.
                if (opacity > 0 && anchorLeft >= 0 && anchorLeft <= 1 && anchorTop >= 0 && anchorTop <= 1)
                {
                    // Bold, italic and underline are combined into one bit value.
                    int textStyle = GetGraphicsEngineSetupStampingGetTextStyle(stampSetting);

                    GetGraphicsEngineSetupStampingGetMethodAndRotateTransparent(stampSetting, out string method, out bool rotateTransparent);
                    GetGraphicsEngineSetupStampingGetImageRelativeToText(stampSetting, out string imageRelativeToTextX, out string imageRelativeToTextY);

                    // A blank font family becomes null.
                    string fontFamily = !String.IsNullOrWhiteSpace(stampSetting.TextFontFamily) ? stampSetting.TextFontFamily : null;
                    // An image-only stamp has no text; it is written as an empty text.
                    string textString = (stampSetting.TextContent ?? string.Empty).Trim();
                    // Tabs become spaces and every line break form becomes \x01, so "A\r\nB" and
                    // "A\nB" both become "A\x01B" and CRLF is not doubled.
                    textString = textString.Replace("\t", " ");
                    textString = textString.Replace("\r\n", "\x01");
                    textString = textString.Replace("\n", "\x01");
                    textString = textString.Replace("\r", "\x01");
                    // GFX ist seltsam mit CRLF


                    string normalImagePath = !string.IsNullOrWhiteSpace(stampSetting.ImagePath) ? File.Exists(stampSetting.ImagePath) ? stampSetting.ImagePath : string.Empty : string.Empty;
                    // The angle is negated before normalisation, since the engine turns the
                    // opposite way.
                    double angleGfx = (-angle).NormalizeAngle();
                    var textColor = new LantavoColorQuad(stampSetting.TextFontColor); //GFX-LabelColor is black/white so no color-mapping necessary
                    textColor.FixIfWhite(); //prevent 255|255|255 because of WPF-Transformation problem

                    // A missing image file with empty text produces no stamp at all.
                    if (!string.IsNullOrEmpty(textString) || !string.IsNullOrEmpty(normalImagePath))
                    {
                        // Spacing depends on the text/image placement and uses the stamp scale.
                        string innerSpacingParameter = GetGraphicsEngineSetupStampingGetSpacingParameter(stampSetting, stampScale);

                        // Border sizes are derived from the font height: lbl_border_mm is height
                        // times scale divided by 20, so 10 mm at scale 2 gives 1 mm. extra_ofs
                        // values are written only when an extra offset is given.
                        stampParameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("ng_label",
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("text", textString) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("text_auto_cut", true) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("text_opt",
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("line_break", 1) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("max_text_len", MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("use_char_height", true) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("render_size_limit", MaximumTextRenderSize) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("style", textStyle) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("font", fontFamily) + //may be missing
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterGroup("color",
                                                                                                                                                                                                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("r", (int) textColor.Value0) +
                                                                                                                                                                                                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("g", (int) textColor.Value1) +
                                                                                                                                                                                                                    LantavoGraphicsEngineParameterCreator.CreateParameterString("b", (int) textColor.Value2)) +
                                                                                                                                                             additionalTextParameter) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", angleGfx) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("rotate_opt", LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth", true)) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("rotate_transparent", rotateTransparent) +
                                                                                                      innerSpacingParameter +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("image_rel_to_text",
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("x", imageRelativeToTextX) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("y", imageRelativeToTextY)) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("n_image", normalImagePath) + //may be missing
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("image_width_mm", stampSetting.ImageWidth * stampScale) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("image_height_mm", stampSetting.ImageHeight * stampScale) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("image_anisotropic", true) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("text_height_mm", stampSetting.TextFontHeight * stampScale) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("lbl_border_mm", LantavoGraphicsEngineParameterCreator.CreateParameterString("all", stampSetting.TextFontHeight * stampScale / 20)) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("rel_placement", LantavoGraphicsEngineParameterCreator.CreateParameterString("x", anchorLeft) + LantavoGraphicsEngineParameterCreator.CreateParameterString("y", anchorTop)) +
                                                                                                      (stampExtraOffset != null
                                                                                                           ? LantavoGraphicsEngineParameterCreator.CreateParameterString("extra_ofs_x_mm", stampExtraOffset.Width) +
                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("extra_ofs_y_mm", stampExtraOffset.Height)
                                                                                                           : string.Empty) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("border_mm",
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("l", borderLeft * scalePositionScale) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("t", borderTop * scalePositionScale) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("r", borderRight * scalePositionScale) +
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("b", borderBottom * scalePositionScale)) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterGroup("compose_entry_opt",
                                                                                                                                                             LantavoGraphicsEngineParameterCreator.CreateParameterString("method", method)) +
                                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("alpha", opacity));
                    }
                }
            }

            // An empty stamp string passes through AddFilterSetupLine as an empty string.
            return AddFilterSetupLine(stampParameterString);
        }

        /// <summary>
        /// Copies the stamp opacity and, in monochrome mode with opacity strictly between the ends,
        /// builds a shade pattern from 1 minus opacity, so 0.25 asks the pattern generator for
        /// 0.75.
        /// </summary>
        private static void GetGraphicsEngineSetupStampingGetOpacityAndAdditionalTextParameter(LantavoStampSetting stampSetting, LantavoColorMode colorMode, out double opacity, out string additionalTextParameter)
        {
            opacity = stampSetting.Opacity;
                additionalTextParameter = String.Empty;

                if (colorMode == LantavoColorMode.Monochrome && opacity != 1d && opacity != 0d)
                {
                    LantavoPrintPatternGenerator printPatternGenerator = new LantavoPrintPatternGenerator();
                    var pattern = printPatternGenerator.GetPrintBWPatternAsString(1d - opacity);
                    additionalTextParameter = @"/shade=Y /shade_pattern=$" + pattern;
                }
        }

        /// <summary>
        /// Above/below placements write the vertical spacing as distance_mm, left/right placements
        /// the horizontal one, and superimposed text writes both as text offsets; each is
        /// multiplied by the stamp scale.
        /// </summary>
        private static string GetGraphicsEngineSetupStampingGetSpacingParameter(LantavoStampSetting stampSetting, double stampScale)
        {
            string innerSpacingParameter = string.Empty;

            switch (stampSetting.TextImagePlacement)
            {
                case LantavoTextImagePlacement.TextOverImage:
                case LantavoTextImagePlacement.TextUnderImage:
                    innerSpacingParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("distance_mm", stampSetting.TextImageVerticalSpacing * stampScale);
                    break;
                case LantavoTextImagePlacement.TextLeftImage:
                case LantavoTextImagePlacement.TextRightImage:
                    innerSpacingParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("distance_mm", stampSetting.TextImageHorizontalSpacing * stampScale);
                    break;
                case LantavoTextImagePlacement.TextSuperimposingImage:
                    innerSpacingParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("text_ofs_x_mm", stampSetting.TextImageHorizontalSpacing * stampScale) +
                                            LantavoGraphicsEngineParameterCreator.CreateParameterString("text_ofs_y_mm", stampSetting.TextImageVerticalSpacing * stampScale);
                    break;
            }
            return innerSpacingParameter;
        }

        /// <summary>
        /// Gives the image position relative to the text for each placement; TextLeftImage and
        /// unknown placements put the image left and centred.
        /// </summary>
        private static void GetGraphicsEngineSetupStampingGetImageRelativeToText(LantavoStampSetting stampSetting, out string imageRelativeToTextX, out string imageRelativeToTextY)
        {
            switch (stampSetting.TextImagePlacement)
            {
                case LantavoTextImagePlacement.TextUnderImage:
                    imageRelativeToTextX = "center";
                    imageRelativeToTextY = "top";
                    break;
                case LantavoTextImagePlacement.TextRightImage:
                    imageRelativeToTextX = "right";
                    imageRelativeToTextY = "center";
                    break;
                case LantavoTextImagePlacement.TextOverImage:
                    imageRelativeToTextX = "center";
                    imageRelativeToTextY = "bottom";
                    break;
                case LantavoTextImagePlacement.TextSuperimposingImage:
                    imageRelativeToTextX = "center";
                    imageRelativeToTextY = "center";
                    break;
                case LantavoTextImagePlacement.TextLeftImage:
                default:
                    imageRelativeToTextX = "left";
                    imageRelativeToTextY = "center";
                    break;
            }
        }

        /// <summary>
        /// TransparentText and unknown methods store with transparent rotation; NoTransparency uses
        /// store_transparent_white without it.
        /// </summary>
        private static void GetGraphicsEngineSetupStampingGetMethodAndRotateTransparent(LantavoStampSetting stampSetting, out string method, out bool rotateTransparent)
        {
            switch (stampSetting.MergingMethod)
            {
                case LantavoStampMergingMethod.TransparentText:
                    method = "store";
                    rotateTransparent = true;
                    break;
                case LantavoStampMergingMethod.NoTransparency:
                    method = "store_transparent_white";
                    rotateTransparent = false;
                    break;
                default:
                    method = @"store";
                    rotateTransparent = true;
                    break;
            }
        }

        /// <summary>
        /// Adds 1 for bold, 2 for italic and 4 for underline, so bold underline gives 5.
        /// </summary>
        private static int GetGraphicsEngineSetupStampingGetTextStyle(LantavoStampSetting stampSetting)
        {
            int textStyle = 0;

            if (stampSetting.TextFontIsBold)
            {
                textStyle++; // GDI-typeface.Bold
            }

            if (stampSetting.TextFontIsItalic)
            {
                textStyle += 2; // GDI-typeface.Italic
            }

            if (stampSetting.TextFontIsUnderline)
            {
                textStyle += 4; // GDI-typeface.Underline
            }

            return textStyle;
        }

        /// <summary>
        /// Maps the anchor to relative x/y placement with 0.5 as default: TopLeft gives 0,0,
        /// BottomRight gives 1,1 and Left gives 0,0.5.
        /// </summary>
        private static void GetGraphicsEngineSetupStampingGetAnchors(LantavoAnchorPage anchor, out double anchorLeft, out double anchorTop)
        {
            anchorLeft = 0.5;
            anchorTop = 0.5;

            if (anchor != LantavoAnchorPage.Center)
            {
                if (anchor == LantavoAnchorPage.BottomLeft || anchor == LantavoAnchorPage.BottomCenter || anchor == LantavoAnchorPage.BottomRight)
                {
                    anchorTop = 1;
                }
                else if (anchor == LantavoAnchorPage.TopLeft || anchor == LantavoAnchorPage.TopCenter || anchor == LantavoAnchorPage.TopRight)
                {
                    anchorTop = 0;
                }

                switch (anchor)
                {
                    case LantavoAnchorPage.TopLeft:
                    case LantavoAnchorPage.Left:
                    case LantavoAnchorPage.BottomLeft:
                        anchorLeft = 0;
                        break;

                    case LantavoAnchorPage.TopRight:
                    case LantavoAnchorPage.Right:
                    case LantavoAnchorPage.BottomRight:
                        anchorLeft = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Moves the stamp borders to match the page rotation; at Right90 the top border takes the
        /// original left border. Rotations other than the four listed give all borders 0.
        /// </summary>
        private static void GetGraphicsEngineSetupStampingGetBorders(LantavoStampSetting stampSetting, LantavoRotation rotation, out double borderTop, out double borderRight, out double borderBottom, out double borderLeft)
        {
            borderTop = (rotation == LantavoRotation.Reset ? stampSetting.Border.Top : 0) +
                        (rotation == LantavoRotation.Right90 ? stampSetting.Border.Left : 0) +
                        (rotation == LantavoRotation.Full180 ? stampSetting.Border.Bottom : 0) +
                        (rotation == LantavoRotation.Left270 ? stampSetting.Border.Right : 0);

            borderRight = (rotation == LantavoRotation.Reset ? stampSetting.Border.Right : 0) +
                          (rotation == LantavoRotation.Right90 ? stampSetting.Border.Top : 0) +
                          (rotation == LantavoRotation.Full180 ? stampSetting.Border.Left : 0) +
                          (rotation == LantavoRotation.Left270 ? stampSetting.Border.Bottom : 0);

            borderBottom = (rotation == LantavoRotation.Reset ? stampSetting.Border.Bottom : 0) +
                           (rotation == LantavoRotation.Right90 ? stampSetting.Border.Right : 0) +
                           (rotation == LantavoRotation.Full180 ? stampSetting.Border.Top : 0) +
                           (rotation == LantavoRotation.Left270 ? stampSetting.Border.Left : 0);

            borderLeft = (rotation == LantavoRotation.Reset ? stampSetting.Border.Left : 0) +
                         (rotation == LantavoRotation.Right90 ? stampSetting.Border.Bottom : 0) +
                         (rotation == LantavoRotation.Full180 ? stampSetting.Border.Right : 0) +
                         (rotation == LantavoRotation.Left270 ? stampSetting.Border.Top : 0);
        }

        /// <summary>
        /// Builds the filter chain without replacing monochrome by gray.
        /// </summary>
        public static string GetGraphicsEngineSetupFilterChain(LantavoFilterChain filterChain, LantavoFilterChainColorSpace colorSpace)
        {
            return GetGraphicsEngineSetupFilterChain(filterChain, colorSpace, false);
        }

        /// <summary>
        /// Writes the filter chain as one line per step: black/white point, gamma, sharpen/smooth,
        /// Lab adjustment, colour exchange, auto threshold, snap black/white, and the monochrome
        /// modification last. A null chain gives an empty string.
        /// </summary>
        public static string GetGraphicsEngineSetupFilterChain(LantavoFilterChain filterChain, LantavoFilterChainColorSpace colorSpace, bool overwriteBlackWhiteByGray)
        {
            string result = string.Empty;

            if (filterChain != null)
            {
                //--- Black White Point
                if (filterChain.BlackWhitePoint.KeepSaturation)
                {
                    // With KeepSaturation the snap-grey step merges into the RGB black/white
                    // filter; otherwise it is built separately with no inner parameters.
                    result += AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.BlackWhitePoint, filterChain.GreyCorrection, filterChain.GammaAdjust, filterChain.SnapGrey, colorSpace));
                }
                else
                {
                    //anti-alias bug fixed with wps filter - Legacy Mode with seperated snapgrey filter
                    result += AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.BlackWhitePoint, filterChain.GreyCorrection, filterChain.GammaAdjust, null, colorSpace)) +
                        AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SnapGrey, colorSpace, null));
                }

                LantavoFilterChainColorSpace innerColorSpace;
                // Gray replaces Monochrome only for the final ModifyMonochrome step, so despeckle
                // settings are skipped when a monochrome chain is rendered as gray.
                if (colorSpace == LantavoFilterChainColorSpace.Monochrome && overwriteBlackWhiteByGray)
                {
                    innerColorSpace = LantavoFilterChainColorSpace.Gray;
                }
                else
                {
                    innerColorSpace = colorSpace;
                }

                // Each builder returns an empty string when it does not apply, and
                // AddFilterSetupLine drops it, so only active steps produce lines.
                result += AddFilterSetupLine(GetGraphicsEngineSetupFilterRgbGrayAdjust(filterChain.GammaAdjust, colorSpace)) +
                          AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SharpSmooth, colorSpace)) +
                          AddFilterSetupLine(GetGraphicsEngineSetupFilterLabAdjust(filterChain.GammaAdjust, colorSpace)) +
                          AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.ColorExchange, colorSpace)) +
                          AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.AutoThreshold, colorSpace)) +
                          AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SnapBlackWhite, colorSpace)) +
                          GetGraphicsEngineSetupFilter(filterChain.ModifyMonochrome, innerColorSpace);
            }

            // The chain is traced as a single flattened line for debugging.
            LantavoTracer.TraceDebug("GetGraphicsEngineSetupFilterChain: {0}", result.FlatLine());

            return result;
        }

        public static string GetGraphicsEngineSetupPrintQualitySetting(LantavoPrintQualitySetting printQualitySetting)
        {
            // Uses the colour mode stored in the setting and does not replace monochrome by gray.
            return GetGraphicsEngineSetupPrintQualitySetting(printQualitySetting, false, printQualitySetting.ColorMode);
        }

        /// <summary>
        /// Chooses config bits and the filter chain from the colour mode; DeviceRgb also depends on
        /// the managed colour space. Unsupported modes or spaces give an empty string.
        /// </summary>
        public static string GetGraphicsEngineSetupPrintQualitySetting(LantavoPrintQualitySetting printQualitySetting, bool overwriteBlackWhiteByGray, LantavoColorMode colorMode)
        {
            if (printQualitySetting == null)
            {
                throw new ArgumentNullException("printQualitySetting");
            }

            switch (colorMode)
            {
                case LantavoColorMode.Monochrome:
                    // With gray replacement, monochrome is rendered at 8 bits and the chain passes
                    // the flag on.
                    if (overwriteBlackWhiteByGray)
                    {
                        return "/config=(/bits=8 /planes=1) " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainBlack, LantavoFilterChainColorSpace.Monochrome, overwriteBlackWhiteByGray);
                    }
                    return "/config=(/bits=1 /planes=1) " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainBlack, LantavoFilterChainColorSpace.Monochrome);
                case LantavoColorMode.GrayScale:
                    return "/config=(/bits=8 /planes=1) " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainGray, LantavoFilterChainColorSpace.Gray);
                case LantavoColorMode.DeviceRgb:
                    string returnString;
                    // DeviceCmyk and DeviceMonochrome both use the CMYK chain with cmyk output and
                    // no config group.
                    switch (printQualitySetting.ColorManagementColorSpace)
                    {
                        case LantavoColorManagementColorSpace.DeviceCmyk:
                        case LantavoColorManagementColorSpace.DeviceMonochrome:
                            returnString = "/color_space=output=cmyk " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainCmyk, LantavoFilterChainColorSpace.Cmyk);
                            break;

                        case LantavoColorManagementColorSpace.DeviceRgb:
                            returnString = "/color_space=output=rgb /config=(/bits=24 /planes=1) " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainRgb, LantavoFilterChainColorSpace.Rgb);
                            break;

                        case LantavoColorManagementColorSpace.Lab:
                            returnString = "/color_space=output=labu /config=(/bits=24 /planes=1) " + GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainLab, LantavoFilterChainColorSpace.Lab);
                            break;

                        default:
                            returnString = string.Empty;
                            break;
                    }

                    return returnString;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Builds gamut warning settings: extended checking with grey-out, limit 12 and margin 2
        /// when UseCheckGamutExtended is set, simple checking otherwise, and in both cases a
        /// check_gamut_color of 255/0/0.
        /// </summary>
        private static string GetIccParameterGamutWarning()
        {
            string gammutWarningString;
            if (UseCheckGamutExtended)
            {
                gammutWarningString = LantavoGraphicsEngineParameterCreator.CreateParameterString("check_gamut_ex") +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("check_gamut_greyout", true) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("gamut_limit", 12) +
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("gamut_margin", 2);
            }
            else
            {
                gammutWarningString = LantavoGraphicsEngineParameterCreator.CreateParameterString("check_gamut", true);
            }

            gammutWarningString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("check_gamut_color",
                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("r", "255") +
                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("g", "0") +
                                                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("b", "0"));

            return gammutWarningString;
        }

        /// <summary>
        /// Trims a statement and ends it with a newline; empty or whitespace-only text gives an
        /// empty string, so skipped steps add no blank lines.
        /// </summary>
        private static string AddFilterSetupLine(string filterSetupString)
        {
            if (!string.IsNullOrWhiteSpace(filterSetupString))
            {
                return filterSetupString.Trim() + Environment.NewLine;
            }

            return string.Empty;
        }
    }
}
