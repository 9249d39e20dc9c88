/*
 * Describes one command type and runs it from XML data. The constructor collects the type's
 * CommandAttribute names and maps script property names to reflected properties. Clone copies that
 * map into an instance with empty values, and AddSubCommand fills such a copy from XML attributes.
 * ProcessCommand creates the type, initializes it with this info, sets the converted values and
 * returns Execute's result.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System;
using TELVINIA.Utils;

namespace TELVINIA.XmlScriptEngine
{
  public class CommandInfo
  {
    private Engine _engine;
    private Type _type;
    private List<string> _names;
    private Dictionary<string, PropertyInfo> _propInfos;
    private List<CommandInfo> _subCommands;
    private string _innerContent;

    private IDictionary<string, string> _properties;
    
    /// <summary>
    /// Values of attributes in the engine namespace, keyed by local name; the parameterless
    /// ProcessCommand applies only Properties.
    /// </summary>
    private IDictionary<string, string> _engineProperties;

    /// <summary>
    /// Shares engine and type and copies names and property map, but starts with no values,
    /// subcommands or inner content.
    /// </summary>
    private CommandInfo(CommandInfo ci)
    {
      _engine = ci._engine;
      _type = ci._type;
      _names = new List<string>(ci._names);
      _propInfos = new Dictionary<string, PropertyInfo>(ci._propInfos);
      _subCommands = new List<CommandInfo>();
      _innerContent = "";
      _properties = new Dictionary<string, string>();
      _engineProperties = new Dictionary<string, string>();
    }

    public CommandInfo(Engine engine, Type type)
    {
      _engine = engine;
      _type = type;
      _names = new List<string>();
      _propInfos = new Dictionary<string, PropertyInfo>();
      _subCommands = new List<CommandInfo>();
      _properties = new Dictionary<string, string>();
      _engineProperties = new Dictionary<string, string>();
      _innerContent = "";


      // Get names
      bool autoDiscoverProperties = false;
      // One CommandAttribute with AutoDiscoverProperties set is enough to switch the whole type to
      // auto discovery.
      object[] attrs = type.GetCustomAttributes(typeof(CommandAttribute), false);
      if (attrs != null && attrs.Length > 0)
      {
        for (int i = 0; i < attrs.Length; i++)
        {
          CommandAttribute attr = (attrs[i] as CommandAttribute);

          _names.Add(attr.CommandName);

          if (attr.AutoDiscoverProperties)
          {
            autoDiscoverProperties = true;
          }
        }
      }

      // Get properties
      foreach (PropertyInfo pi in _cache.GetAllProperties(type))
      {
        if (autoDiscoverProperties)
        {
          _propInfos.Add(pi.Name, pi);
        }
        else
        {
          // Only attributed properties are mapped, once per attribute: DeleteFileCommand's
          // FileName gets the keys Src, Source, FileName and Path. A repeated key makes
          // Dictionary.Add throw.
          attrs = pi.GetCustomAttributes(typeof(CommandPropertyAttribute), false);
          if (attrs != null && attrs.Length > 0)
          {
            for (int i = 0; i < attrs.Length; i++)
            {
              CommandPropertyAttribute attr = (attrs[i] as CommandPropertyAttribute);
              if (String.IsNullOrEmpty(attr.PropertyName))
              {
                _propInfos.Add(pi.Name, pi);
              }
              else
              {
                _propInfos.Add(attr.PropertyName, pi);
              }
            }
          }

        }

      }

    }


    public List<string> Names
    {
      get { return _names; }
    }

    public Engine Engine
    {
      get { return _engine; }
    }

    public void AddSubCommand(CommandInfo commandInfo, XmlAttributeCollection properties, string innerContent)
    {
      // Cloned so the passed info keeps its own values.
      commandInfo = commandInfo.Clone();
      commandInfo.AddProperties(properties);
      commandInfo.InnerContent = innerContent;
      _subCommands.Add(commandInfo);
    }

    public CommandInfo[] SubCommands
    {
      get { return _subCommands.ToArray(); }
    }

    public string InnerContent
    {
      get { return _innerContent; }
      set { _innerContent = value; }
    }


    public IDictionary<string, string> Properties
    {
      get { return _properties; }
    }

    public IDictionary<string, string> EngineProperties
    {
      get { return _engineProperties; }
    }

    public void AddProperty(string name, string value)
    {
      // Adding an existing name makes Dictionary.Add throw ArgumentException.
      Properties.Add(name, value);
    }

    public void AddEngineProperty(string name, string value)
    {
      EngineProperties.Add(name, value);
    }


    public void AddProperties(XmlAttributeCollection properties)
    {
      // Add properties
      for (int i = 0; i <properties.Count; i++)
      {
        XmlAttribute attr = properties[i];
        // Engine-namespace attributes go to EngineProperties by local name; others go to
        // Properties by qualified name, prefix included.
        if (Engine.EngineNS.Equals(attr.NamespaceURI))
        {
          AddEngineProperty(attr.LocalName, attr.Value);
        }
        else
        {
          AddProperty(attr.Name, attr.Value);
        }
      }

    }

    public object ProcessCommand()
    {
      return ProcessCommand(Properties);
    }


    /// <summary>
    /// Each call creates a new instance, so the type needs a public parameterless constructor; a
    /// type not implementing IScriptCommandExecutor raises an exception.
    /// </summary>
    public object ProcessCommand(IDictionary<string, string> properties)
    {
      // Create command-instance
      IScriptCommandExecutor cmd = Activator.CreateInstance(_type) as IScriptCommandExecutor;

      if (cmd == null)
      {
        throw new Exception(string.Format("Unknown type \"{0}\"",  _type.FullName));
      }
      
      // Initialize runs before any value is set.
      cmd.Initialize(this);


      // Set properties
      object value;

      foreach (KeyValuePair<string, string> prop in properties)
      {
        string key = prop.Key;
        value = prop.Value;
        
        
        PropertyInfo p;
        // Keys without a mapped property are skipped silently.
        if (!_propInfos.TryGetValue(key, out p))
        {
          continue;
        }
        
        Type t = p.PropertyType;

        // Conversion is given invariant number formatting rather than the current culture's.
        value = TypeConverter.ChangeType(value, t, System.Globalization.NumberFormatInfo.InvariantInfo);

        p.SetValue(cmd, value, null);
      }


      return cmd.Execute();
    }
    
    public CommandInfo Clone()
    {
      return new CommandInfo(this);
    }

    /// <summary>
    /// Static and shared by all instances; used by the constructor to enumerate the type's
    /// properties.
    /// </summary>
    private static TELVINIA.Utils.Reflection.PropertyCache _cache = new TELVINIA.Utils.Reflection.PropertyCache();

  }
}
