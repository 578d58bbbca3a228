/*
 * Translates number formats and colours between Excel format codes and HA format strings, which
 * are XML attribute text carrying format, decimals, fontcolor and bkcolor. DecodeExcelFormat
 * classifies an Excel code by running a fixed sequence of pattern checks, yielding a type name, a
 * decimal count and a negative-number style. DecodeHAFormat goes the other way: it builds an Excel
 * code from the type and decimals attributes plus a negative style of the same kind
 * DecodeExcelFormat emits. Colours travel as Excel integers with red in the low byte;
 * DecodeExcelColor turns one into "#RRGGBB", and EncodeExcelColor resolves hex or named attribute
 * colours through GetExcelColor and the _colors table. Every member is static, and no state is
 * shared beyond two lookup arrays that nothing here modifies after initialisation.
 */
using NorvoNor;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ZenroRa.RangeProcessor
{
    /// <summary>
    /// Has no members of its own and only encloses ExcelFormatDecoder, so callers reach the decoder
    /// as RangeProcessorExcelFormat.ExcelFormatDecoder.
    /// </summary>
    class RangeProcessorExcelFormat
    {
        /// <summary>
        /// Groups the static conversions; none of its methods depends on a previous call, so they
        /// can be used in any order.
        /// </summary>
        public static class ExcelFormatDecoder
        {
            /// <summary>
            /// Fraction codes recognised by DecodeExcelFormat, compared by exact, case-sensitive
            /// equality against the trimmed input, so "# ?/4" matches but "#  ?/4" or "# ?/5" does
            /// not.
            /// </summary>
            private static string[] _fractionFormats = new string[] {
                                                        "# ?/?",
                                                        "# ??/??",
                                                        "# ???/???",
                                                        "# ?/2",
                                                        "# ?/4",
                                                        "# ?/8",
                                                        "# ??/16",
                                                        "# ?/10",
                                                        "# ??/100"
                                                    };



            /// <summary>
            /// Classifies an Excel number format code, setting haType, decimalPlaces and
            /// sNegativeType, and returns true only when one of the checks recognises the code. The
            /// checks run in a fixed order and the first hit wins. Unrecognised codes still get
            /// defaults and return false. A null or blank format throws ArgumentException before
            /// any output is assigned.
            /// </summary>
            public static bool DecodeExcelFormat(string format, bool isAttribute, out string haType, out int decimalPlaces, out string sNegativeType)
            {
                if (string.IsNullOrWhiteSpace(format))
                {
                    throw new ArgumentException($"{nameof(ExcelFormatDecoder)}.{nameof(DecodeExcelFormat)}() - Invalid format string.");
                }
                // Trimming lets the equality tests and the start-anchored patterns below ignore
                // surrounding whitespace.
                format = format.Trim();

                // Get negative number type (default is 'black')
                sNegativeType = "black";
                // The negative style is settled before any return, so every return path carries
                // it. The bracketed-red pattern is tested first because it also contains
                // ";[Word]"; e.g. "#,##0_);[Red](#,##0)" gives red_bracket while "0;[Red]0" gives
                // red. Any bracketed word qualifies, not only Red.
                if (Regex.Match(format, @"_\);\[(\w+)\]\(").Success)
                {
                    sNegativeType = "red_bracket";
                }
                else if (Regex.Match(format, @";\[(\w+)\]").Success)
                {
                    sNegativeType = "red";
                }
                else if (Regex.Match(format, @"_\);\(").Success)
                {
                    sNegativeType = "black_bracket";
                }


                // General format
                if (format.ToLower() == "general")
                {
                    // The comparison is case-insensitive, so "GENERAL" also lands here; the type
                    // depends only on isAttribute.
                    haType = isAttribute ? "Row Format" : "Number";
                    decimalPlaces = 0;
                    return true;
                }

                // Text format
                if (format == "@")
                {
                    // Only the bare "@" counts; a longer code containing @ falls through to the
                    // later checks.
                    haType = isAttribute ? "Text" : "Number";
                    decimalPlaces = 0;
                    return true;
                }

            


                // Fraction number format
                if (format[0] == '#' && _fractionFormats.Contains(format))
                {
                    haType = "Number";
                    int i = format.IndexOf('/');
                    // The decimal count is the length of the denominator text, e.g. "# ??/16"
                    // gives "16", so 2, and "# ???/???" gives 3.
                    decimalPlaces = format.Substring(i + 1).Length;
                    return true;
                }

                // Percent format
                if (Regex.Match(format, @"0(?:\.\d+){0,1}\%").Success)
                {
                    // The pattern is unanchored, so a "0%" or "0.00%" anywhere in the code
                    // qualifies. Decimals come from the first '.' and first '%': "0.00%" gives
                    // i=1, j=4, so 2; "0%" has no '.', so 0.
                    haType = "Percent";
                    int i = format.IndexOf('.');
                    int j = format.IndexOf('%');
                    decimalPlaces = (i >= 0 && j >= i) ? j - i - 1 : 0;
                    return true;
                }

                // Scientific number format
                if (Regex.Match(format.ToUpper(), @"0\.(?:0+){0,1}E\+00").Length == format.Length)
                {
                    // The match is compared by length because the pattern is unanchored; a match
                    // as long as the input must span all of it. A failed match has length 0, which
                    // never equals the non-empty trimmed format. For "0.00E+00", i=1 and j=4 give
                    // 2 decimals, and "0.E+00" gives 0.
                    haType = "Number";
                    int i = format.IndexOf('.');
                    int j = format.ToUpper().IndexOf('E');
                    decimalPlaces = j - i - 1;
                    return true;
                }

                // Number format
                if (Regex.Match(format, @"^(?:\#\,\#\#){0,1}0(?:\.0+){0,1}(?:$|\;|_\)\;)").Success)
                {
                    // The pattern is anchored at the start and may end at the string end, a ';' or
                    // "_);", so negative sections may follow. Zeros are counted right after the
                    // first '.', so "#,##0.00_);(#,##0.00)" gives 2.
                    haType = "Number";
                    decimalPlaces = 0;
                    int i = format.IndexOf('.');
                    if (i >= 0)
                    {
                        i += 1;
                        while (i < format.Length && format[i] == '0')
                        {
                            decimalPlaces += 1;
                            i += 1;
                        }
                    }
                    return true;
                }

                // Currency format
                if (Regex.Match(format, @"^(?:\$|\[\$.*\])\s{0,1}(?:\#\,\#\#){0,1}0(?:\.0+){0,1}").Success ||
                    Regex.Match(format, @"^(?:\#\,\#\#){0,1}0(?:\.0+){0,1}\s{0,1}(?:\$|\[\$.*\])").Success)
                {
                    // The symbol may be "$" or a bracketed "[$...]" tag, before or after the
                    // digits. Counting starts after the first "0.0": in "$#,##0.00" that text is
                    // at 5, i becomes 7, and zeros at 7 and 8 give 2. "$#,##0" has no "0.0" and
                    // gives 0.
                    haType = "Currency";
                    decimalPlaces = 0;
                    int i = format.IndexOf("0.0");
                    if (i >= 0)
                    {
                        i += 2;
                        while (i < format.Length && format[i] == '0')
                        {
                            decimalPlaces += 1;
                            i += 1;
                        }
                    }
                    return true;
                }

                // Exception for accounting format
                Match m = Regex.Match(format, @"\*\s\#\,\#\#0(?:\.0+){0,1}");
                // Catches accounting codes such as "_($* #,##0.00_)", whose leading characters
                // defeat the start-anchored currency patterns. The match "* #,##0.00" is 10 long
                // with '.' at 7, so 10 - 7 - 1 = 2 decimals, and the type reported is Number
                // rather than Currency.
                if (m.Success)
                {
                    haType = "Number";
                    decimalPlaces = 0;
                    string sFormat = format.Substring(m.Index, m.Length);
                    int i = sFormat.IndexOf('.');
                    if (i >= 0)
                    {
                        decimalPlaces = sFormat.Length - i - 1;
                    }
                    return true;
                }

                // The outputs match the General case, so callers must use the false return to tell
                // an unrecognised code from a recognised one.
                haType = isAttribute ? "Row Format" : "Number";
                decimalPlaces = 0;
                return false;
            }




            /// <summary>
            /// Builds an Excel format code from an HA format string and a negative style, returning
            /// whether the result counts as a custom format. The negative style is expected to be
            /// one of the values DecodeExcelFormat sets, and it must be non-null because it is
            /// lower-cased below. A null or blank haFormat throws ArgumentException.
            /// </summary>
            public static bool DecodeHAFormat(string haFormat, string sNegativeFormat, bool isAttribute, out string excelFormat)
            {
                if (string.IsNullOrWhiteSpace(haFormat))
                {
                    throw new ArgumentException($"{nameof(ExcelFormatDecoder)}.{nameof(DecodeHAFormat)}() - Invalid format string.");
                }
                haFormat = haFormat.Trim();

                // Load HA format into XML element
                XElement xmlNode = null;
                try
                {
                    // The attribute text, e.g. format="Currency" decimals="2", is wrapped in a
                    // dummy element so XElement.Parse can read its attributes. Unquoted or
                    // malformed attributes fail here.
                    xmlNode = XElement.Parse($"<element {haFormat} />");
                }
                catch (Exception e)
                {
                    // The parse error is logged at Trace level and replaced by an
                    // ArgumentException naming the input; the original exception is not attached
                    // as inner exception.
                    Logger.Log(e, LogLevel.Trace);
                    throw new ArgumentException(string.Format($"{nameof(ExcelFormatDecoder)}.{nameof(DecodeHAFormat)}() - Invalid format string '{{0}}'.", haFormat));
                }

                // Convert the format
                bool bIsCustom = false;

                XAttribute xmlAtt = xmlNode.Attribute("format");
                // A missing format attribute gets the same default as DecodeExcelFormat uses for
                // General and unrecognised codes.
                string haType = (xmlAtt == null) ? (isAttribute ? "Row Format" : "Number") : xmlAtt.Value;

                xmlAtt = xmlNode.Attribute("decimals");
                // A missing decimals attribute means 0. A non-integer value makes Convert.ToInt32
                // throw, and nothing here catches it. Zero or negative values produce no decimal
                // part because of the > 0 checks below.
                int iDecimalPlaces = (xmlAtt == null) ? 0 : Convert.ToInt32(xmlAtt.Value);
                
                // Type names are matched case-insensitively, and each "(abs)" variant yields the
                // same code as its plain form.
                switch (haType.ToLower())
                {
                    case "row format":
                        excelFormat = "General";
                        // Row format and text count as custom only for attributes; the numeric
                        // types below always count as custom.
                        bIsCustom = isAttribute;
                        break;

                    case "text":
                        excelFormat = "@";
                        bIsCustom = isAttribute;
                        break;

                    case "number":
                    case "number(abs)":
                        // PadRight widens "." to iDecimalPlaces+1 characters with zeros, so 2
                        // decimals give ".00" and the code "#,##0.00"; 0 decimals give "#,##0".
                        excelFormat = $@"#,##0{((iDecimalPlaces > 0) ? ".".PadRight(iDecimalPlaces+1, '0') : "")}";
                        bIsCustom = true;
                        break;

                    case "currency":
                    case "currency(abs)":
                        excelFormat = $@"$#,##0{((iDecimalPlaces > 0) ? ".".PadRight(iDecimalPlaces + 1, '0') : "")}";
                        bIsCustom = true;
                        break;

                    case "percent":
                    case "percent(abs)":
                        excelFormat = $@"0{((iDecimalPlaces > 0) ? ".".PadRight(iDecimalPlaces + 1, '0') : "")}%";
                        bIsCustom = true;
                        break;

                    default:
                        // Unknown types fall back to General and report a non-custom format.
                        excelFormat = "General";
                        bIsCustom = false;
                        break;
                }

                // Every style except "black" turns the base into a positive;negative two-section
                // code built from the same base, and the suffix is added to any base, including
                // General and @.
                switch (sNegativeFormat.ToLower())
                {
                    case "red":
                        // For example "#,##0.00" becomes "#,##0.00;[Red]#,##0.00".
                        excelFormat = $@"{excelFormat};[Red]{excelFormat}";
                        break;

                    case "black_bracket":
                        excelFormat = $@"{excelFormat}_);({excelFormat})";
                        break;

                    // Unrecognised style names share this branch, so only "black" leaves the code
                    // single-section. For example "#,##0" becomes "#,##0_);[Red](#,##0)".
                    case "red_bracket":
                    default:
                        excelFormat = $@"{excelFormat}_);[Red]({excelFormat})";
                        break;

                    case "black":
                        break;
                }

                return bIsCustom;
            }



            /// <summary>
            /// Reads an Excel colour integer with red in the low byte, then green, then blue, and
            /// ignores bits above the third byte. For example 0x0080FF gives red FF, green 80, blue
            /// 00, so "#FF8000". A negative input leaves a negative remainder, which Convert.ToByte
            /// rejects with OverflowException.
            /// </summary>
            public static string DecodeExcelColor(int excelColor)
            {
                System.Int64 lColor = Convert.ToInt64(excelColor);
                byte red = Convert.ToByte(lColor % 256);
                byte green = Convert.ToByte((lColor >> 8) % 256);
                byte blue = Convert.ToByte((lColor >> 16) % 256);
                return $"#{red:X2}{green:X2}{blue:X2}";
            }


            /// <summary>
            /// Reads the fontcolor and bkcolor attributes of an HA format string and returns each
            /// as an Excel colour integer. A missing or blank attribute, or a colour GetExcelColor
            /// cannot resolve, yields null. A null or blank string and unparseable attribute text
            /// throw ArgumentException.
            /// </summary>
            public static void EncodeExcelColor(string haFormat, out int? fontColor, out int? bkColor)
            {
                if (string.IsNullOrWhiteSpace(haFormat))
                {
                    throw new ArgumentException($"{nameof(ExcelFormatDecoder)}.{nameof(EncodeExcelColor)}() - Invalid format string.");
                }

                // Load HA format into XML element
                XElement xmlNode = null;
                try
                {
                    xmlNode = XElement.Parse($"<element {haFormat} />");
                }
                catch (Exception e)
                {
                    Logger.Log(e, LogLevel.Trace);
                    throw new ArgumentException(string.Format($"{nameof(ExcelFormatDecoder)}.{nameof(EncodeExcelColor)}() - Invalid format string '{{0}}'.", haFormat));
                }

                // Convert the format
                XAttribute xmlAtt = xmlNode.Attribute("fontcolor");
                // Both attributes are resolved independently, so one may be null while the other
                // holds a value.
                fontColor = (xmlAtt == null || string.IsNullOrWhiteSpace(xmlAtt.Value)) ? (int?)null : GetExcelColor(xmlAtt.Value);

                xmlAtt = xmlNode.Attribute("bkcolor");
                bkColor = (xmlAtt == null || string.IsNullOrWhiteSpace(xmlAtt.Value)) ? (int?)null : GetExcelColor(xmlAtt.Value);
            }


            /// <summary>
            /// Turns "#RRGGBB" or a colour name into an Excel colour integer with red in the low
            /// byte, and returns null for a name not found in _colors.
            /// </summary>
            private static int? GetExcelColor(string haColor)
            {
                // The upper-cased copy makes the hex test case-insensitive. Because the pattern is
                // unanchored, the length check makes the whole string match, so "#FF8000" passes
                // but "x#FF8000" does not.
                Match m = Regex.Match(haColor.ToUpper(), @"#[0-9,A-F]{6}");
                if (m.Success && m.Length == haColor.Length)
                {
                    // The RR, GG and BB pairs are reversed into BBGGRR. For example "#FF8000"
                    // becomes "0x000080FF", or 33023, which DecodeExcelColor turns back into
                    // "#FF8000". Convert.ToInt32 with base 16 accepts the 0x prefix and either
                    // letter case.
                    return Convert.ToInt32("0x00" + haColor.Substring(5, 2) + haColor.Substring(3, 2) + haColor.Substring(1, 2), 16);
                }
                try
                {
                    haColor = haColor.ToLower();
                    // Names are matched after lower-casing by a linear scan. First throws
                    // InvalidOperationException when nothing matches, and the catch below turns
                    // that into null. The table value is formatted as "#" plus six hex digits, so
                    // it goes through the same pair reversal as hex input.
                    haColor = string.Format($"#{_colors.First(t => (t.Item1 == haColor)).Item2:X6}");
                }
                catch (Exception e)
                {
                    Logger.Log(e, LogLevel.Trace);
                    return null;
                }

                // Here haColor holds the "#RRGGBB" text built from the table, not the caller's
                // name.
                return Convert.ToInt32("0x00" + haColor.Substring(5, 2) + haColor.Substring(3, 2) + haColor.Substring(1, 2), 16);
            }


            /// <summary>
            /// Lower-case colour names paired with values read as 0xRRGGBB, since GetExcelColor
            /// formats them as six hex digits before reversing the pairs. Spelling variants such as
            /// gray and grey are separate entries with the same value, and the first matching name
            /// wins.
            /// </summary>
            private static Tuple<string, int>[] _colors = new Tuple<string, int>[] {
                        new Tuple<string,int>("aliceblue", 15792383),
                        new Tuple<string,int>("antiquewhite", 16444375),
                        new Tuple<string,int>("aqua", 65535),
                        new Tuple<string,int>("aquamarine", 8388564),
                        new Tuple<string,int>("azure", 15794175),
                        new Tuple<string,int>("beige", 16119260),
                        new Tuple<string,int>("bisque", 16770244),
                        new Tuple<string,int>("black", 0),
                        new Tuple<string,int>("blanchedalmond", 16772045),
                        new Tuple<string,int>("blue", 255),
                        new Tuple<string,int>("blueviolet", 9055202),
                        new Tuple<string,int>("brown", 10824234),
                        new Tuple<string,int>("burlywood", 14596231),
                        new Tuple<string,int>("cadetblue", 6266528),
                        new Tuple<string,int>("chartreuse", 8388352),
                        new Tuple<string,int>("chocolate", 13789470),
                        new Tuple<string,int>("coral", 16744272),
                        new Tuple<string,int>("cornflowerblue", 6591981),
                        new Tuple<string,int>("cornsilk", 16775388),
                        new Tuple<string,int>("crimson", 14423100),
                        new Tuple<string,int>("cyan", 65535),
                        new Tuple<string,int>("darkblue", 139),
                        new Tuple<string,int>("darkcyan", 35723),
                        new Tuple<string,int>("darkgoldenrod", 12092939),
                        new Tuple<string,int>("darkgray", 11119017),
                        new Tuple<string,int>("darkgrey", 11119017),
                        new Tuple<string,int>("darkgreen", 25600),
                        new Tuple<string,int>("darkkhaki", 12433259),
                        new Tuple<string,int>("darkmagenta", 9109643),
                        new Tuple<string,int>("darkolivegreen", 5597999),
                        new Tuple<string,int>("darkorange", 16747520),
                        new Tuple<string,int>("darkorchid", 10040012),
                        new Tuple<string,int>("darkred", 9109504),
                        new Tuple<string,int>("darksalmon", 15308410),
                        new Tuple<string,int>("darkseagreen", 9419919),
                        new Tuple<string,int>("darkslateblue", 4734347),
                        new Tuple<string,int>("darkslategray", 3100495),
                        new Tuple<string,int>("darkslategrey", 3100495),
                        new Tuple<string,int>("darkturquoise", 52945),
                        new Tuple<string,int>("darkviolet", 9699539),
                        new Tuple<string,int>("deeppink", 16716947),
                        new Tuple<string,int>("deepskyblue", 49151),
                        new Tuple<string,int>("dimgray", 6908265),
                        new Tuple<string,int>("dimgrey", 6908265),
                        new Tuple<string,int>("dodgerblue", 2003199),
                        new Tuple<string,int>("firebrick", 11674146),
                        new Tuple<string,int>("floralwhite", 16775920),
                        new Tuple<string,int>("forestgreen", 2263842),
                        new Tuple<string,int>("fuchsia", 16711935),
                        new Tuple<string,int>("gainsboro", 14474460),
                        new Tuple<string,int>("ghostwhite", 16316671),
                        new Tuple<string,int>("gold", 16766720),
                        new Tuple<string,int>("goldenrod", 14329120),
                        new Tuple<string,int>("gray", 8421504),
                        new Tuple<string,int>("grey", 8421504),
                        new Tuple<string,int>("green", 32768),
                        new Tuple<string,int>("greenyellow", 11403055),
                        new Tuple<string,int>("honeydew", 15794160),
                        new Tuple<string,int>("hotpink", 16738740),
                        new Tuple<string,int>("indianred", 13458524),
                        new Tuple<string,int>("indigo", 4915330),
                        new Tuple<string,int>("ivory", 16777200),
                        new Tuple<string,int>("khaki", 15787660),
                        new Tuple<string,int>("lavender", 15132410),
                        new Tuple<string,int>("lavenderblush", 16773365),
                        new Tuple<string,int>("lawngreen", 8190976),
                        new Tuple<string,int>("lemonchiffon", 16775885),
                        new Tuple<string,int>("lightblue", 11393254),
                        new Tuple<string,int>("lightcoral", 15761536),
                        new Tuple<string,int>("lightcyan", 14745599),
                        new Tuple<string,int>("lightgoldenrodyellow", 16448210),
                        new Tuple<string,int>("lightgray", 13882323),
                        new Tuple<string,int>("lightgrey", 13882323),
                        new Tuple<string,int>("lightgreen", 9498256),
                        new Tuple<string,int>("lightpink", 16758465),
                        new Tuple<string,int>("lightsalmon", 16752762),
                        new Tuple<string,int>("lightseagreen", 2142890),
                        new Tuple<string,int>("lightskyblue", 8900346),
                        new Tuple<string,int>("lightslategray", 7833753),
                        new Tuple<string,int>("lightslategrey", 7833753),
                        new Tuple<string,int>("lightsteelblue", 11584734),
                        new Tuple<string,int>("lightyellow", 16777184),
                        new Tuple<string,int>("lime", 65280),
                        new Tuple<string,int>("limegreen", 3329330),
                        new Tuple<string,int>("linen", 16445670),
                        new Tuple<string,int>("magenta", 16711935),
                        new Tuple<string,int>("maroon", 8388608),
                        new Tuple<string,int>("mediumaquamarine", 6737322),
                        new Tuple<string,int>("mediumblue", 205),
                        new Tuple<string,int>("mediumorchid", 12211667),
                        new Tuple<string,int>("mediumpurple", 9662683),
                        new Tuple<string,int>("mediumseagreen", 3978097),
                        new Tuple<string,int>("mediumslateblue", 8087790),
                        new Tuple<string,int>("mediumspringgreen", 64154),
                        new Tuple<string,int>("mediumturquoise", 4772300),
                        new Tuple<string,int>("mediumvioletred", 13047173),
                        new Tuple<string,int>("midnightblue", 1644912),
                        new Tuple<string,int>("mintcream", 16121850),
                        new Tuple<string,int>("mistyrose", 16770273),
                        new Tuple<string,int>("moccasin", 16770229),
                        new Tuple<string,int>("navajowhite", 16768685),
                        new Tuple<string,int>("navy", 128),
                        new Tuple<string,int>("oldlace", 16643558),
                        new Tuple<string,int>("olive", 8421376),
                        new Tuple<string,int>("olivedrab", 7048739),
                        new Tuple<string,int>("orange", 16753920),
                        new Tuple<string,int>("orangered", 16729344),
                        new Tuple<string,int>("orchid", 14315734),
                        new Tuple<string,int>("palegoldenrod", 15657130),
                        new Tuple<string,int>("palegreen", 10025880),
                        new Tuple<string,int>("paleturquoise", 11529966),
                        new Tuple<string,int>("palevioletred", 14381203),
                        new Tuple<string,int>("papayawhip", 16773077),
                        new Tuple<string,int>("peachpuff", 16767673),
                        new Tuple<string,int>("peru", 13468991),
                        new Tuple<string,int>("pink", 16761035),
                        new Tuple<string,int>("plum", 14524637),
                        new Tuple<string,int>("powderblue", 11591910),
                        new Tuple<string,int>("purple", 8388736),
                        new Tuple<string,int>("red", 16711680),
                        new Tuple<string,int>("rosybrown", 12357519),
                        new Tuple<string,int>("royalblue", 4286945),
                        new Tuple<string,int>("saddlebrown", 9127187),
                        new Tuple<string,int>("salmon", 16416882),
                        new Tuple<string,int>("sandybrown", 16032864),
                        new Tuple<string,int>("seagreen", 3050327),
                        new Tuple<string,int>("seashell", 16774638),
                        new Tuple<string,int>("sienna", 10506797),
                        new Tuple<string,int>("silver", 12632256),
                        new Tuple<string,int>("skyblue", 8900331),
                        new Tuple<string,int>("slateblue", 6970061),
                        new Tuple<string,int>("slategray", 7372944),
                        new Tuple<string,int>("slategrey", 7372944),
                        new Tuple<string,int>("snow", 16775930),
                        new Tuple<string,int>("springgreen", 65407),
                        new Tuple<string,int>("steelblue", 4620980),
                        new Tuple<string,int>("tan", 13808780),
                        new Tuple<string,int>("teal", 32896),
                        new Tuple<string,int>("thistle", 14204888),
                        new Tuple<string,int>("tomato", 16737095),
                        new Tuple<string,int>("turquoise", 4251856),
                        new Tuple<string,int>("violet", 15631086),
                        new Tuple<string,int>("wheat", 16113331),
                        new Tuple<string,int>("white", 16777215),
                        new Tuple<string,int>("whitesmoke", 16119285),
                        new Tuple<string,int>("yellow", 16776960),
                        new Tuple<string,int>("yellowgreen", 10145074)
                            };
        }
    }
}
