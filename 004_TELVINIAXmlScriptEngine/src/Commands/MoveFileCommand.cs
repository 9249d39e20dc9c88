/*
 * Moves either one file or a wildcard-selected set of files, with overwrite and recursion switches
 * that scripts can set. executeInternal first resolves Source and Destination through
 * checkForVariable and processPath. If the source path contains '*' or '?', its folder and
 * file-name pattern go to moveAll, which treats the destination as a directory and walks
 * subfolders. Otherwise a single existing file is moved to the destination path.
 */
using System;
using System.IO;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "File.Move")]
    [Command(CommandName = "MoveFile")]
    public class MoveFileCommand : CommandBase
    {
        private string _source;
        private string _destination;
        /// <summary>
        /// Both switches default to true, so a script that omits them overwrites existing targets
        /// and descends into subfolders.
        /// </summary>
        private bool _recursive = true;
        private bool _overwrite = true;

        [CommandProperty(PropertyName = "Src")]
        [CommandProperty(PropertyName = "Source")]
        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        [CommandProperty(PropertyName = "Dest")]
        [CommandProperty(PropertyName = "Destination")]
        public string Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        [CommandProperty(PropertyName = "Overwrite")]
        public bool Overwrite
        {
            get { return _overwrite; }
            set { _overwrite = value; }
        }

        [CommandProperty(PropertyName = "Recursive")]
        public bool Recursive
        {
            get { return _recursive; }
            set { _recursive = value; }
        }

        protected override object executeInternal()
        {

            var sourcePath = processPath(checkForVariable(Source).ToString());
            var destPath = processPath(checkForVariable(Destination).ToString());

            // Example: "C:\in\*.txt" gives folder "C:\in" and pattern "*.txt". In this branch
            // Destination names a directory; in the other branch it names the target file.
            if (sourcePath.IndexOfAny(new char[] { '*', '?' }) > -1)
            {
                //We assume that the file have been givent with file pattern
                var folderName = Path.GetDirectoryName(sourcePath);
                var filePattern = Path.GetFileName(sourcePath);

                moveAll(new DirectoryInfo(folderName), new DirectoryInfo(destPath), filePattern);
            }
            else
            {
                // A source file that does not exist is skipped without error, and the command
                // still returns null.
                if (File.Exists(sourcePath))
                {
                    var move = true;
                    // An existing destination is deleted first when Overwrite is set, because
                    // File.Move will not replace an existing file; with Overwrite off, the source
                    // stays where it is.
                    if (File.Exists(destPath))
                    {
                        if (Overwrite)
                            File.Delete(destPath);
                        else
                            move = false;
                    }

                    if (move)
                    {
                        // The destination's parent folder is created if needed, because File.Move
                        // does not create missing directories.
                        string folderName = Path.GetDirectoryName(destPath);
                        if (!Directory.Exists(folderName))
                            Directory.CreateDirectory(folderName);

                        File.Move(sourcePath, destPath);
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Moves the files in source that match searchPattern into target, applying the same
        /// overwrite rule per file, then recurses into subfolders when Recursive is set. A missing
        /// source folder makes it return without doing anything.
        /// </summary>
        private void moveAll(DirectoryInfo source, DirectoryInfo target, string searchPattern)
        {
            if (!source.Exists)
                return;

            if (!target.Exists)
                target.Create();

            foreach (FileInfo fi in source.GetFiles(searchPattern))
            {
                var newFilePath = Path.Combine(target.ToString(), fi.Name);
                var move = true;

                if (File.Exists(newFilePath))
                {
                    if (Overwrite)
                        File.Delete(newFilePath);
                    else
                        move = false;
                }

                if (move)
                    fi.MoveTo(newFilePath);
            }

            if (!Recursive)
                return;

            foreach (DirectoryInfo subFolder in source.GetDirectories())
            {
                // Each source subfolder gets a matching folder under target even if no file in it
                // matches. Source folders are left in place, possibly empty.
                var subDir = target.CreateSubdirectory(subFolder.Name);
                moveAll(subFolder, subDir, searchPattern);
            }
        }
    }
}
