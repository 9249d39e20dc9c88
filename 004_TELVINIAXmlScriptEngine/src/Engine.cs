/*
 * Runs XML scripts: each child element of the root names a registered command. That command's
 * CommandInfo is cloned, filled from the element's attributes, child command elements and inner
 * text, then executed, and the last result is returned. initialize registers the built-in
 * executors once, under every name each declares, before the first script runs; AddCommandExecutor
 * adds more. A shared Hashtable holds the variables that commands read and write. Failures are
 * rethrown as CommandException carrying the command and its source XML.
 */
using TELVINIA.Utils.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace TELVINIA.XmlScriptEngine
{
    public class Engine
    {
        public static readonly string EngineNS;

        private static readonly XmlNamespaceManager _nsMgr;

        static Engine()
        {
            // Elements in this namespace are taken as engine commands rather than registered ones.
            EngineNS = "urn:schemas-example-com:xmlscriptengine";
            XmlNameTable nt = new NameTable();
            _nsMgr = new XmlNamespaceManager(nt);
            _nsMgr.AddNamespace("engine", EngineNS);
        }

        /// <summary>
        /// Taken from HostingEnvironment.IsHosted when the engine is created;
        /// IsInHostingEnvironment can change it, which decides whether processPath uses MapPath.
        /// </summary>
        bool _isInHostingEnvironment = System.Web.Hosting.HostingEnvironment.IsHosted;

        private bool _initialized;
        private Hashtable _variables;
        /// <summary>
        /// Keyed by every name a CommandInfo lists, so aliases such as CopyFile and File.Copy share
        /// one entry.
        /// </summary>
        private Dictionary<string, CommandInfo> _commandExecutors;

        public Engine()
        {
            _initialized = false;
            _variables=new Hashtable();
            _commandExecutors=new Dictionary<string, CommandInfo>();
        }
 

        private void initialize()
        {
            // Registration runs once per engine; Process, ProcessSection and ProcessCommand call
            // this before any lookup.
            if (_initialized) return;
            
            AddCommandExecutor<Commands.UnzipCommand>();
            AddCommandExecutor<Commands.AddFileToZipCommand>();
            AddCommandExecutor<Commands.CopyFileCommand>();
            AddCommandExecutor<Commands.MoveFileCommand>();
            AddCommandExecutor<Commands.DeleteFileCommand>();
            AddCommandExecutor<Commands.DeleteDirCommand>();
            AddCommandExecutor<Commands.CreateDirCommand>();
            AddCommandExecutor<Commands.MoveDirCommand>();
            AddCommandExecutor<Commands.SetVarCommand>();
            AddCommandExecutor<Commands.ExecCommand>();

            _initialized = true;
        }

        public void AddCommandExecutor<T>()
            where T : IScriptCommandExecutor
        {
            CommandInfo commandInfo = new CommandInfo(this, typeof(T));
            // Aliasing
            for(int i = 0; i < commandInfo.Names.Count; i++)
            {
                // Dictionary.Add throws when a name is already taken. An executor added before the
                // first Process call must not reuse a built-in name, or initialize will throw.
                _commandExecutors.Add(commandInfo.Names[i], commandInfo);
            }
        }

        public virtual Hashtable Variables
        {
            get
            {
                return _variables;
            }
        }

        public virtual bool IsVariable(string value)
        {
            // Looser than CommandBase.isVariable: "${a}/${b}" counts here, since only the ends are
            // checked.
            return value.StartsWith("${") && value.EndsWith("}");
        }

        public virtual object GetVariable( object variableName)
        {
            return _variables[variableName];
        }

        public virtual void SetVariable( object variableName, object value)
        {
            _variables[variableName]=value;
        }

        public bool IsInHostingEnvironment
        {
            get { return _isInHostingEnvironment; }
            set { _isInHostingEnvironment = value; }
        }

        public object Process(XmlDocument xmlScript)
        {
            if (xmlScript == null) return null;
            initialize();
            // Runs every child element of the root, in order.
            return Process(xmlScript.SelectNodes("/*/*"));
        }

        public object ProcessSection(XmlDocument xmlScript, string sectionName)
        {
            initialize();
            // Selects the children of the root's ScriptSection element whose Name attribute equals
            // sectionName.
            return Process(xmlScript.SelectNodes(string.Format("/*/ScriptSection[@Name=\"{0}\"]/*", sectionName)));
        }

        public object Process(XmlNodeList nodeList)
        {
            if (nodeList == null) return null;
            initialize();

            // Non-element nodes are skipped, and only the last command's result is returned.
            object result = null;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement elem = nodeList[i] as XmlElement;
                if (elem == null) continue;
                result = ProcessCommand(elem);

            }
            return result;
        }
        public object Process(CommandInfo[] commandInfos)
        {
            // Runs already built CommandInfo objects without initialize and without the attribute
            // handling done in ProcessCommand.
            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(commandInfos)) return null;
            object result = null;
            for (int i = 0; i < commandInfos.Length; i++)
            {
                result = commandInfos[i].ProcessCommand();
            }
            return result;
        }

        public object ProcessCommand(XmlElement elem)
        {
            CommandInfo cmdExecutor = null;
            try
            {
                if (elem == null) return null;
                initialize();


                // Elements in the engine namespace go to processEngineCommand, which throws
                // NotSupportedException, so they surface as a CommandException.
                if (EngineNS.Equals(elem.NamespaceURI))
                    return processEngineCommand(elem);


                if ("CallSection".Equals(elem.Name))
                {
                    return ProcessSection(elem.OwnerDocument, elem.GetAttribute("Name"));
                }


                if (!_commandExecutors.TryGetValue(elem.Name, out cmdExecutor))
                {
                    // An element whose name matches no registered command is skipped silently and
                    // yields null.
                    return null;
                }

                // Properties are applied to the clone, not to the registered entry that every
                // later element with this name looks up.
                cmdExecutor = cmdExecutor.Clone();

                if (elem.HasChildNodes)
                {
                    for (int i = 0; i < elem.ChildNodes.Count; i++)
                    {
                        // Only child elements whose names are registered commands become
                        // subcommands; other children are ignored.
                        if (!(elem.ChildNodes[i] is XmlElement)) continue;

                        CommandInfo subCmdExecutor;
                        if (!_commandExecutors.TryGetValue(elem.ChildNodes[i].Name, out subCmdExecutor))
                        {
                            continue;
                        }

                        cmdExecutor.AddSubCommand(subCmdExecutor, elem.ChildNodes[i].Attributes, elem.InnerText);
                    }
                }

                cmdExecutor.InnerContent = elem.InnerText;
                cmdExecutor.AddProperties(elem.Attributes);
                object result = null;
                // Engine properties are handled before and after execution; SaveResult acts only
                // in the second pass, once the result exists.
                processEngineAttributes(cmdExecutor, true, ref result);
                result = cmdExecutor.ProcessCommand();
                processEngineAttributes(cmdExecutor, false, ref result);
                return result;
            }
            catch (Exception ex)
            {
                TELVINIA.Utils.Configuration.IConfigManager configMgr = TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer.GetService<TELVINIA.Utils.Configuration.IConfigManager>();
                // When the configuration value DevelopmentPortal reads as true, a debugger is
                // launched before the error is rethrown.
                bool isDevMode = (configMgr != null && TELVINIA.Utils.Tools.StringToBool(configMgr.GetValue((string)null, "DevelopmentPortal")));
                 if (isDevMode) System.Diagnostics.Debugger.Launch();

                // Unwraps TargetInvocationException layers from reflection so the CommandException
                // holds the real cause. cmdExecutor is still null if the failure came before the
                // lookup.
                for (; ex is TargetInvocationException; ex = ex.InnerException) { }
                    throw new CommandException(cmdExecutor, elem.OuterXml, ex);

            }
        }

        private void processEngineAttributes(CommandInfo ci, bool beforeExecute, ref object result)
        {
            IDictionary<string, string> engineProps = ci.EngineProperties;
            if (engineProps == null || engineProps.Count == 0)
                return;


            foreach (KeyValuePair<string, string> kvp in engineProps)
            {
                string name = kvp.Key;
                string value = kvp.Value;

                switch (name)
                {
                    case "SaveResult":
                        if (!beforeExecute)
                        {
                            string varname = value;
                            // "${x}" and "x" both store the result under x.
                            if (IsVariable(varname))
                                varname = value.Substring(2, value.Length - 3);
                            _variables[varname] = result;
                        }
                        break;
                }
            }
        }

        private object processEngineCommand(XmlElement elem)
        {
            throw new NotSupportedException();
        }


    }
}
