// Stands in for the QI client library's form cache, localisation and attachment managers (not served).
// The cache and attachments keep their files in CorePCL's IIsolatedStorage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using CorePCL;
using QI.Common.Model;
using QI.DataModel;

namespace QI
{
    /// <summary>Form definitions by PFPFID and TimeStamp.</summary>
    public class FormCache
    {
        readonly Dictionary<string, string> _definitions = new Dictionary<string, string>();

        public bool IsEnabled { get; set; }
        internal IIsolatedStorage Storage { get; set; }

        static string DefinitionName(string pfpfid, string timeStamp) => "form_" + pfpfid + "_" + timeStamp + ".xml";

        public Task UpdateForm(string pfpfid, string timeStamp, Form form)
        {
            if (IsEnabled && form != null)
            {
                string xml = XmlHelper.Write(form);
                lock (_definitions)
                    _definitions[DefinitionName(pfpfid, timeStamp)] = xml;
                if (Storage != null)
                    using (var sw = new StreamWriter(Storage.Create(DefinitionName(pfpfid, timeStamp))))
                        sw.Write(xml);
            }
            return Task.CompletedTask;
        }

        /// <summary>A copy of the cached definition of that version, or null.</summary>
        public Task<Form> GetForm(string pfpfid, string timeStamp)
        {
            if (!IsEnabled)
                return Task.FromResult<Form>(null);
            string name = DefinitionName(pfpfid, timeStamp), xml;
            lock (_definitions)
                _definitions.TryGetValue(name, out xml);
            if (xml == null && Storage != null && Storage.FileExists(name))
                using (var sr = new StreamReader(Storage.OpenRead(name)))
                    xml = sr.ReadToEnd();
            return Task.FromResult(XmlHelper.Read<Form>(xml));
        }

        /// <summary>Data read for a form tells its definition's current TimeStamp: definitions of other versions are dropped.</summary>
        public Task UpdateFormData(string pfpfid, string masterId, Form data)
        {
            if (IsEnabled && data != null)
            {
                string current = DefinitionName(pfpfid, data.TimeStamp), prefix = "form_" + pfpfid + "_";
                lock (_definitions)
                    foreach (var name in new List<string>(_definitions.Keys))
                        if (name.StartsWith(prefix, StringComparison.Ordinal) && name != current)
                        {
                            _definitions.Remove(name);
                            Storage?.DeleteFile(name);
                        }
            }
            return Task.CompletedTask;
        }
    }
}

namespace QI.Common
{
    /// <summary>UI texts by name: those the server sends with the session configuration, and the redefinitions of the settings.</summary>
    public class LocalizationManager
    {
        readonly Dictionary<string, string> _items = new Dictionary<string, string>();

        public IDictionary<string, string> GetItems()
        {
            lock (_items)
                return new Dictionary<string, string>(_items);
        }

        public void UpdateLocalizations(IEnumerable<LocalizedText> texts)
        {
            lock (_items)
                foreach (var t in texts)
                    if (!string.IsNullOrEmpty(t?.Name))
                        _items[t.Name] = t.Value;
        }
    }

    /// <summary>Files the user adds to a form: kept by key in the storage until uploaded to the server (CreateAttachment).</summary>
    public class AttachmentManager
    {
        readonly QISession _session;

        internal AttachmentManager(QISession session)
        {
            _session = session;
        }

        internal IIsolatedStorage Storage { get; set; }

        IIsolatedStorage GetStorage() => Storage ?? throw new InvalidOperationException("No storage for attachments.");

        static string FileName(string key) => "att_" + key;

        public string CreateKey(string id, string stamp, string extension)
        {
            return id + "_" + stamp + (extension ?? "");
        }

        public async Task AddAttachmentByKey(Stream data, string key)
        {
            using (var target = GetStorage().Create(FileName(key)))
                await data.CopyToAsync(target);
        }

        /// <summary>
        /// Sends the stored file to the server in one part (CreateAttachment, HelpDeskAttachment with the MD5 of
        /// part and file); true when the server accepted it (ResponseStatus 0).
        /// </summary>
        public Task<bool> UploadAttachment(string key)
        {
            byte[] data;
            using (var source = GetStorage().OpenRead(FileName(key)))
            using (var ms = new MemoryStream())
            {
                source.CopyTo(ms);
                data = ms.ToArray();
            }
            string md5;
            using (var alg = System.Security.Cryptography.MD5.Create())
                md5 = BitConverter.ToString(alg.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            string ticket = _session.Configuration.SessionTicket;
            string xmlIn = new XElement("CreateAttachment", new XElement("HelpDeskAttachment",
                new XAttribute("InternalID", key), new XAttribute("FileName", key), new XAttribute("BytesSent", 0), new XAttribute("IsLastPart", 1),
                new XAttribute("MD5HashPart", md5), new XAttribute("MD5HashFull", md5))).ToString();
            return Task.Run(() =>
            {
                string xmlOut = null;
                _session.Service.CreateAttachment(ticket, _session.ExtAppId, null, xmlIn, ref xmlOut, data);
                var result = XElement.Parse(xmlOut).Element("HelpDeskAttachment");
                return (string)result?.Attribute("ResponseStatus") == "0";
            });
        }

        public Task DeleteAttachment(string key)
        {
            GetStorage().DeleteFile(FileName(key));
            return Task.CompletedTask;
        }
    }
}
