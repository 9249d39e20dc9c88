/*
 * Holds the behaviour shared by script command executors. Initialize stores the CommandInfo,
 * through which the engine and its variable table are reached. checkForVariable resolves attribute
 * values: a lone ${name} yields the variable's object, and otherwise each ${name} is replaced as
 * text. processPath maps paths through the hosting environment when asked. Execute wraps
 * executeInternal, which subclasses override, and swallows its exceptions when IgnoreException
 * reads as true.
 */
using System.Collections.Generic;
using System.Text;
using System.Web.Hosting;

namespace TELVINIA.XmlScriptEngine.Commands
{
    public abstract class CommandBase: IScriptCommandExecutor
    {
        /// <summary>
        /// Stays null until Initialize runs, and engine then also returns null. So checkForVariable
        /// and processPath need Initialize to have run first.
        /// </summary>
        protected CommandInfo commandInfo;
        private string _ignoreException = "false";

        public virtual void Initialize(CommandInfo commandInfo)
        {
            this.commandInfo = commandInfo;
        }

        protected Engine engine
        {
            get
            {
                return commandInfo == null ? null : commandInfo.Engine;
            }
        }

        /// <summary>
        /// True only when the whole value is one "${name}": "${a}/${b}" is text holding two
        /// variables, since the brace closing "${a" is not the last character.
        /// </summary>
        protected virtual bool isVariable(string value)
        {

            return value.StartsWith("${") && TELVINIA.Utils.Tools.FindMatchingBracket(value, 1) == value.Length - 1;
        }

        protected virtual string[] getVariables(string value)
        {
            List<string> variables = new List<string>();
            // Each "${" starts a name that ends at its matching brace. The next search begins one
            // past the previous "${", not past its brace, so a "${" nested inside another is
            // listed too.
            for (int startPos = value.IndexOf("${", System.StringComparison.InvariantCulture); startPos > -1; startPos = value.IndexOf("${", startPos + 1, System.StringComparison.InvariantCulture))       
            {
                int endPos = TELVINIA.Utils.Tools.FindMatchingBracket(value, startPos + 1);
                // Strips "${" and the closing brace: for "x${ab}", startPos is 1 and endPos 5,
                // giving Substring(3, 2) = "ab".
                variables.Add(value.Substring(startPos + 2, endPos - startPos - 2));
            }
            return variables.ToArray();
        }


        protected virtual object checkForVariable(string value)
        {
            if (isVariable(value))
            {
                string variableName = value.Substring(2, value.Length - 3);
                // A name beginning with "$" is never read from the table. $engine, $commandinfo
                // and $variables, in any case, return those objects; $null or any other such name
                // returns null.
                if (variableName.StartsWith("$"))
                {
                    switch (variableName.Substring(1).ToLowerInvariant())
                    {
                        case "engine":
                            return commandInfo.Engine;
                        case "commandinfo":
                            return commandInfo;
                        case "variables":
                        return commandInfo.Engine.Variables;
                        case "null":
                            return null;
                        default:
                            return null;
                    }
                }
                // The stored object comes back as it is, not as text, so one variable can pass a
                // non-string value; an unset name gives null.
                return engine.Variables[variableName];
            }
            else
            {
                string[] variables = getVariables(value);
                if (variables.Length > 0)
                {
                    StringBuilder sb = null;
                    // With more than three names, the replacements go through one StringBuilder
                    // instead of a new string each time.
                    if (variables.Length > 3)
                        sb = new StringBuilder(value);
                    for (int i = 0; i < variables.Length; i++)
                    {
                        string variable = variables[i];
                        string varValue = string.Empty;
                        // Unset variables become empty text, so "${a}/${b}" with only a set to "x"
                        // yields "x/".
                        object obj = engine.Variables[variable];
                        if (obj != null)
                            varValue = obj.ToString();

                        if (sb != null)
                            sb.Replace("${" + variable + "}", varValue);
                        else
                            value = value.Replace("${" + variable + "}", varValue);
                    }

                    if (sb != null)
                        return sb.ToString();
                }

                return value;
            }

        }

        protected virtual string processPath(string path)
        {

            object useMapPathObj = engine.Variables["Config.UseMapPath"];
            // Paths are mapped only in a hosting environment, or when the variable
            // Config.UseMapPath reads "true" in any case. Otherwise they come back unchanged.
            if (engine.IsInHostingEnvironment || useMapPathObj!=null && useMapPathObj.ToString().Equals("true", System.StringComparison.InvariantCultureIgnoreCase))
            {
                if (path.IndexOf("*") > -1 || path.IndexOf("?") > -1)
                {
                    int lastSlashIdx = path.LastIndexOf("/");
                    if (lastSlashIdx > -1)
                    {
                        string path1 = path.Substring(0, lastSlashIdx + 1);
                        string path2 = path.Substring(lastSlashIdx + 1);
                        string path1Mapped = System.Web.Hosting.HostingEnvironment.MapPath(path1);
                        return TELVINIA.Utils.Tools.EnsureEndingSeparator(path1Mapped) + path2;
                    }
                    return TELVINIA.Utils.Tools.EnsureEndingSeparator(System.Web.Hosting.HostingEnvironment.MapPath(".")) + path;
                }
                return System.Web.Hosting.HostingEnvironment.MapPath(path);
            }
            return path;
        }

        [CommandProperty(PropertyName = "IgnoreException")]
        public string IgnoreException
        {
            get
            {
                return _ignoreException;
            }
            set
            {
                _ignoreException = value;
            }
        }

        protected bool ignoreException
        {
            get
            {
                // Converts the raw attribute text with StringToBool; the text defaults to "false".
                return TELVINIA.Utils.Tools.StringToBool(_ignoreException);
            }
        }

        protected virtual object executeInternal()
        {
            return null;
        }

        public object Execute()
        {
            object retVal = null;
            try
            {
                retVal = executeInternal();
            }
            catch (System.Exception)
            {
                // When the exception is ignored, Execute returns null.
                if (!ignoreException)
                    throw;
            }
            return retVal;
        }
    }
}
