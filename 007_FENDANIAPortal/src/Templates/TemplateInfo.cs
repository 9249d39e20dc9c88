using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// The text of a template and its parts: plain text and tokens ("[...]", brackets kept) in turn.
    /// </summary>
    public class TemplateInfo
    {
        private string _content;
        private string[] _parsedContent;

        public TemplateInfo()
        {
        }

        public TemplateInfo(string content, string fileName)
        {
            _content = content;
            FileName = fileName;
        }

        /// <summary>
        /// Physical file the template was read from, null for a template given as text.
        /// </summary>
        public string FileName { get; set; }

        public DateTime LastWriteTime { get; set; }

        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                _parsedContent = null;
            }
        }

        public string[] ParsedContent
        {
            get
            {
                if (_parsedContent == null) _parsedContent = TextTemplateController.SplitContent(_content);
                return _parsedContent;
            }
        }
    }
}
