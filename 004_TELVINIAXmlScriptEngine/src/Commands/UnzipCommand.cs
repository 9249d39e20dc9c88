/*
 * Extracts a zip archive into a target directory, optionally first saving the files it would
 * replace into a backup zip, using SharpZipLib. executeInternal resolves the archive, target and
 * backup paths and passes them to unzipFile. unzipFile reads the archive twice: a backup pass
 * copies already-existing target files and folders into the backup archive, then an extraction
 * pass writes each file entry through extractEntry and creates folder entries. Both passes skip
 * any entry whose combined path isInsideDirectory places outside the target directory.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "Zip.Extract")]
    [Command(CommandName = "File.Unzip")]
    [Command(CommandName = "UnzipFile")]
    public class UnzipCommand : CommandBase
    {
        private string _zipFile;
        private string _targetDir;
        /// <summary>
        /// Null or empty means no backup archive is written.
        /// </summary>
        private string _backupFileName = null;

        [CommandProperty(PropertyName = "ZipFile")]
        [CommandProperty(PropertyName = "Source")]
        public string ZipFileName
        {
            get { return _zipFile; }
            set { _zipFile = value; }
        }

        [CommandProperty(PropertyName = "TargetDir")]
        public string TargetDir
        {
            get { return _targetDir; }
            set { _targetDir = value; }
        }
        [CommandProperty(PropertyName = "BackupFileName")]
        public string BackupFileName
        {
            get { return _backupFileName; }
            set { _backupFileName = value; }
        }

        /// <summary>
        /// Adapter that lets the backup archive read an existing file from disk; each GetSource
        /// call opens a new read-only stream on the stored path.
        /// </summary>
        class fileDataSource : IStaticDataSource
        {
            private readonly string _fName;

            public fileDataSource(string fileName)
            {
                _fName = fileName;
            }
            public Stream GetSource()
            {
                return File.OpenRead(_fName);
            }
        }

        private void unzipFile(string fileName, string targetDirectory, string backupFileName)
        {
            // A missing archive means nothing happens: no backup and no extraction.
            if (!File.Exists(fileName))
                return;

            if (!string.IsNullOrEmpty(backupFileName))
            {
                if (!Directory.Exists(Path.GetDirectoryName(backupFileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(backupFileName));

                // Adds to the backup archive are bracketed by BeginUpdate and CommitUpdate, so the
                // backup is written in a single commit.
                using (var sourceBackupZip = ZipFile.Create(backupFileName))
                {
                    sourceBackupZip.BeginUpdate();
                    using (ZipFile sourceZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(fileName))
                    {
                        var files = sourceZipFile.GetEnumerator();
                        while (files.MoveNext())
                        {
                            var entry = (ZipEntry)files.Current;
                            var targetFileName = Path.Combine(targetDirectory, entry.Name);
                            if (!isInsideDirectory(targetDirectory, targetFileName))
                                continue;
                            // Only targets that already exist are backed up, so the backup holds
                            // the versions that extraction is about to overwrite; entries that
                            // create new files contribute nothing.
                            if (entry.IsFile && File.Exists(targetFileName))
                            {
                                sourceBackupZip.Add(new fileDataSource(targetFileName), entry.Name);
                            }
                            else if (entry.IsDirectory && Directory.Exists(targetFileName))
                            {
                                sourceBackupZip.AddDirectory(entry.Name);
                            }
                        }
                    }

                    // The commit finishes before extraction starts, so the backup reflects the
                    // target directory as it was before the unzip.
                    sourceBackupZip.CommitUpdate();
                }
            }

            using (ZipFile sourceZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(fileName))
            {
                var files = sourceZipFile.GetEnumerator();
                while (files.MoveNext())
                {
                    var entry = (ZipEntry)files.Current;
                    var targetFileName = Path.Combine(targetDirectory, entry.Name);
                    if (!isInsideDirectory(targetDirectory, targetFileName))
                        continue;
                    if (entry.IsFile)
                    {
                        extractEntry(sourceZipFile, entry, targetFileName);
                    }
                    else if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(targetFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Turns both paths into full paths ending in a separator and checks for a case-insensitive
        /// prefix. Example: base "C:\out" with entry "..\x.txt" gives "C:\x.txt\", which does not
        /// start with "C:\out\", so the result is false. The trailing separator stops "C:\output\a"
        /// from matching base "C:\out".
        /// </summary>
        private static bool isInsideDirectory(string baseDirectory, string path)
        {
            // An empty base directory is treated as the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()))
                full += Path.DirectorySeparatorChar;
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void extractEntry(ZipFile zipFile, ZipEntry entry, string targetName)
        {
            // Parent folders are created here because an archive can list a file without a
            // separate entry for its directory.
            string targetFolder = Path.GetDirectoryName(targetName);
            if (!string.IsNullOrEmpty(targetFolder) && !Directory.Exists(targetFolder))
                Directory.CreateDirectory(targetFolder);

            // File.Create replaces any existing file at the target. The entry is copied through a
            // 4096-byte buffer.
            using (FileStream fileStream = File.Create(targetName))
            {
                byte[] bytes = new byte[4096];
                StreamUtils.Copy(zipFile.GetInputStream(entry), fileStream, bytes);
            }
        }

        protected override object executeInternal()
        {
            // An empty backup name (or a variable holding none) means no backup.
            object backupFileName = string.IsNullOrEmpty(BackupFileName) ? null : checkForVariable(BackupFileName);
            // The arguments are the resolved archive path, the resolved target directory, and a
            // backup path that is null whenever the resolved backup value is null or empty.
            unzipFile(processPath(checkForVariable(ZipFileName).ToString()), 
                processPath(checkForVariable(TargetDir).ToString()), 
                backupFileName == null || backupFileName.ToString() == "" ? null : processPath(backupFileName.ToString()));
            return null;
        }
    }
}
