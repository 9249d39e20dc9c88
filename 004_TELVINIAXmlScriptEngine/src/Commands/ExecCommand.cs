/*
 * Invokes a .NET method named by a script. It runs on the object in Instance when one is given,
 * otherwise on a type found by Class, first in the assembly loaded from Assembly and then through
 * the common type resolver. Args is split on commas and each piece resolved as a variable or text;
 * the runtime types of those values choose the overload. Each value is then converted to the
 * chosen parameter type with invariant number format. The result is returned and, when ResultVar
 * is set, stored in the engine's variables.
 */
using System;
using System.Reflection;
using System.Globalization;
using TELVINIA.Utils;
using static TELVINIA.Utils.TypeResolver;

namespace TELVINIA.XmlScriptEngine.Commands
{
    [Command(CommandName = "ExecMethod")]
    public class ExecCommand : CommandBase
    {
        private object _instance = null;
        private string _assembly = null;
        private string _class = null;
        private string _method = null;
        private string _args = null;
        private string _resultVar = null;

        [CommandProperty(PropertyName = "Instance")]
        public object Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        [CommandProperty(PropertyName = "Assembly")]
        public string AssemblyName
        {
            get
            {
                return _assembly;
            }
            set
            {
                _assembly = value;
            }
        }

        [CommandProperty(PropertyName = "Class")]
        public string Class
        {
            get
            {
                return _class;
            }
            set
            {
                _class = value;
            }
        }

        [CommandProperty(PropertyName = "Method")]
        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        [CommandProperty(PropertyName = "Args")]
        public string Args
        {
            get
            {
                return _args;
            }
            set
            {
                _args = value;
            }
        }

        [CommandProperty(PropertyName = "ResultVar")]
        public string ResultVar
        {
            get
            {
                return _resultVar;
            }
            set
            {
                _resultVar = value;
            }
        }

        protected override object executeInternal()
        {
            string className = checkForVariable(Class).ToString();
            Assembly assembly = null;
            if (!string.IsNullOrEmpty(AssemblyName))
            {
                assembly = TELVINIA.Utils.Tools.LoadAssembly(processPath(AssemblyName));
            }
            // Args is split on commas; methodArgs stays null only when SplitEx returns null.
            string[] args = TELVINIA.Utils.Tools.SplitEx(Args, ',');
            object[] methodArgs = null;
            if (args != null) methodArgs = new object[args.Length];

            int methodArgsCount = (methodArgs == null) ? 0 : methodArgs.Length;
            MethodInfo info;
            object methodObj = Instance;
            System.Type type;
            if (methodObj == null)
            {
                type = null;
                if (assembly != null)
                    type = assembly.GetType(className);
                if (type == null)
                    type = TELVINIA.Utils.TypeResolver.CommonTypeResolver.GetType(className);
                if (string.IsNullOrEmpty(Args))
                {
                    // Without Args, only a parameterless overload is matched.
                    info = type.GetMethod(checkForVariable(Method).ToString(), System.Type.EmptyTypes);
                }
                else
                {
                    System.Type[] paramTypes = new System.Type[args.Length];
                    for (int i = 0; i < methodArgsCount; i++)
                    {
                        // Each argument's runtime type picks the overload, with null counting as
                        // object. Args "${n}, abc" with n holding an int matches (Int32, String).
                        object arg = checkForVariable(args[i].Trim());

                        if (arg != null)
                            paramTypes[i] = arg.GetType();
                        else
                            paramTypes[i] = typeof(object);
                    }
                    try
                    {
                        info = type.GetMethod(checkForVariable(Method).ToString(), paramTypes);
                    }
                    catch (AmbiguousMatchException)
                    {
                        // On an ambiguous match, the lookup falls back to the method name alone.
                        info = type.GetMethod(checkForVariable(Method).ToString());
                    }
                }

                if (!info.IsStatic)
                    methodObj = Activator.CreateInstance(type);
            }
            else
            {
                // With an Instance, the method is found by name only and Args take no part in the
                // choice.
                info = methodObj.GetType().GetMethod(checkForVariable(Method).ToString());
            }

            ParameterInfo[] pi = info.GetParameters();
            for (int i = 0; i < pi.Length; i++)
            {
                // Arguments are resolved again and converted to each parameter's type with
                // invariant format, so "2.5" becomes 2.5 for a double. Parameters beyond the given
                // arguments receive null.
                object arg = (methodArgsCount > i) ? checkForVariable(args[i].Trim()) : null;
                if (arg != null)
                    methodArgs[i] = TELVINIA.Utils.TypeConverter.ChangeType(arg, pi[i].ParameterType, NumberFormatInfo.InvariantInfo);
                else
                    methodArgs[i] = null;
            }
            // A parameterless method is invoked with null arguments.
            if (pi.Length == 0) methodArgs = null;
            object result = info.Invoke(methodObj, methodArgs);
            if (_resultVar != null)
                commandInfo.Engine.Variables[_resultVar] = result;
            return result;
        }

    }
}
