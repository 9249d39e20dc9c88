/*
 * Keeps the five CSS font longhand values in an array that runs parallel to a fixed list of
 * property names. They are filled either by parsing a "font" shorthand or by individual font-*
 * properties, and are written back either as separate declarations or as one shorthand. Color is
 * held separately: SetValue never fills it and ToCssString never writes it, but Equals and IsEmpty
 * take it into account. The family helpers split the comma-separated family list and compare names
 * with their quotes stripped.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;

namespace FENDANIA.Portal
{
    public class FontCss
    {
        public FontCss()
        {
        }

        public FontCss(string name, string fontStyle)
        {
            SetValue(name, fontStyle);
        }

        /// <summary>
        /// Each property reads or writes the slot of _values at its name's position in _names.
        /// </summary>
        public string Style
        {
            get { return _values[Array.IndexOf(_names, "font-style")]; }
            set { _values[Array.IndexOf(_names, "font-style")] = value; }
        }

        public string Variant
        {
            get { return _values[Array.IndexOf(_names, "font-variant")]; }
            set { _values[Array.IndexOf(_names, "font-variant")] = value; }
        }

        public string Weight
        {
            get { return _values[Array.IndexOf(_names, "font-weight")]; }
            set { _values[Array.IndexOf(_names, "font-weight")] = value; }
        }

        public string Size
        {
            get { return _values[Array.IndexOf(_names, "font-size")]; }
            set { _values[Array.IndexOf(_names, "font-size")] = value; }
        }

        public string Family
        {
            get { return _values[Array.IndexOf(_names, "font-family")]; }
            set { _values[Array.IndexOf(_names, "font-family")] = value; }
        }

        public string Color
        {
            get;
            set;
        }

        /// <summary>
        /// Splits Family on commas, drops empty entries and trims each one; quotes are kept. For
        /// example, "'Open Sans', Arial" gives "'Open Sans'" and "Arial". The result is null when
        /// Family is empty.
        /// </summary>
        public string[] FontsFamilies
        {
            get
            {
                string famImplode = Family;

                if (string.IsNullOrEmpty(famImplode))
                    return null;

                string[] fams = famImplode.Split(new[] {
                        ","
                    }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < fams.Length; i++)
                {
                    fams[i] = fams[i].Trim();
                }

                return fams;
            }
        }

        /// <summary>
        /// Removes every entry that matches the name case-insensitively once quotes are ignored,
        /// walking backwards so removals don't shift unvisited indexes. Family is rewritten, joined
        /// with ", ", only when something was removed.
        /// </summary>
        public void RemoveFontFamily(string name)
        {
            
            string[] fams = FontsFamilies;

            if (fams == null)
                return;

            // Group 1 takes letters, spaces, hyphens and commas inside optional quotes, so
            // "\"Arial\"" and "Arial" compare the same.
            string nm = _fontFamilyRegex.Match(name).Groups[1].Value.Trim();

            List<string> list = new List<string>(fams);

            for (int i = list.Count - 1; i >= 0; i--)
            {
                string m = _fontFamilyRegex.Match(list[i]).Groups[1].Value.Trim();
                if (m.Equals(nm, _invComp))
                    list.RemoveAt(i);
            }

            if (fams.Length != list.Count)
                Family = string.Join(", ", list);
        }

        /// <summary>
        /// Uses the same quote-insensitive, case-insensitive comparison as RemoveFontFamily, and
        /// returns at the first match.
        /// </summary>
        public bool ContainsFamily(string name)
        {
            string[] fams = FontsFamilies;

            if (fams == null)
                return false;

            string nm = _fontFamilyRegex.Match(name).Groups[1].Value.Trim();

            List<string> list = new List<string>(fams);

            for (int i = list.Count - 1; i >= 0; i--)
            {
                string m = _fontFamilyRegex.Match(list[i]).Groups[1].Value.Trim();
                if (m.Equals(nm, _invComp))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Names that don't start with "font" are ignored. "font" is parsed as a shorthand; any
        /// other name must exactly equal an entry of _names after lower-casing and trimming,
        /// otherwise it is ignored.
        /// </summary>
        public void SetValue(string name, string value)
        {
            if ((string.IsNullOrEmpty(name)) || (!name.StartsWith("font", _invComp)))
                return;

            name = name.ToLowerInvariant().Trim();

            if ("font".Equals(name))
            {
                // An unparsable shorthand throws. Group 1 is style, 2 variant, 3 weight, 4 size, 5
                // line-height (not stored) and 6 family. For example, "italic bold 12px Arial"
                // sets Style "italic", Weight "bold", Size "12px" and Family "Arial", while
                // Variant becomes an empty string.
                Match m = _fontRegex.Match(value);

                if (!m.Success)
                    throw new Exception("Invalid font style: " + value);

                if (m.Groups.Count > 1)
                    Style = m.Groups[1].Value;
                if (m.Groups.Count > 2)
                    Variant = m.Groups[2].Value;
                if (m.Groups.Count > 3)
                    Weight = m.Groups[3].Value;
                if (m.Groups.Count > 4)
                    Size = m.Groups[4].Value;
                if (m.Groups.Count > 6)
                    Family = m.Groups[6].Value;
            }
            else
            {
                for (int i = 0; i < _names.Length; i++)
                {
                    int idx = Array.IndexOf(_names, name);
                    if (idx > -1)
                    {
                        // A value starting with a quote loses its first and last character, so
                        // "'Arial'" is stored as "Arial".
                        if (value.Length > 1 && (value[0] == '\'' || value[0] == '"'))
                        {
                            _values[idx] = value.Substring(1, value.Length - 2);
                        }
                        else
                        {
                            _values[idx] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All comparisons are case-insensitive. Size is compared after removing ".00", so
        /// "12.00px" equals "12PX". Color matches when it is equal or when either side is empty.
        /// </summary>
        public bool Equals(FontCss font)
        {
            if (font == null)
                return false;

            return string.Equals(Family, font.Family, _invComp) &&
                string.Equals(Size?.Replace(".00", string.Empty).ToLowerInvariant(), font.Size?.Replace(".00", string.Empty).ToLowerInvariant(), _invComp) &&
                string.Equals(Style, font.Style, _invComp) &&
                string.Equals(Variant, font.Variant, _invComp) &&
                string.Equals(Weight, font.Weight, _invComp) &&
                ((string.Equals(Color, font.Color, _invComp)) || (string.IsNullOrEmpty(Color) || string.IsNullOrEmpty(font.Color)));
        }

        public bool IsEmpty()
        {
            return (string.IsNullOrEmpty(Family)) && (string.IsNullOrEmpty(Size)) &&
                (string.IsNullOrEmpty(Style)) && (string.IsNullOrEmpty(Variant)) &&
                (string.IsNullOrEmpty(Weight)) && (string.IsNullOrEmpty(Color));
        }

        public override string ToString()
        {
            return ToCssString(false);
        }

        /// <summary>
        /// With false, this gives declarations with no separator between them, such as "font-style:
        /// italic;font-size: 12px;". With true, it gives "font: italic 12px;". Empty values are
        /// skipped, and Color is never written.
        /// </summary>
        public virtual string ToCssString(bool asSingleFontStyle)
        {
            StringBuilder strb = new StringBuilder();

            if (asSingleFontStyle)
                strb.Append("font:");

            for (int i = 0; i < _names.Length; i++)
            {
                var name = _names[i];
                var value = _values[i];

                if (!string.IsNullOrEmpty(value))
                {
                    strb.Append(asSingleFontStyle ?
                        string.Format(" {0}", value)
                        : string.Format("{0}: {1};", name, value));
                }
            }

            if (asSingleFontStyle)
                strb.Append(";");

            return strb.ToString();
        }

        private static readonly Regex _fontRegex = new Regex(@"^\s*(?=(?:(?:[-a-z]+\s*){0,2}(italic|oblique))?)(?=(?:(?:[-a-z]+\s*){0,2}(small-caps))?)(?=(?:(?:[-a-z]+\s*){0,2}(bold(?:er)?|lighter|[1-9]00))?)(?:(?:normal|\1|\2|\3)\s*){0,3}((?:xx?-)?(?:small|large)|medium|smaller|larger|[.\d]+(?:\%|in|[cem]m|ex|p[ctx]))(?:\s*\/\s*(normal|[.\d]+(?:\%|in|[cem]m|ex|p[ctx])))?\s*([-,\""\'\sa-zA-Z]+?)\s*$", RegexOptions.Multiline | RegexOptions.Singleline);
        private static readonly Regex _fontFamilyRegex = new Regex("[\"\\\']?([-,\\sa-zA-Z]+)[\"\\']?");

        private static StringComparison _invComp = StringComparison.InvariantCultureIgnoreCase;

        /// <summary>
        /// Parallel to _names: the order of _names sets the output order, and that order follows
        /// the shorthand's style, variant, weight, size, family sequence.
        /// </summary>
        private string[] _values = new string[_names.Length];
        private static string[] _names = new[] {
            "font-style",
            "font-variant",
            "font-weight",
            "font-size",
            "font-family" 
        };
    }
}
