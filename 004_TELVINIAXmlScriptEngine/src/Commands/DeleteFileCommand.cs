/*
 * Script command that deletes one file or, when the path contains * or ?, every file matching the
 * pattern in its directory, ignoring each failure to delete.
 */
using System;
using System.IO;
using TELVINIA.Utils;

namespace TELVINIA.XmlScriptEngine.Commands
{
  [Command(CommandName = "File.Delete")]
  [Command(CommandName = "DeleteFile")]
  public class DeleteFileCommand : CommandBase
  {
    private string _fileName;

    /// <summary>
    /// Any of these four attribute names sets FileName.
    /// </summary>
    [CommandProperty(PropertyName="Src")]
    [CommandProperty(PropertyName="Source")]
    [CommandProperty(PropertyName = "FileName")]
    [CommandProperty(PropertyName = "Path")]
    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }


    #region ICommand Implementation

    protected override object executeInternal()
    {
      string fileName = processPath(base.checkForVariable(FileName).ToString());

      if (fileName.IndexOf("*") > -1 || fileName.IndexOf("?") > -1)
      {
        string dir = Path.GetDirectoryName( fileName );
        string search = Path.GetFileName(fileName);
        // Directory.GetFiles lies outside the try blocks, so a missing directory still raises an
        // exception.
        foreach (string name in Directory.GetFiles(dir, search))
        {
          try
          {
            File.Delete(name);
          }
          catch (Exception)
          {
            
          }
        }

      }
      else
      {
        try
        {
          File.Delete(fileName);
        }
        catch (Exception)
        {

        }
      }
      return null;
    }

    #endregion
  }
}
