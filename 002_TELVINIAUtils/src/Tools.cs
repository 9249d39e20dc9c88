using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using TELVINIA.Utils.Data;
using System.Diagnostics.CodeAnalysis;

namespace TELVINIA.Utils
{
    /// <summary>
    /// A class that provides a lot of useful functions.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// returns the current attribute value 'OriginDirectory' on in "System" namespace of the 
        /// node or its parent[s].
        /// </summary>
        public static string GetOriginDirectory(XmlElement node)
        {
            if (node == null) return "";
            // Looks up the attribute in the namespace whose URI is "System", not an attribute
            // named with a "System:" prefix. GetAttribute returns "" when the attribute is
            // missing.
            string dir = node.GetAttribute("OriginDirectory","System");  //current directory for here (relative to application
			//if the current nodes is no valid path -> search the parent element
			if (dir == "") {
				if(node.ParentNode != null) {
                    dir = GetOriginDirectory(node.ParentNode as XmlElement);
				}
			}
            return dir;
        }
		
        /// <summary>
		/// returns the part of the string to the left of the character
		/// </summary>
		/// <returns>left of the character</returns>
		public static string LeftOf(string src, char c)
		{
			int i = src.IndexOf(c);
			if ( i == -1 ) {
				return src;
			}
			return src.Substring(0, i);
		}

		/// <summary>
		/// returns the part of the string to the left of the character
		/// </summary>
		/// <returns>left of the character</returns>
		public static string LeftOf(string src, char c, int n)
		{

			// Starts at -1 so the first IndexOf searches from index 0. Each pass finds the next
			// occurrence, so n selects the n-th occurrence of c. For "a.b.c" with '.' and n=2, i
			// ends at 3 and "a.b" is returned.
			int i = -1;
			// With n=0 the loop never runs and i stays -1, so Substring(0, -1) throws. A negative
			// n loops until IndexOf fails and returns src whole.
			while(n != 0){
				i = src.IndexOf(c, i + 1);
				if ( i == -1 ) {
					// Fewer than n occurrences returns the whole string, matching the
					// one-occurrence overload.
					return src;
				}
				n--;
			}
			return src.Substring(0, i);
		}
		

		/// <summary>
		/// returns the part of the string to the right of the character
		/// </summary>
		/// <returns>right of the character</returns>
		public static string RightOf(string src, char c)
		{
			int i = src.IndexOf(c);
			if ( i == -1 ) {
				return "";
			}
			return src.Substring(i + 1);
		}

		/// <summary>
		/// returns the part of the string to the right of the character
		/// </summary>
		/// <returns>right of the character</returns>
		public static string RightOf(string src, char c, int n)
		{
			// Same occurrence walk as LeftOf(src, c, n). For "a.b.c" with n=2 the result is "c".
			// With n=0, i stays -1 and the whole string is returned.
			int i = -1;
			while(n != 0){
				i = src.IndexOf(c, i + 1);
				if ( i == -1 ) {
					// Fewer than n occurrences gives "", unlike LeftOf, which gives the whole
					// string.
					return "";
				}
				n--;
			}
			return src.Substring(i + 1);
		}
		
		
		/// <summary>
		/// Returns the part of the string up to the rightmost occurance of a character
		/// </summary>
		/// <returns>left of the character</returns>
		public static string LeftOfRightmostOf(string src, char c)
		{
			int i = src.LastIndexOf(c);
			if ( i == -1 )
			{
				return src;
			}
			return src.Substring(0, i);
		}

		
		/// <summary>
		/// returns the part after the rightmost occurance of a character
		/// </summary>
		/// <param name="src"></param>
		/// <param name="c"></param>
		/// <returns></returns>
		public static string RightOfRightmostOf(string src, char c)
		{
			int i = src.LastIndexOf(c);
			if ( i == -1 ) {
				// Unlike RightOf, a missing character returns the whole string here rather than
				// "".
				return src;
			}
			return src.Substring(i + 1);
		}
		
		
		/// <summary>
		/// Returns the part of the string between two specifi chars
		/// </summary>
		/// <param name="src"></param>
		/// <param name="start">first characater</param>
		/// <param name="end">second character</param>
		/// <returns>
		/// string between the two specified chars or an empty
		/// string if the chars are not found in the correct order.
		/// </returns>
		public static string Between(string src, char start, char end)
		{
			string s = string.Empty;
			int i = src.IndexOf(start);
			if (i != -1) {
				// The end character is searched only after the start character. So when start and
				// end are equal, as in Between("'x'", '\'', '\''), the text between the first two
				// occurrences is returned.
				i++;
				int j = src.IndexOf(end, i);
				if (j != -1) {
					s = src.Substring(i, j-i);
				}
			}
			return s;
		}
		
		
        /// <summary>
        /// Counts the number of specified characters in a string.
        /// </summary>
        /// <returns>number of characters</returns>
        public static int Count(string src, char find)
        {
            if ( src == null || src.Length == 0) return 0;
			
            int count=0;
            int max = src.Length;
			
            for (int i=0; i<max; i++) {
                if (src[i] == find) {
                    count++;
                }
            }
            return count;
        }

        public static bool IsEmptyString(string str) {
            return string.IsNullOrEmpty(str);
        }
        
        public static int FindMatchingBracket(string str, int position) {
            return FindMatchingBracket( str, position, '\0');
        }

        public static int FindMatchingBracket(string str, int position, char escapeChar) {
            // The opening bracket at position counts as depth 1. The closing bracket that brings
            // the depth back from 1 is the match.
            int stackCount=1;
            int end=-1;
            bool found = false;
			
            char startBracket, endBracket;
            // position must be inside str and must point at '[', '(' or '{'. Any other character
            // returns -1. Only the bracket type found here is tracked, so other bracket kinds
            // inside are ignored.
            startBracket = str[position];
            if (startBracket == '[') endBracket = ']';
            else if(startBracket == '(') endBracket = ')';
            else if(startBracket == '{') endBracket = '}';
            else return -1;
			
            for(int i=position+1; i<str.Length; i++ ) {
                // An opening bracket directly preceded by escapeChar does not raise the depth.
                // With the default '\0', escaping applies only if the text really contains '\0'.
                if (str[i] == startBracket && (i<=0 || str[i-1] != escapeChar)) stackCount++;
                if (str[i] == endBracket) {
                    // An escaped closing bracket neither matches nor lowers the depth.
                    if (i>0 && str[i-1] == escapeChar) continue;
                    if(stackCount == 1) {
                        end = i;
                        found = true;
                        break;
                    } else {
                        stackCount--;
                    }
                }
            }
            if(found) return end;
            else return -1;
        }

        /// <summary>
        /// Returns the quoted string beginning at from position.<p><p>
        /// Supports "" within "..." and ''  within '...'.
        /// </summary>
        /// <param name="str">string to parse</param>
        /// <param name="position">position to start. eg the first quote character</param>
        /// <returns>position of the end of the string<p>Use str.Substring(first,last-first) to copy
        /// the quoted string.<p>returns -1 if no end quote is found</returns>
        public static int GetQuotedString(string str, int position, ref string newString) {
            // position must point at the opening quote. That character, single or double, is also
            // the closing quote.
            char startChar;
            int i=0;
            string tmp=null;
            // The result is copied into tmp before the delegate returns, so nothing keeps a
            // reference to the pooled builder.
            StringBuilderCache.Use(delegate(StringBuilder sb) {
                startChar = str[position];
                for(i=position+1;i<str.Length; i++) {
                    // A doubled quote inside the string stands for one literal quote. For 'it''s'
                    // the unquoted text is it's. i skips the second quote of the pair.
                    if(str[i] == startChar) {
                        // A quote in the last position always closes the string. Looking at i+1
                        // there would read past the end.
                        if(i == str.Length-1) {
                            break;
                        } else if(str[i+1] == startChar) {
                            sb.Append(startChar);
                            i++;
                            continue;
                        } else {
                            break;
                        }
                    }
                    sb.Append(str[i]);
                }
                tmp = sb.ToString();
            },str.Length);
            newString = tmp;
            // On success, returns the index of the closing quote. If no closing quote is found, it
            // returns str.Length, not -1, and the text collected so far is still returned.
            return i;
        }

        //same-name function without referenced parameter
        public static int GetQuotedString(string str, int position, StringBuilder sb) {
            char startChar;
            int i=0;
            startChar = str[position];
            for(i=position+1;i<str.Length; i++) {
                if(str[i] == startChar) {
                    if(i == str.Length-1) {
                        break;
                    } else if(str[i+1] == startChar) {
						sb.Append(startChar);
						i++;
                        continue;
                    } else {
                        break;
                    }
                }
			    sb.Append(str[i]);
            }
            return i;
        }

        //Case sensitive. Like VB String  Compare function.
        public static int CompareStr(string stringA, string stringB) {
            return CompareStr(stringA, stringB, false);
        }

        public static int CompareStr(string stringA, string stringB, bool ignoreCase) {
            // An ordinal-style invariant comparison, so results do not change with the current UI
            // culture. A null string sorts before any other value.
            return string.Compare(stringA, stringB, ignoreCase, System.Globalization.CultureInfo.InvariantCulture);
        }

        //Case sensitive.  String comparison
        public static bool IsSameStr(string stringA, string stringB) {
            return IsSameStr(stringA, stringB,false);
        }

        public static bool IsSameStr(string stringA, string stringB, bool ignoreCase) {
            // Two null strings count as the same; null and "" do not.
            return string.Compare(stringA, stringB, ignoreCase, System.Globalization.CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// Splits the specified bracket aware.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>An array of string</returns>
        public static string[] SplitEx(string str, char separator) {
            return SplitEx(str, new char[]{separator});
        }

        /// <summary>
        /// Splits the specified bracket aware.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <param name="separators">The separator's</param>
        /// <returns>an array of strings</returns>
        public static string[] SplitEx(string str, char[] separators) {
            if(str == null) return null;
            // An empty input gives one empty element, so callers can always index [0] on a
            // non-null result.
            if(str.Equals(string.Empty)) return new string[]{string.Empty}; //apperence for str.Split will return an empty array
                                                                            //but I need an empty string element

            int i=0;
            int paramLen = str.Length;
            ArrayList splitList = new ArrayList();
            StringBuilderCache.Use(delegate(StringBuilder sb) {
                while(i<paramLen) {
                    char c = str[i];
                    // Separators count only at nesting level zero. Bracketed and quoted sections
                    // are copied in whole, so a separator inside them never splits.
                    if (Array.IndexOf(separators, c)>-1) {
                        // Each piece is trimmed. Adjacent separators produce empty entries, as
                        // string.Split does.
                        splitList.Add(sb.ToString().Trim());
                        sb.Length = 0;
                        i++;
                    } else {
                        switch(c) {
                            case '(' :
                            case '[' :
                            case '{' :
                            // An unmatched bracket takes the rest of the input into the current
                            // piece and ends the scan.
                            int pos = FindMatchingBracket(str, i);
                            if(pos == -1) {
                                sb.Append(str.Substring(i));
                                i = paramLen;
                                continue;
                            }
                            // Copies the bracket pair together with its contents. i is moved to
                            // the closing bracket, and the shared i++ below steps past it.
                            sb.Append(str.Substring(i, pos-i+1));
                            i = pos;
                            break;
                            case '"' :
                            case '\'' :
                            string tmp = "";
                            // Quotes are removed and doubled quotes are collapsed. i ends on the
                            // closing quote, or at the end of the input if the quote is never
                            // closed.
                            i = GetQuotedString(str, i, ref tmp);
                            sb.Append(tmp);
                            break;
                            default:
                            sb.Append(c);
                            break;
                        }
                        i++;
                    }
                }
                // A trailing separator leaves the builder empty, so "a," gives only ["a"]. A
                // leading separator does give an empty first element.
                if(sb.Length > 0) splitList.Add(sb.ToString().Trim());
            },80);
            return splitList.ToArray(typeof(string)) as string[];
        }

        public static string Coalesce(params string[] args) {
            // A call like Coalesce(null) with the literal null binds to the array itself rather
            // than to a one-element array.
            if(args == null) return null;
            for(int i=0;i<args.Length; i++)
                if(args[i] != null) return args[i];
            return null;
        }

        /// <summary>
        /// Splits the specified text to words. Removes everything else than letters and digits.
        /// </summary>
        public static string[] SplitWords(string text) {
            StringBuilder sb = new StringBuilder();
            ArrayList words = new ArrayList();
            int textLenght =  text.Length;
            for(int i=0; i<textLenght; i++) {
                char c = text[i];
                // Uses char.IsLetterOrDigit, so accented and other non-ASCII letters count as word
                // characters.
                if(char.IsLetterOrDigit(c)) sb.Append(c);
                else {
                    if(sb.Length>0) {
                        words.Add(sb.ToString());
                        sb.Length = 0;
                    }
                    while(i<textLenght && !char.IsLetterOrDigit(text[i])) i++;
                    i--;
                }  
            }
            if(sb.Length>0) words.Add(sb.ToString());
            return words.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Replaces a string with comparison type.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="pattern">The pattern.</param>
        /// <param name="replacement">The replacement.</param>
        /// <param name="comparisonType">Type of the comparison.</param>
        /// <returns>replaced string</returns>
        public static string ReplaceEx(string original,
                                       string pattern, 
                                       string replacement,
                                       StringComparison comparisonType)
        {
            if (original == null)
            {
                return null;
            }
 
            if (String.IsNullOrEmpty(pattern))
            {
                return original;
            }
 
            int lenPattern = pattern.Length;
            int idxPattern = -1;
            int idxLast = 0;
 
            // Be pessimistic on the size of StringBuilder needed, this could be improved as
            // it's possible a smaller size will be sufficient
            int realLength = (int)(((decimal)original.Length / (decimal)pattern.Length) * ((decimal)replacement.Length - (decimal)pattern.Length));
 
            StringBuilder result = new StringBuilder(original.Length + Math.Max(0, realLength));
 
            while (true)
            {
                // The next search starts one character after the previous match, not after its
                // end. A match overlapping the last replaced text is therefore possible: with
                // "aaa", pattern "aa" and replacement "x", the second search finds index 1 while
                // idxLast is 2, and the Append length goes negative.
                idxPattern = original.IndexOf(pattern, idxPattern + 1, comparisonType);
 
                if (idxPattern < 0)
                {
                    result.Append(original, idxLast, original.Length - idxLast);
 
                    break;
                }
 
                result.Append(original, idxLast, idxPattern - idxLast);
                result.Append(replacement);
                // idxLast marks where unreplaced text starts again, just past the pattern.
                idxLast = idxPattern + lenPattern;
            }
 
            return result.ToString();
        }

        /// <summary>
        /// converts an int into a bool. 0 is false, all others are true
        /// </summary>
        public static bool ToBool(int value) {
            // Any non-zero value, including negative values, gives true.
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// converts a string into a bool. "", "0", "no" and NULL are false, other numbers, "yes" and "true" are true
        /// </summary>
        public static bool ToBool(string value) {
            return StringToBool(value);
        }

        /// <summary>
        /// converts any data object into a bool. false, 0, "", "no", NULL and DBNull are false,
        /// other objects are converted by their string value
        /// </summary>
        public static bool ToBool(this object value) {
            if (value == null || value is DBNull) return false;
            if (value is bool) return (bool)value;
            if (value is int) return ToBool((int)value);
            
            bool isValidValue;
            // value as string cannot be null here, because null was handled above.
            if (value is string) return StringToBool(value as string, out isValidValue);
            // Other types go through their string form. A value such as 1L becomes "1", and its
            // string form decides the result.
            return StringToBool(value.ToString(), out isValidValue);
        }

        /// <summary>
        /// converts a string to a bool value: ""; "0" and "no" are false, other numbers, "yes" and "true" are true,
        /// all others are false
        /// </summary>
        public static bool StringToBool(this string value) {
            bool isValidValue;
            return StringToBool(value,out isValidValue);
        }

        /// <summary>
        /// converts a string to a bool value: "0"; "no" and "false" are false, other numbers; "yes" and "true" are true, 
        /// all others are false, and isValidValue = false
        /// </summary>
        public static bool StringToBool(string value, out bool isValidValue) {
            isValidValue = false;
            // Null or empty is false and invalid, so IsValidBoolValue rejects it.
            if (IsEmptyString(value)) return false;

            isValidValue = true;
            
            int result;
            // Any integer the int parser accepts counts. Values outside the int range are not
            // integers here and then fail the remaining checks as invalid.
            if (int.TryParse(value, out result)) {
                if (result == 0) return false; else return true;
            }
            if (value.Equals("yes", StringComparison.OrdinalIgnoreCase)) return true;
            if (value.Equals("no", StringComparison.OrdinalIgnoreCase)) return false;
            
            bool tmp;
            // bool.TryParse takes "true" or "false" in any case, with surrounding whitespace
            // allowed.
            if (bool.TryParse(value, out tmp)) return tmp;
            isValidValue = false;
            return false;
        }

        /// <summary>
        /// Determines whether the string is a valid bool value: a number, "yes", "no", "true" or "false"
        /// </summary>
        public static bool IsValidBoolValue(string value) {
            bool isValidValue;
            StringToBool(value, out isValidValue);
            return isValidValue;
        }
        
        /// <summary>
        /// converts a list of flags separated by ',' to an array of booleans.
        /// "" -> null
        /// </summary>
        public static bool[] StringFlagsToBool(string flagsString) {
            return StringFlagsToBool(flagsString, ",", 0, false);
        }

        /// <summary>
        /// converts a list of flags separated by 'separator' to an array of booleans.
        /// Of a flag containing a '.', only the part after the first '.' is converted.
        /// Entries without a flag get the init value.
        /// </summary>
        /// <param name="resultLength">Desired length. if 0, the length will be taken from the flags string.</param>
        /// <param name="initTrue">if true, then the init value of the entry will be returned with true.</param>
        public static bool[] StringFlagsToBool(string flagsString, 
                                               string separator, 
                                               int resultLength, 
                                               bool initTrue) {
            
            string[] flags=null;
            // The string separator is matched exactly; StringSplitOptions.None keeps empty
            // entries, which then turn into false.
            if(!string.IsNullOrEmpty(flagsString)) flags = flagsString.Split(new string[]{separator}, StringSplitOptions.None);
            bool[] flagsBoolean;
            // A positive resultLength fixes the size. Extra flags beyond it are ignored, and
            // missing ones keep the init value. For "1,0" with length 4 and initTrue, the result
            // is [true, false, true, true].
            if(resultLength > 0) {
                flagsBoolean = new bool[resultLength];
			} else {
                if(null == flags) return null;
                flagsBoolean = new bool[flags.Length];
			}
			
            int lenMin;
            if(flags != null) lenMin = System.Math.Min(flagsBoolean.Length, flags.Length);
            else lenMin = flagsBoolean.Length;
			
            // The init value is written only where some entries will not be overwritten by a
            // parsed flag. Otherwise every entry is set in the loop below.
            if(lenMin < flagsBoolean.Length || flags == null) {
                for(int i=0;i<flagsBoolean.Length; i++) flagsBoolean[i] = initTrue;
            }
            if(flags != null) {
                for(int i=0; i<lenMin; i++) {
                    string flagValue = flags[i];         //if flag contains file extension take only the flag
                    int periodIndex = flagValue.IndexOf(".");
                    // Only the part after the first '.' is used. For "name.yes", "yes" is
                    // converted.
                    if(periodIndex > -1) flagValue = flagValue.Substring(periodIndex+1);
                    flagsBoolean[i] = StringToBool(flagValue);
                }
            }
            return flagsBoolean;
        }

        /// <summary>
        /// Returns a value indicating whether the bit at the specified position of a the supplied value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bit">The bit.</param>
        /// <returns><c>true</c> if the value of the bit at the specified position is 1, <c>false</c> otherwise.</returns>
		public static bool IsBitSet(int value, int bit) {
			// The shift count uses only the low 5 bits of bit, so bit 32 tests bit 0.
			return (value & (1 << bit)) != 0;
		}

        /// <summary>
        /// Counts the number of times the specified substring occurs in this string.
        /// </summary>
        /// <param name="str">The current string instance.</param>
        /// <param name="subStr">The substring to search in the current string instance.</param>
        /// <returns>the number of times the substring occures in the current string.</returns>
		public static int SubstringCount(string str,string subStr)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            int index;
            int count = 0;
            // Each search starts one past the previous match, so overlapping matches count. "aaa"
            // contains "aa" twice. An empty subStr matches at every index and is counted at each
            // position up to the last one.
            for (index = str.IndexOf(subStr, StringComparison.InvariantCulture); index > -1; index = str.IndexOf(subStr, index + 1, StringComparison.InvariantCulture))
            {
              count++;
              int maxIndex = str.Length - 1;
              // Stops when a match starts at the last character, because index + 1 would then
              // equal the length.
              if (index == maxIndex)
                {
                  break;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns a list of sub-controls of a control
        /// </summary>
        public static Control[] GetAllSubControls(Control control) {
            ArrayList ctrlList = new ArrayList();
            getAllSubControls(control, ctrlList);
            return ctrlList.ToArray(typeof(Control)) as Control[];
        }
        
        /// <summary>
        /// Returns a list of sub-controls of a control recursively
        /// </summary>
        private static void getAllSubControls(Control control, ArrayList controlList) {
            // Depth-first, in parent-before-child order. The collection count is read once, so
            // controls must not be added or removed during the walk.
            for(int i=0, max=control.Controls.Count; i<max; i++) {
                Control ctrl = control.Controls[i];
                controlList.Add(ctrl);
                if(ctrl.Controls.Count>0) getAllSubControls(ctrl, controlList);
            }
        }

        /// <summary>
        /// Searches a control with a name in all subcontrols and their subcontrols and so on.
        /// </summary>
        public static Control FindControlByName(Control control, string name) {
            // The search is depth-first and returns the first match in that order, even when a
            // shallower control with the same name comes later. Names are compared
            // case-sensitively.
            for(int i=0,max=control.Controls.Count; i<max; i++) {
                Control ctrl = control.Controls[i];
                if(ctrl.Name == name) return ctrl;
                if(ctrl.Controls.Count>0) {
                    ctrl = FindControlByName(ctrl,name);
                    if(ctrl != null) return ctrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a control using the name hierarchy (separated by .)
        /// </summary>
        /// <param name="ctrl">The start control.</param>
        /// <param name="name">The hierarchy of the search names, separated by '.'</param>
        public static Control FindControlByNameHierarchy(Control control, string name) {
            return FindControlByNameHierarchy(control, name, '.');
        }

        /// <summary>
        /// Finds a control using the name hierarchy (separated by a specified char)
        /// </summary>
        /// <param name="ctrl">The start control.</param>
        /// <param name="name">The hierarchy of the search names (separated by the specified char)</param>
        /// <param name="separator">The separator.</param>
        public static Control FindControlByNameHierarchy(Control control, string name, char separator) {
            if(IsEmptyString(name)) return null;
            if(control == null) return null;
            Control ctrl = control;
            // Each name segment must be a direct child of the control found for the previous
            // segment. There is no deep search between levels.
            string[] names = name.Split(new char[]{separator});
            for(int i=0; i<names.Length; i++) {
                string ctrlName = names[i];
                bool found=false;
                for(int j=0; j<ctrl.Controls.Count; j++) {
                    if(ctrl.Controls[j].Name == ctrlName) {
                        ctrl = ctrl.Controls[j];
                        found = true;
                        break;
                    }
                }
                if(!found) {
                    return null;
                }
            }
            return ctrl;
        }

        public static string GetRelativePath(string FullPath, string BasePath) {
            // Lower-casing makes the comparison case-insensitive. The returned path is therefore
            // always lower case.
            FullPath = FullPath.ToLower();
            BasePath = BasePath.ToLower();
            if(BasePath.EndsWith("\\")) BasePath = BasePath.Substring(0,BasePath.Length-1);
            if(FullPath.EndsWith("\\")) FullPath = FullPath.Substring(0,FullPath.Length-1);
            // A plain substring test, not a prefix test. The first occurrence and every later
            // occurrence of BasePath are replaced, and a BasePath that is a prefix of another
            // folder name still counts as a match. For c:\a\b under base c:\a, the result is .\b.
            if(FullPath.IndexOf(BasePath)>-1) return FullPath.Replace(BasePath, "."); // Same path or subdirectory of BasePath
            string Relative = "";
            string CurrentDir = BasePath;
            int LastPos = CurrentDir.LastIndexOf("\\");
            // Walks up one folder at a time and adds "..\" per level until a common ancestor is
            // found. For c:\x under base c:\a\b, the loop stops at c: and the result is ..\..\x.
            while(LastPos>0) {
                CurrentDir = CurrentDir.Substring(0,LastPos);
                Relative += "..\\";
                if (FullPath.IndexOf(CurrentDir) > -1) { // Different path or FullPath upper (sub-)directory of BasePath
                    // When FullPath is the ancestor itself, the trailing backslash of the relative
                    // part is removed, giving ".." rather than "..\".
                    if (FullPath==CurrentDir) return FullPath.Replace(CurrentDir, Relative.Substring(0,Relative.Length-1));
                    else return FullPath.Replace(CurrentDir+(FullPath==CurrentDir? "":"\\"), Relative);
                }
                LastPos = CurrentDir.LastIndexOf("\\",CurrentDir.Length-1);
            }
            return FullPath; // Completely different path, on different disk drive
        }
        
        public static IDataContainer GetDataContainer(object o) {
            // An object that is itself a container takes precedence over one that only holds one.
            // Anything else gives null.
            if(o is IDataContainer) return o as IDataContainer;
            else if(o is IHasDataContainer) return (o as IHasDataContainer).DataContainer;
            return null;
        }

        /// <summary>
        /// Returns the xml node definition.
        /// </summary>
        /// <param name="node">the node of the form</param>
        /// <remarks>
        /// e.g. for a null node, it returns null, for a node without attributes it returns "<nodeName/>" 
        /// and for a node with attributes, it returns all attributes also. 
        /// E.g: "<nodeName attribute1="Attribute1Value" attribute2="attribute2Value" />"
        /// </remarks>
        public static string GetXmlNodeDefinition(XmlNode node) {
            if(node == null) return null;
            if(node.Attributes == null || node.Attributes.Count == 0) 
                return string.Format("<{0} />", node.Name);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<{0}", node.Name);
            XmlAttributeCollection attributes = node.Attributes;
            for(int i=0; i<attributes.Count; i++)
                sb.AppendFormat(" {0}=\"{1}\"", attributes[i].Name, attributes[i].InnerText);
            sb.Append(" />");
            return sb.ToString();
        }

        /// <summary>
        /// loads the assembly at the specified fully qualified name into the memory
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public static Assembly LoadAssembly(string fileName) {
            byte[] assemblyData;
            // Reads the file into memory and loads the assembly from bytes, so the file is not
            // kept open afterwards.
            using(FileStream fs = new FileStream(fileName,FileMode.Open,FileAccess.Read)) {
                assemblyData = StreamHelper.ReadFully(fs, fs.Length);
            }
            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Deep clones an object, recursively cloning all members.
        /// </summary>
        /// <param name="o">The object to clone.</param>
        public static object DeepClone(object o) {
            if(o == null)
                return null;
            ICloneable cloneable = o as ICloneable;
            if(cloneable != null) {
                // Only ICloneable objects are copied. Anything else is shared and returned as it
                // is.
                object clone = cloneable.Clone();
                if(clone is IDictionary) {
                    IDictionary cloneSrc = o as IDictionary;
                    IDictionary cloneClone = clone as IDictionary;
                    // Re-assigns each key in the clone to a deep copy of its value. The keys
                    // themselves stay shared.
                    foreach(DictionaryEntry de in cloneSrc) {
                        cloneClone[de.Key]	= Tools.DeepClone(de.Value);
                    }
                } else if(clone is Array) {
                    Array cloneArray = clone as Array;
                    for(long i=0; i<cloneArray.LongLength; i++) {
                        // An array whose element type cannot hold the deep-cloned value makes
                        // SetValue throw.
                        cloneArray.SetValue(DeepClone(cloneArray.GetValue(i)),i);
                    }
                }
                return clone;
            }
            else
                return o;
        }

        /// <summary>
        /// Gets a random color using an random known color of the KnownColor enumeration.
        /// </summary>
        public static Color GetRandomColor() {
            Array possNames = (Array)Enum.GetValues(typeof(KnownColor));
            // KnownColor includes system colors such as Control and WindowText, so the result may
            // be a system color as well as a named one.
            Color randNreturn = Color.FromKnownColor((KnownColor)possNames.GetValue(Tools.GetRandomNumber(possNames.Length))); 
            return randNreturn;
        }

        /// <summary>
        /// Gets a random numner between 0 and the maxium value specified.
        /// </summary>
        /// <param name="maxValue">The max value of the number.</param>
        public static int GetRandomNumber(int maxValue) {
            RandomNumberGenerator rand = RandomNumberGenerator.Create();
            byte[] rndBytes = new byte[4];
            rand.GetBytes(rndBytes);
            int newRand = BitConverter.ToInt32(rndBytes, 0);
            // The remainder keeps the sign of newRand, and Math.Abs folds it into 0..maxValue-1.
            // maxValue must be positive; 0 throws DivideByZeroException. The remainder is never
            // int.MinValue, so Math.Abs cannot overflow here.
            return System.Math.Abs(newRand % maxValue);
        }

        /// <summary>
        /// Determines whether the specified type implements an interface
        /// </summary>
        /// <param name="sourceType">The source type.</param>
        /// <param name="interfaceType">The interface to search for.</param>
        public static bool ImplementsInterface(Type sourceType, Type interfaceType) {
            if (sourceType == null) throw new ArgumentNullException("sourceType");
            if (interfaceType == null) throw new ArgumentNullException("interfaceType");
            Type[] interfaces = sourceType.GetInterfaces();
            foreach (Type x in interfaces) {
                // Exact type match only, so an open generic interface such as IList<> never
                // matches a constructed one.
                if (x.Equals(interfaceType)) return true;
            }
            return false;
        }


        /// <summary>
        /// Determines whether the specified object implements an interface
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="interfaceType">The interface to search for.</param>
        public static bool ImplementsInterface(object sourceObject, Type interfaceType) {
            if (sourceObject == null) throw new ArgumentNullException("sourceObject");
            if (interfaceType == null) throw new ArgumentNullException("interfaceType");

            Type[] interfaces = sourceObject.GetType().GetInterfaces();
            foreach (Type x in interfaces) {
                if (x.Equals(interfaceType)) return true;
            }
            return false;
        }

        public static bool IsNullableType(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Determines whether the specified type may be null.
        /// </summary>
        /// <param name="type">The type.</param>
        public static bool MayBeNull(Type type) {
            // Primitive value types are never null. Nullable<T> is not primitive, so it falls
            // through to true, as do other structs and enums. The IsNullableType call here
            // therefore always returns false.
            if (type.IsValueType && type.IsPrimitive && !type.IsEnum)
                return IsNullableType(type);
            return true;
        }

        /// <summary>
        /// regex for testing for guids
        /// </summary>
        private static readonly Regex _guidRegex =	new Regex("^[A-Fa-f0-9]{32}$|({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$",RegexOptions.Compiled);
        public static bool IsValidGuid(string guidString) {
            if (string.IsNullOrEmpty(guidString))
                return false;

			return _guidRegex.IsMatch(guidString);
        }

        /// <summary>
        /// Ensures the path ends with a seperator, and adds one if not.
        /// </summary>
        public static string EnsureEndingSeparator(string path) {
            // A null or empty path becomes the separator alone.
            if(string.IsNullOrEmpty(path)) return "" + Path.DirectorySeparatorChar;
            char c = path[path.Length-1];
            // A trailing volume separator is left alone, so "C:" stays drive-relative and does not
            // become the root.
            if(c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar && c != Path.VolumeSeparatorChar)
                return path + Path.DirectorySeparatorChar;
            else
                return path;
        }

        /// <summary>
        /// Gets a value indicating whether the supplied value is of a numeric type.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>
        /// 	<c>true</c> if the value is of a numeric type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumeric(object value)
        {
            if (value == null)
                return false;
            return IsNumericType(value.GetType());
        }

        /// <summary>
        /// Gets the numeric types.
        /// </summary>
        /// <value>The numeric types.</value>
        public static readonly Type[] NumericTypes = new Type[] 
        {
            typeof(Int16), 
            typeof(Int32), 
            typeof(Int64),
            typeof(UInt16), 
            typeof(UInt32), 
            typeof(UInt64),
            typeof(Byte), 
            typeof(Single), 
            typeof(Double), 
            typeof(Decimal),
            typeof(SByte)
        };
        /// <summary>
        /// Determines whether the specified type is numeric.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is numeric; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumericType(Type type)
        {
            // Exact type match, so enums, nullable wrappers and BigInteger count as non-numeric.
            return Array.IndexOf<Type>(NumericTypes, type) > -1;
        }

        /// <summary>
        /// Formats a number using the current thread's number format info.
        /// </summary>
        /// <param name="value">The number to format.</param>
        /// <returns>A <see cref="System.String"/> that represents the number.</returns>
        public static string FormatNumber(object value)
        {
            return FormatNumber(value, null, NumberFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Formats the number using the specified format and the current thread's number format info.
        /// </summary>
        /// <param name="value">The number to format.</param>
        /// <param name="format">The format.</param>
        /// <returns>A <see cref="System.String"/> that represents the number.</returns>
        public static string FormatNumber(object value, string format)
        {
            return FormatNumber(value, format, NumberFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Formats the number using the specified format info.
        /// </summary>
        /// <param name="value">The number to format.</param>
        /// <param name="formatInfo">The format info.</param>
        /// <returns>A <see cref="System.String"/> that represents the number.</returns>
        public static string FormatNumber(object value, NumberFormatInfo formatInfo)
        {
            return FormatNumber(value, null, formatInfo);
        }

        /// <summary>
        /// Formats the number using the specified format and format info.
        /// </summary>
        /// <param name="value">The number to format.</param>
        /// <param name="format">The format.</param>
        /// <param name="formatInfo">The format info.</param>
        /// <returns>A <see cref="System.String"/> that represents the number.</returns>
        public static string FormatNumber(object value, string format, NumberFormatInfo formatInfo)
        {
            if (value == null)
                return null;

            string numberString = null;
            int index = Array.IndexOf<Type>(NumericTypes, value.GetType());

            // Every type in NumericTypes implements IFormattable, so they all return here and the
            // index-based switch below is never reached for them. Non-numeric IFormattable values
            // such as DateTime are formatted as well.
            if (value is IFormattable)
            {
                IFormattable formattableObject = value as IFormattable;
                return formattableObject.ToString(format, formatInfo);
            }
            
            switch (index)
            {
                case 0:
                    numberString = ((Int16)value).ToString(format, formatInfo);
                    break;
                case 1:
                    numberString = ((Int32)value).ToString(format, formatInfo);
                    break;
                case 2:
                    numberString = ((Int64)value).ToString(format, formatInfo);
                    break;
                case 3:
                    numberString = ((UInt16)value).ToString(format, formatInfo);
                    break;
                case 4:
                    numberString = ((UInt32)value).ToString(format, formatInfo);
                    break;
                case 5:
                    numberString = ((UInt64)value).ToString(format, formatInfo);
                    break;
                case 6:
                    numberString = ((Byte)value).ToString(format, formatInfo);
                    break;
                case 7:
                    numberString = ((Single)value).ToString(format, formatInfo);
                    break;
                case 8:
                    numberString = ((Double)value).ToString(format, formatInfo);
                    break;
                case 9:
                    numberString = ((Decimal)value).ToString(format, formatInfo);
                    break;
                case 10:
                    numberString = ((SByte)value).ToString(format, formatInfo);
                    break;
            }

            // A value that is neither IFormattable nor numeric gives null.
            return numberString;
        }

        /// <summary>
        /// Removes the diacritics from the specified text.
        /// </summary>
        public static string RemoveDiacritics(string text) {
            if (string.IsNullOrEmpty(text))
                return text;

            // Decomposition splits letters with accents into a base letter plus combining marks,
            // so dropping the marks below keeps the base letter.
            String stFormD = text.Normalize(NormalizationForm.FormD);

            string result=null;
            StringBuilderCache.Use(delegate(StringBuilder sb) {
                for (int ich = 0; ich < stFormD.Length; ich++){
      		        UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
	                if (uc != UnicodeCategory.NonSpacingMark){
	                    sb.Append(stFormD[ich]);
	                }
      	        }
                // Recomposes what remains. Letters with no decomposition, such as ø, stay
                // unchanged.
                result = sb.ToString().Normalize(NormalizationForm.FormC);
            }, text.Length);
            return result;
        }

        /// <summary>
        /// Gets the bytes from the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static byte[] GetBytes(params int[] values) {
            if(values == null || values.Length == 0) return null;
            // Each int takes 4 bytes in machine byte order. The loop puts values in reverse: the
            // first value lands in the last slot. Passing (1, 2) writes 2's bytes first and 1's
            // bytes last.
            byte[] result = new byte[4 * values.Length];
            for(int i = values.Length-1; i >= 0;i--) {
                Array.Copy(BitConverter.GetBytes(values[values.Length-i-1]), 0, result, 4*i, 4);
            }
            return result;
        }

        /// <summary>
        /// Gets the bytes from the specified value.
        /// </summary>
        /// <param name="values">The value.</param>
        public static byte[] GetBytes(params uint[] values) {
            if(values == null || values.Length == 0) return null;
            // Same reversed layout as the int overload: 4 bytes per value, with the last argument
            // first.
            byte[] result = new byte[4 * values.Length];
            for(int i = values.Length-1; i >= 0;i--) {
                Array.Copy(BitConverter.GetBytes(values[values.Length-i-1]), 0, result, 4*i, 4);
            }
            return result;
        }

        /// <summary>
        /// Gets the bytes from the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static byte[] GetBytes(params long[] values) {
            if(values == null || values.Length == 0) return null;
            // 8 bytes per value, with the argument order reversed in the output, as in the 4-byte
            // overloads.
            byte[] result = new byte[8 * values.Length];
            for(int i = values.Length-1; i >= 0;i--) {
                Array.Copy(BitConverter.GetBytes(values[values.Length-i-1]), 0, result, 8*i, 8);
            }
            return result;
        }

        /// <summary>
        /// Gets the bytes from the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static byte[] GetBytes(params ulong[] values) {
            if(values == null || values.Length == 0) return null;
            // 8 bytes per value, with the argument order reversed in the output, as in the other
            // overloads.
            byte[] result = new byte[8 * values.Length];
            for(int i = values.Length-1; i >= 0;i--) {
                Array.Copy(BitConverter.GetBytes(values[values.Length-i-1]), 0, result, 8*i, 8);
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified value is the default value of its type.
        /// </summary>
        /// <param name="value">The value.</param>
        public static bool IsValueDefault(object value)
        {
            bool result = value == null;
            if (value != null)
            {
                Type type = value.GetType();
                if (value is Guid)
                {
                    // These structs are checked before the generic value-type branch.
                    // DateTime.MinValue and Guid.Empty are also their default(T) values.
                    result = (Guid)value == Guid.Empty;
                }
                else if (value is DateTime)
                {
                    result = (DateTime)value == DateTime.MinValue;
                }
                else if (value is bool)
                {
                    result = (bool)value == false;
                }
                else if (type.IsValueType)
                {
                    if (type.IsPrimitive)
                        result = value.Equals(Convert.ChangeType(0, type));
                    else
                    {
                        // Other structs, including enums, are compared with a default instance
                        // made by the parameterless constructor.
                        object defaultValue = Activator.CreateInstance(type);
                        result = value.Equals(defaultValue);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the windows version.
        /// </summary>
        /// <returns>
        /// Microsoft Windows OS version enum with value
        /// </returns>
        public static WindowsVersion GetOSVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            Version version = os.Version;

            WindowsVersion winVersion = WindowsVersion.Unknown;

            // Win32Windows is the 9x family, which is told apart by the minor version number.
            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (version.Minor)
                {
                    case 0:
                        winVersion = WindowsVersion.Win95;
                        break;

                    case 10:
                        // Revision is an int, so its string form only contains digits and never
                        // equals "2222A". This branch always gives Win98.
                        if (version.Revision.ToString() == "2222A")
                            winVersion = WindowsVersion.Win98SE;
                        else
                            winVersion = WindowsVersion.Win98;
                        break;

                    case 90:
                        winVersion = WindowsVersion.WinMe;
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // Any major version other than 4, 5 or 6 gives Unknown. Every 6.x with minor
                // version other than 0 maps to Win7.
                switch (version.Major)
                {
                    case 4:
                        winVersion = WindowsVersion.WinNT4;
                        break;

                    case 5:
                        if (version.Minor == 0)
                            winVersion = WindowsVersion.Win2000;
                        else
                            winVersion = WindowsVersion.WinXP;
                        break;

                    case 6:
                        if (version.Minor == 0)
                            winVersion = WindowsVersion.WinVista;
                        else
                            winVersion = WindowsVersion.Win7;
                        break;
                }
            }
            return winVersion;
        }

        /// <summary>
        /// Parses a size with an optional unit (B, KB, MB, GB, TB or PB) into a number of bytes.
        /// </summary>
        /// <param name="size">The size, e.g. "10 MB".</param>
        /// <returns>the size in bytes</returns>
        public static long ParseSize(string size) {
            if(string.IsNullOrEmpty(size)) throw new ArgumentException("Value is empty.", "size");
            size = size.Trim();
            // Finds the first 'B' or 'b' anywhere. Text that contains a 'b' elsewhere is split at
            // that position.
            int unitIndex = size.IndexOf("B", StringComparison.InvariantCultureIgnoreCase);
            if(unitIndex == -1) {
                return long.Parse(size);
            }

            // A 'B' at index 0 throws IndexOutOfRange here. A digit or space before it means plain
            // bytes; any other character is taken as the unit prefix.
            char prefix = size[unitIndex-1];
            int unitLength = 2;
            if(char.IsDigit(prefix) || char.IsWhiteSpace(prefix)) {
                unitLength = 1;
            } else {
                unitIndex--;
            }

            // For "10 MB", unitIndex moves back to the 'M', the unit is "mb" and the number is
            // "10". Text after the unit is ignored.
            string unit = size.Substring(unitIndex, unitLength).ToLowerInvariant();
            size = size.Substring(0, unitIndex).TrimEnd();
            long factor = 1024;
            // Parses using the current culture, and throws FormatException for non-integers such
            // as "1.5 GB".
            long result = long.Parse(size);
            switch(unit) {
                case "b":
                    break;
                case "kb":
                    // Units are binary multiples: 1 KB is 1024 bytes and 1 MB is 1,048,576 bytes.
                    // Multiplication is unchecked, so large values wrap around silently; for
                    // example, 9000 PB exceeds long.MaxValue.
                    result *= factor;
                    break;
                case "mb":
                    result *= factor * factor;
                    break;
                case "gb":
                    result *= factor * factor * factor;
                    break;
                case "tb":
                    result *= factor * factor * factor * factor;
                    break;
                case "pb":
                    result *= factor * factor * factor * factor * factor;
                    break;
                default:
                    throw new ArgumentException("Invalid units: " + unit, "size");
            }
            return result;
        }
    }
}
