/*
 * Creates the folder given by DirName, Name or Path after variable substitution and processPath,
 * and does nothing when it already exists.
 */
using System.IO;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "Dir.Create")]
    [Command(CommandName = "Directory.Create")]
    [Command(CommandName = "CreateDir")]
    [Command(CommandName = "CreateDirectory")]
    public class CreateDirCommand : CommandBase
    {
        private string _dirName;

        [CommandProperty(PropertyName = "DirName")]
        [CommandProperty(PropertyName = "Name")]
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

        protected override object executeInternal()
        {
            string dirName = processPath(checkForVariable(DirName).ToString());
            // Directory.CreateDirectory also creates any missing parent folders, so "a/b/c" works
            // when only "a" exists.
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
            return null;
        }

    }
}
