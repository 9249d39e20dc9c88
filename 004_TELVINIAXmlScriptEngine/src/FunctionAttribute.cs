/*
 * Attribute holding an optional name, given to the constructor or Name; it stays null otherwise.
 */
using System;


namespace TELVINIA.XmlScriptEngine
{

  public class FunctionAttribute : Attribute
  {
    private string _name = null;
    
    public FunctionAttribute()
    {
    }

    public FunctionAttribute(string name)
    {
      _name = name;
    }


    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }


  }
}
