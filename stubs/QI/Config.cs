// Stands in for the QI client library's settings (QI.Config, not served): the web forms' settings file
// (XML, one element per property), loaded, saved and, with ReflectChanges, reloaded when the file changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QI.Common.Model;

namespace QI
{
    public class Config : IDisposable
    {
        public string Server { get; set; }
        public string ExtAppId { get; set; }
        public string EncryptionKey { get; set; }
        public string EncryptionIV { get; set; }
        public bool EncryptIDs { get; set; } = true;
        public bool UseFormCache { get; set; } = true;
        public string QICommunicationLog { get; set; }
        public List<LocalizedText> TextRedefinitions { get; set; } = new List<LocalizedText>();
        public bool RegistrationEnabled { get; set; }
        public bool RegistrationApprovalCheckbox { get; set; }
        public string RegistrationLogin { get; set; }
        public string RegistrationPassword { get; set; }
        public string PasswordComplexityRexEx { get; set; }
        public string PasswordHelp { get; set; }
        public string PageTitle { get; set; }
        public string DefaultFormID { get; set; }
        public string DefaultFormMasterID { get; set; }
        public bool Debug { get; set; }
        public bool IsDevelopment { get; set; }

        string _fileName;
        bool _reflectChanges;
        FileSystemWatcher _watcher;

        /// <summary>When set, changes written to the settings file are read back into this instance.</summary>
        [XmlIgnore]
        public bool ReflectChanges
        {
            get => _reflectChanges;
            set
            {
                _reflectChanges = value;
                Watch();
            }
        }

        public static Config LoadFromFile(string fileName, bool reflectChanges)
        {
            var config = Read(fileName);
            config._fileName = fileName;
            config.ReflectChanges = reflectChanges;
            return config;
        }

        static Config Read(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(fs);
        }

        /// <summary>Saves to the file it was loaded from or last saved to; without one it stays in memory.</summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(_fileName))
                Save(_fileName);
        }

        public void Save(string fileName)
        {
            lock (this)
            {
                // written beside it, then put in its place: a reader never sees a part-written file
                string temp = fileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
                using (var fs = File.Create(temp))
                    new XmlSerializer(typeof(Config)).Serialize(fs, this);
                if (File.Exists(fileName))
                    File.Replace(temp, fileName, null);
                else
                    File.Move(temp, fileName);
                _fileName = fileName;
            }
            Watch();
        }

        void Watch()
        {
            _watcher?.Dispose();
            _watcher = null;
            if (!_reflectChanges || string.IsNullOrEmpty(_fileName))
                return;
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(_fileName)), Path.GetFileName(_fileName));
            _watcher.Changed += (s, e) => Reload();
            _watcher.Renamed += (s, e) => Reload();
            _watcher.EnableRaisingEvents = true;
        }

        void Reload()
        {
            try
            {
                var read = Read(_fileName);
                lock (this)
                {
                    foreach (var p in typeof(Config).GetProperties())
                        if (p.CanWrite && p.GetCustomAttributes(typeof(XmlIgnoreAttribute), false).Length == 0)
                            p.SetValue(this, p.GetValue(read));
                }
            }
            catch (IOException) { }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }

    /// <summary>The session's configuration, as the server gives it after login (MCLGetConfiguration).</summary>
    public class Configuration
    {
        public string MainMenuID { get; set; }
        public string UserCaption { get; set; }
        public List<LocalizedText> Texts { get; set; } = new List<LocalizedText>();
    }

    /// <summary>Who is signed in to the session and with what ticket.</summary>
    public class SessionSettings
    {
        public string SessionUserName { get; set; }
        public string SessionPassword { get; set; }
        public string SessionTicket { get; set; }
        public Configuration SessionConfiguration { get; set; }
    }
}

namespace QI.Common.Model
{
    public class LocalizedText
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class Result
    {
        public QISession.ResultStatusEnum Status { get; set; }
        public Exception Exception { get; set; }
        public bool IsOK() => Status == QISession.ResultStatusEnum.OK;
    }

    public class NiaLoginResult : Result
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class RegistrationResult : Result
    {
        public int NewAccount { get; set; }
        public string Message { get; set; }
    }
}
