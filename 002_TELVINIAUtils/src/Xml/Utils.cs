/*
 * Removes characters that XML 1.0 forbids from strings, and pulls chosen elements out of an
 * XmlReader one subtree at a time. The streaming methods test the reader's current node. A
 * matching element is copied whole with XmlDocument.ReadNode, which also moves the reader past it.
 * Any other node is skipped with Read until the input ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using TELVINIA.Utils.Xml;

namespace TELVINIA.Utils.Xml
{
    /// <summary>
    /// Хелпер рабочи с типами XML
    /// </summary>
    public static class Utils
    {
        public static string StripNonValidXMLCharacters(string s)
        {
            // Null and empty input come back unchanged. The capacity caps the builder at the input
            // length, since characters are only ever dropped.
            if (string.IsNullOrEmpty(s)) return s;

            var sb = new StringBuilder(s.Length, s.Length);
            var chars = s.ToCharArray();
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            for (var i = 0; i < chars.Length; ++i)
            {
                var currentChar = chars[i];
                // Each UTF-16 code unit is tested on its own, so tab, LF, CR, 0x20–0xD7FF and
                // 0xE000–0xFFFD pass, while 0x0B, 0xFFFE and every surrogate half are removed.
                if ((currentChar == 0x9)
                    || (currentChar == 0xA)
                    || (currentChar == 0xD)
                    || ((currentChar >= 0x20) && (currentChar <= 0xD7FF))
                    || ((currentChar >= 0xE000) && (currentChar <= 0xFFFD))
                    || ((currentChar >= 0x10000) && (currentChar <= 0x10FFFF)))
                {
                    sb.Append(currentChar);
                }
            }

            return sb.ToString();
        }

        public static IEnumerable<XmlNode> StreamNodes(
    string path, string[] tagNames)
        {
            // The file is opened only when enumeration starts, and the reader is closed when
            // enumeration finishes or the enumerator is disposed. MoveToContent skips the prolog.
            using (var xr = XmlReader.Create(path))
            {
                xr.MoveToContent();
                foreach (var node in StreamNodes(xr, tagNames))
                    yield return node;
            }
        }
        public static IEnumerable<XmlNode> StreamNodes(
            XmlReader xr, string[] tagNames)
        {
            var doc = new XmlDocument();
            while (true)
            {
                if (xr.NodeType == XmlNodeType.Element && tagNames.Contains(xr.Name))
                {
                    var node = doc.ReadNode(xr);
                    yield return node;
                }
                else
                {
                    if (!xr.Read())
                    {
                        break;
                    }
                } 
            }
        }

        public static XmlNodeList CreateNodeList(XmlReader xr, string[] tagNames)
        {
            var doc = new XmlDocument();
            // Matched elements are appended under a throwaway <r> root. A match nested inside
            // another match comes out only as part of its ancestor, because ReadNode consumes the
            // whole subtree.
            doc.LoadXml("<r></r>");
            var el = doc.DocumentElement;
            while (true)
            {
                if (xr.NodeType == XmlNodeType.Element && tagNames.Contains(xr.Name))
                {
                    var node = doc.ReadNode(xr);
                    el.AppendChild(node);
                }
                else
                {
                    if (!xr.Read())
                    {
                        break;
                    }
                }
            }
            return el.ChildNodes;
        }
    }
}
