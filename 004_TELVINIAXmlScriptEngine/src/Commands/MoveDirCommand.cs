/*
 * Moves the folder at Source to Destination after resolving variables and mapping both paths,
 * doing nothing when the source does not exist. Errors from the move are swallowed unless
 * IgnoreError is set to false.
 */
using System.IO;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "Dir.Move")]
    [Command(CommandName = "Directory.Move")]
    [Command(CommandName = "MoveDir")]
    [Command(CommandName = "MoveDirectory")]
    public class MoveDirCommand : CommandBase
    {
        private string _source;
        private string _destination;
        private bool _ignoreDestExists=false;
        /// <summary>
        /// Starts true, unlike IgnoreException in the base class, which starts as "false". So move
        /// errors pass silently unless the script turns this off.
        /// </summary>
        private bool _ignoreError = true;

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

        [CommandProperty(PropertyName = "IgnoreDestExists")]
        public bool IgnoreDestExists
        {
            get
            {
                return _ignoreDestExists;
            }
            set
            {
                _ignoreDestExists = value;
            }
        }

        [CommandProperty(PropertyName = "IgnoreError")]
        public bool IgnoreError
        {
            get
            {
                return _ignoreError;
            }
            set
            {
                _ignoreError = value;
            }
        }

        protected override object executeInternal()
        {
            string srcDir = processPath(checkForVariable(Source).ToString());
            if (Directory.Exists(srcDir))
            {
                try
                {
                    // Resolved inside the try, so errors from resolving or mapping the destination
                    // are also covered by IgnoreError.
                    string destDir = processPath(checkForVariable(Destination).ToString());
                    // With IgnoreDestExists an existing destination folder is left as it is.
                    if (!IgnoreDestExists || !Directory.Exists(destDir))
                        Directory.Move(srcDir, destDir);
                }
                catch
                {
                    // Only errors raised after the source is found are caught; resolving the
                    // source path runs outside the try.
                    if (!_ignoreError) throw;
                }
            }
            return null;
        }


    }
}
