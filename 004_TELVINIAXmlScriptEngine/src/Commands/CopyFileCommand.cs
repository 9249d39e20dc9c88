/*
 * Copies one file, or every file matching a wildcard, from Source to Destination after resolving
 * variables and mapping both paths. A plain source goes to the destination file, or into the
 * destination folder when the destination ends in a separator. A wildcard source goes through
 * copyAll, which copies matching files from the folder and, with Recursive, from every subfolder,
 * recreating them under the target. Overwrite decides whether existing files are replaced, and
 * ContinueOnError lets single copy failures pass.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "File.Copy")]
    [Command(CommandName = "CopyFile")]
    public class CopyFileCommand : CommandBase
    {
        private string _source, _destination;
        private bool _overwrite = false, _recursive = false, _continueOnError = false;

        [CommandProperty(PropertyName = "Src")]
        [CommandProperty(PropertyName = "Source")]
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        [CommandProperty(PropertyName = "Dest")]
        [CommandProperty(PropertyName = "Destination")]
        public string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                _destination = value;
            }
        }

        [CommandProperty(PropertyName = "Overwrite")]
        public bool Overwrite
        {
            get
            {
                return _overwrite;
            }
            set
            {
                _overwrite = value;
            }
        }

        [CommandProperty(PropertyName = "Recursive")]
        public bool Recursive
        {
            get
            {
                return _recursive;
            }
            set
            {
                _recursive = value;
            }
        }

        [CommandProperty(PropertyName = "ContinueOnError")]
        public bool ContinueOnError
        {
            get
            {
                return _continueOnError;
            }
            set
            {
                _continueOnError = value;
            }
        }

        protected override object executeInternal()
        {
            string srcFile = processPath(checkForVariable(Source).ToString());
            string destFile = processPath(checkForVariable(Destination).ToString());


            // A wildcard source is split into folder and pattern, so "C:\in\*.log" searches
            // "C:\in" for "*.log". The destination is then treated as a folder.
            if (srcFile.IndexOfAny(new char[] { '*', '?' }) > -1)
            {
                string searchPath = Path.GetDirectoryName(srcFile);
                string searchPattern = Path.GetFileName(srcFile);

                copyAll(new DirectoryInfo(searchPath), new DirectoryInfo(destFile), searchPattern);
            }
            else
            {
                // A missing source file copies nothing and raises no error.
                if (File.Exists(srcFile))
                {
                    string destFname = Path.GetFileName(destFile);
                    // A destination ending in a separator has an empty file name, so the source
                    // name is appended: "D:\out\" with "a.txt" gives "D:\out\a.txt".
                    if (string.IsNullOrEmpty(destFname))
                        destFile = TELVINIA.Utils.Tools.EnsureEndingSeparator(destFile) + Path.GetFileName(srcFile);
                    string destPath = Path.GetDirectoryName(destFile);
                    // The destination folder is created first, since File.Copy does not create
                    // folders.
                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);
                    // Without Overwrite, an existing destination is skipped quietly instead of
                    // letting File.Copy fail.
                    if (Overwrite || !File.Exists(destFile))
                    {
                        try
                        {
                            File.Copy(srcFile, destFile, Overwrite);
                        }
                        catch (Exception)
                        {
                            // ContinueOnError covers only the copy itself; errors from creating
                            // folders still propagate.
                            if (!ContinueOnError)
                                throw;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns quietly when the source folder is missing and creates the target when needed.
        /// The same pattern applies in every folder visited.
        /// </summary>
        private void copyAll(DirectoryInfo source, DirectoryInfo target, string searchPattern)
        {
            if (!source.Exists)
                return;

            if (!target.Exists)
            {
                target.Create();
            }

            FileInfo[] fileInfos = source.GetFiles(searchPattern);
            for (int i = 0; i < fileInfos.Length; i++)
            {
                string pathToCopyTo = Path.Combine(target.ToString(), fileInfos[i].Name);
                if (Overwrite || !File.Exists(pathToCopyTo))
                {
                    try
                    {
                        fileInfos[i].CopyTo(pathToCopyTo, Overwrite);
                    }
                    catch (Exception)
                    {
                        if (!ContinueOnError)
                            throw;
                    }
                }
            }
            if (!Recursive) return;
            DirectoryInfo[] subSources = source.GetDirectories();

            foreach (DirectoryInfo subSource in subSources)
            {
                // CreateSubdirectory recreates each subfolder under the target, even one holding
                // no matching files.
                DirectoryInfo nextTarget = target.CreateSubdirectory(subSource.Name);
                copyAll(subSource, nextTarget, searchPattern);
            }
        }

    }
}
