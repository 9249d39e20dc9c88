/*
 * Keeps a per-user list of favourite items as an XML file in a FavouriteItems folder under the
 * controller's root directory, creating the folder when needed. LoadFromFile reads the file if it
 * exists or falls back to an empty list, and stores the file path in the instance. Save writes
 * that same instance back to the stored path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Serialization;
using Fenrivo.WebForms.Common.DTO;

namespace Fenrivo.WebForms {
    public class FavouriteItems {
        /// <summary>
        /// Set only by LoadFromFile and used by Save; being private, XmlSerializer never writes or
        /// reads it.
        /// </summary>
        string _fileName;

        private FavouriteItems() { }

        [XmlElement]
        public List<FavouriteItem> Items;

        private static string GetFileName(string userId) {
            DirectoryInfo dir = new DirectoryInfo(HostingEnvironment.MapPath(QI.Controller.RootDir + "FavouriteItems/"));
            if(!dir.Exists) {
                dir.Create();
            }
            // The user id is appended to the folder path plus .config, so id u1 gives a file named
            // u1.config there.
            return dir.FullName + userId + ".config";
        }

        public static FavouriteItems LoadFromFile(string userId) {
            FavouriteItems result = null;
            string fileName = GetFileName(userId);
            if(File.Exists(fileName)) {
                try {
                    var xmlSerializer = new XmlSerializer(typeof(FavouriteItems));
                    using(var fileStream = File.OpenRead(fileName)) {
                        fileStream.Seek(0, SeekOrigin.Begin);
                        var streamReader = new StreamReader(fileStream, Encoding.UTF8);
                        result = xmlSerializer.Deserialize(streamReader) as FavouriteItems;
                    }
                } catch(Exception) { }
            }
            // Null here when the file is missing, unreadable or not a FavouriteItems document,
            // since read errors are swallowed; the caller then gets an empty list.
            if(result == null) {
                result = new FavouriteItems {
                    Items = new List<FavouriteItem>()
                };
            }
            result._fileName = fileName;
            return result;
        }

        public void Save() {
            try {
                var xmlSerializer = new XmlSerializer(typeof(FavouriteItems));
                // File.Create replaces any existing file with the full current list.
                using(var fileStream = File.Create(_fileName)) {
                    using(var xmlWriter = XmlWriter.Create(new StreamWriter(fileStream, Encoding.UTF8), new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true })) {
                        xmlSerializer.Serialize(xmlWriter, this);
                    }
                }
            } catch(Exception exc) {
                // The failure is logged and then rethrown to the caller.
                QI.Controller.WriteToLog(exc);
                throw;
            }
        }
    }
}
