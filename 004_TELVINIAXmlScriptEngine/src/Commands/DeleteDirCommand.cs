/*
 * Deletes the folder given by DirName or Path after variable substitution and processPath, doing
 * nothing when it does not exist.
 */
using System.IO;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "Dir.Delete")]
    [Command(CommandName = "Directory.Delete")]
    [Command(CommandName = "DeleteDir")]
    [Command(CommandName = "DeleteDirectory")]
    public class DeleteDirCommand : CommandBase
    {
        private string _dirName;
        /// <summary>
        /// Kept as text so it can hold a ${name}, which executeInternal resolves before converting
        /// with StringToBool.
        /// </summary>
        private string _recursive;

        [CommandProperty(PropertyName = "DirName")]
        [CommandProperty(PropertyName = "Path")]
        public string DirName
        {
            get
            {
                return _dirName;
            }
            set
            {
                _dirName = value;
            }
        }

        [CommandProperty(PropertyName = "Recursive")]
        public string Recursive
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

        protected override object executeInternal()
        {
            string dirName = processPath(checkForVariable(DirName).ToString());
            if (Directory.Exists(dirName))
                Directory.Delete(dirName, TELVINIA.Utils.Tools.StringToBool(checkForVariable(Recursive).ToString()));
            return null;
        }
    }
}
