/*
 * Extension helpers for strings and byte arrays: cropping text to a length at a word, sentence or
 * paragraph boundary, hex encoding and decoding, HTML escaping, and stripping characters that XML
 * does not allow. The cropping methods share cropInternal, which walks backward from the requested
 * length to the nearest separator in a given set and cuts the string through a ref parameter.
 * CropByWord then adds the ellipsis. RemoveInvalidXmlChars scans once to find the first bad
 * character; if there is none it returns the input untouched, otherwise it rebuilds the string
 * from that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;

namespace TELVINIA.Utils.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return String.IsNullOrEmpty(value);
        }
        public static bool IsNotNullOrEmpty(this string value)
        {
            return !String.IsNullOrEmpty(value);
        }
        /// <summary>
        /// A value outside the three enum members returns the text uncropped. Word cropping always
        /// asks for the trailing ellipsis.
        /// </summary>
        public static string Crop(this string value, StringTruncateMethod method, int length)
        {
            switch (method)
            {
                case StringTruncateMethod.Paragraph:
                    {
                        return CropByParagraph(value, length);
                    }
                case StringTruncateMethod.Sentence:
                    {
                        return CropBySentence(value, length);
                    }
                case StringTruncateMethod.Word:
                    {
                        return CropByWord(value, length, true);
                    }
            }

            return value;
        }


        /// <summary>
        /// Word breaks include punctuation and the space, sentence breaks only the three end marks,
        /// and paragraph breaks the CR and LF characters.
        /// </summary>
        private static readonly HashSet<Char> _wordSplitChars = new HashSet<char>() { ',', '.', '!', '?', ':', ';', '-', ' ' };
        private static readonly HashSet<Char> _sentenceSplitChars = new HashSet<char>() { '?', '.', '!' };
        private static readonly HashSet<Char> _paragraphSplitChars = new HashSet<char>() { '\r', '\n' };

        /// <summary>
        /// A line break anywhere in the text wins over length: "Line one\nLine two" with length 3
        /// returns "Line one". Only text without CR or LF falls through to word cropping with an
        /// ellipsis.
        /// </summary>
        public static string CropByParagraph(this string value, int length)
        {
            string result = value;
            var splitChars = _paragraphSplitChars.ToArray();
            var bunchOfNewLineCharPositions = value.IndexOfAny(splitChars);
            if (bunchOfNewLineCharPositions  > -1)
                return result.Substring(0, bunchOfNewLineCharPositions);
            return CropByWord(value, length, true);
        }


        /// <summary>
        /// Keeps the sentence mark itself: "Hi there. Bye now" with length 10 finds the period at
        /// index 8 and returns "Hi there.". The ellipsis flag from cropInternal is discarded.
        /// </summary>
        public static string CropBySentence(this string value, int length)
        {
            bool addThreeDots = cropInternal(ref value, length, _sentenceSplitChars, false, true);
            return value;
        }

        /// <summary>
        /// Null or empty input is returned as is. The ellipsis is added whenever the text was
        /// shortened, even when no separator was found and the cut fell exactly at length. So
        /// "Supercalifragilistic" with length 5 becomes "Super...", and the result can be up to
        /// three characters longer than length.
        /// </summary>
        public static string CropByWord(this string value, int length, bool addThreeDots)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string result = value;
            bool addThreeDots2 = cropInternal(ref result, length, _wordSplitChars, true);
            if (result.Length < value.Length & addThreeDots)
                result += "...";
            return result;
        }

        /// <summary>
        /// Cuts before a run of the given separators and drops them; a null set falls back to the
        /// word separators.
        /// </summary>
        public static string CropByChars(this string value, int length, HashSet<char> splitChars)
        {
            bool addThreeDots = cropInternal(ref value, length, splitChars, false, false);
            return value;
        }
        /// <summary>
        /// Returns false and leaves value alone when it is null, empty or no longer than length;
        /// only after that is a negative length rejected. Since value.Length then exceeds length,
        /// value[length] is in range, so the scan starts on the character just past the limit.
        /// </summary>
        private static bool cropInternal(ref string value, int length, HashSet<char> splitChars, bool includeWhitespaces, bool keepSplitChars = false)
        {
            if (String.IsNullOrEmpty(value) || value.Length <= length)
            {
                return false;
            }

            if (length < 0)
            {
                throw new ArgumentException("Invalid length.", "length");
            }

            if (splitChars == null)
            {
                splitChars = _wordSplitChars;
            }

            int currentPosition = length;
            bool addThreeDots = true;
            for (int position = currentPosition; position >= 0; position--)
            {
                var charFound = false;
                // Without keepSplitChars this walks back over the whole run of separators, so the
                // cut lands just after the last word character. With it, the loop stops on the
                // separator and the cut keeps it. For "Hello, world again" with length 8, the scan
                // passes the space at 6 and the comma at 5, stops at index 4 and cuts at 5, giving
                // "Hello".
                while (splitChars.Contains(value[position]) || (Char.IsWhiteSpace(value[position]) & includeWhitespaces))
                {
                    charFound = true;
                    if (position == 0) break;
                    if (keepSplitChars) break;
                    position--;
                }
                currentPosition = position;
                if (charFound)
                {
                    currentPosition = position + 1;
                    break;
                }
            }

            // Reaching index 0 with no separator leaves currentPosition at 0, so the text is cut
            // hard at length and the flag reports no ellipsis.
            if (currentPosition == 0)
            {
                currentPosition = length;
                addThreeDots = false;
            }


            value = value.Substring(0, currentPosition);
            return addThreeDots;
        }


        /// <summary>
        /// Cuts the string at the first line break (\n or \r\n)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StripCharsAfterNewLine(this string s)
        {
            // "a\r\nb" finds the LF at 2, steps back over the CR to 1 and returns "a". Text with
            // no LF comes back unchanged, and a lone CR does not cut.
            int idx = s.IndexOf('\n'); 
            if (idx > -1)
            {
                if (idx > 0 && s[idx - 1] == '\r') idx--;
                s = s.Substring(0, idx);
            }
            return s;
        }


        /// <summary>
        /// Two lowercase hex digits per byte in array order, so {0x0A, 0xFF} becomes "0aff"; an
        /// empty array gives an empty string.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2").ToLower());
            }

            return hex.ToString();
        }

        /// <summary>
        /// Decodes consecutive digit pairs and ignores an odd trailing character, so "abc" yields
        /// the single byte 0xAB. A pair that is not hex makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] FromHexString(this string str)
        {
            var len = str.Length / 2;
            var bytes = new byte[len];
            for (var i = 0; i < len; i++)
            {
                bytes[i] = Convert.ToByte(str.Substring(2 * i, 2), 16);
            }

            return bytes;
        }

        public static string EscapeHtmlChars(this string s)
        {
            if (String.IsNullOrEmpty(s))
                return s;
            var escaped = System.Web.HttpUtility.HtmlEncode(s);
            // HtmlEncode only lengthens what it changes, so an unchanged length means nothing
            // needed escaping and the original instance is returned.
            if (escaped.Length == s.Length)
                return s;
            // Maybe someone decided to escape the already escaped string.
            var pos = escaped.IndexOf("&amp;amp;", StringComparison.Ordinal);
            // An already escaped "&amp;" encodes to "&amp;amp;" and collapses back to "&amp;",
            // whereas "&lt;" becomes "&amp;lt;" and stays that way.
            while (pos > -1)
            {
                // Collapses repeated encoding, so "&amp;amp;amp;" becomes "&amp;" after enough
                // passes.
                escaped = escaped.Replace("&amp;amp;", "&amp;");
                pos = escaped.IndexOf("&amp;amp;", StringComparison.Ordinal);
            }
            return escaped;
        }

        /// <summary>
        /// appends the string + Environment.NewLine
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static StringBuilder AppendFormatWithNewLine(this StringBuilder sb, string format, object args)
        {
            // Returns the same builder so calls can be chained.
            sb.AppendFormat(format, args);
            sb.Append(Environment.NewLine);
            return sb;
        }

        /// <summary>
        /// Characters are checked with XmlConvert.IsXmlChar, and numeric character references are
        /// decoded first, so a reference to a disallowed code point counts as invalid too. For
        /// "a&amp;#1;b" the first pass stops at index 1 and the second rebuilds "ab". Valid
        /// references such as "&amp;#65;" are copied as text, not replaced by their character.
        /// </summary>
        public static string RemoveInvalidXmlChars(this string s)
        {
            // Scratch buffer shared with getCharacterFromEntity, which clears it on every call.
            StringBuilder tmp = new StringBuilder(10);
            int orgLen = s.Length;

            int curr = -1;
            int invalidPos = -1;
            char c;
            string xmlEntity;

            if (orgLen > 0)
            {
                curr = -1;
                while (curr < orgLen - 1)
                {
                    curr++;
                    c = s[curr];
                    xmlEntity = "";
                    if (c == '>')
                    {
                        continue;
                    }
                    else if (!XmlConvert.IsXmlChar(c))
                    {
                        invalidPos = curr;
                        break; //exit while
                    }
                    else if (c == '&' && curr < orgLen - 1 && s[curr + 1] == '#')
                    {
                        var full = curr;
                        c = getCharacterFromEntity(curr, out xmlEntity);

                        // Moves curr to the last character of the reference so the loop's
                        // increment lands just past it; a malformed reference spans only the part
                        // read before it broke.
                        curr += xmlEntity.Length - 1;
                        if (!XmlConvert.IsXmlChar(c))
                        {
                            // Records the start of the reference, not its end, so the rebuild pass
                            // decodes it again.
                            invalidPos = full;
                            break; //exit while
                        }
                    }
                }
            }
            // With no invalid character found, the input instance itself is returned and nothing
            // is copied.
            if (invalidPos == -1)
            {
                return s;
            }

            var p = invalidPos;
            StringBuilder sb = new StringBuilder(orgLen);
            if (p > 0)
                sb.Append(s.Substring(0, p));

            // Starts one before the first bad position because the loop increments before reading.
            curr = invalidPos - 1;
            while (curr < orgLen - 1)
            {
                curr++;
                c = s[curr];
                xmlEntity = "";
                if (c == '&' && curr < orgLen - 1 && s[curr + 1] == '#')
                {
                    c = getCharacterFromEntity(curr, out xmlEntity);
                    curr += xmlEntity.Length - 1;
                }


                // Bad characters, and references that decode to a disallowed or failed value, are
                // skipped. For a malformed reference only the consumed part goes, so "&#12a;"
                // leaves "a;".
                if (!XmlConvert.IsXmlChar(c))
                {
                    continue;
                }
                if (xmlEntity != "")
                {
                    for (int j = 0; j < xmlEntity.Length; j++)
                    {
                        sb.Append(xmlEntity[j]);
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();

            //Returns the char from the issue string
            char getCharacterFromEntity(int idx, out string entity)
            {
                idx = idx + 1; //skip &
                bool isErr = false;

                char retC = s[idx];
                char ch = '\0';
                int count = 0;

                tmp.Clear();

                while (true)
                {
                    idx++;

                    if (idx >= orgLen)
                    {
                        retC = '\0';
                        isErr = true;
                        break;
                    }
                    ch = s[idx];
                    if (ch == ';')
                    {
                        break;
                    }

                    // More than ten characters before the semicolon is treated as malformed.
                    if (count == 10)
                    {
                        retC = '\0';
                        isErr = true;
                        break;
                    }

                    // The first character is taken unchecked so it can be the hex marker. Later
                    // ones must be decimal digits, or hex digits when the first was a lowercase x.
                    if (count > 0)
                    {
                        if (ch < '0' || ch > '9')
                        {
                            if (tmp[0] == 'x')
                            {
                                if ((ch < 'a' || ch > 'f') && (ch < 'A' || ch > 'F'))
                                {
                                    retC = '\0';
                                    isErr = true;
                                    break;
                                }
                            }
                            else
                            {
                                retC = '\0';
                                isErr = true;
                                break;
                            }
                        }
                    }

                    count++;

                    tmp.Append(ch);
                }

                entity = "&#" + tmp?.ToString();
                if (!isErr)
                {
                    try
                    {
                        // An empty reference makes tmp[0] throw, and an unparsable or overflowing
                        // number throws too. The catch turns both into '\0', which IsXmlChar
                        // rejects.
                        if (tmp[0] == 'x')
                            retC = (Char)Int32.Parse(tmp.ToString().Substring(1), NumberStyles.HexNumber);
                        else
                            retC = (Char)Int32.Parse(tmp.ToString());
                    }
                    catch
                    {
                        retC = '\0';
                    }

                    entity = entity + ";";
                }

                return retC;
            }
        }

        public enum StringTruncateMethod
        {
            Word,
            Sentence,
            Paragraph
        }
    }

}
