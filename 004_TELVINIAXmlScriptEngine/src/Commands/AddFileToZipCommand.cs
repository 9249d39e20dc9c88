/*
 * Script command that adds files to a zip archive, opening the archive or creating it along with
 * its parent directory. A FileName containing * or ? is split into a directory and a pattern for
 * zipAll, which adds matching files and, with Recursive, descends into subdirectories. A plain
 * FileName is added only if it exists. Changes are written between BeginUpdate and CommitUpdate.
 */
using TELVINIA.Utils;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System;

namespace TELVINIA.XmlScriptEngine.Commands
{
  [Command(CommandName = "Zip.AddFile")]
  [Command(CommandName = "File.AddToZip")]
  [Command(CommandName = "AddFileToZip")]
  public class AddFileToZipCommand : CommandBase
  {
    private string _zipFileName;
    private string _fileName;
    /// <summary>
    /// Kept as text and read through the ignoreInaccessible property via Tools.StringToBool;
    /// defaults to "false".
    /// </summary>
    private string _ignoreInaccessible = "false";
    private bool _recursive;

    [CommandProperty(PropertyName = "ZipFile")]
    public string ZipFileName
    {
      get { return _zipFileName; }
      set { _zipFileName = value; }
    }

    [CommandProperty(PropertyName = "FileName")]
    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }
    
    [CommandProperty(PropertyName = "Recursive")]
    public bool Recursive
    {
      get { return _recursive; }
      set { _recursive = value; }
    }

    [CommandProperty(PropertyName = "IgnoreInaccessible")]
    public string IgnoreInaccessible
    {
      get { return _ignoreInaccessible; }
      set { _ignoreInaccessible = value; }
    }

    public bool ignoreInaccessible
    {
      get { return Tools.StringToBool( _ignoreInaccessible ); }
    }

    #region ICommand Implementation

    protected override object executeInternal()
    {
      string fileName = processPath(base.checkForVariable(FileName).ToString());

      string zipFileName = processPath(base.checkForVariable(ZipFileName).ToString());
      FileInfo fileInfo = new FileInfo(zipFileName);
      // check if the zip archiv exists, if not create a new one
      ZipFile zip;
      if (File.Exists( zipFileName ))
      {
        zip = new ZipFile( zipFileName );
      }
      else
      {
        if (!Directory.Exists(Path.GetDirectoryName(fileInfo.FullName)))
          Directory.CreateDirectory(Path.GetDirectoryName(fileInfo.FullName));
        zip = ZipFile.Create(zipFileName);
      }
      using (zip)
      {
        zip.BeginUpdate();
        if (fileName.IndexOfAny(new char[] { '*', '?' }) > -1)
        {
          string dirName = Path.GetDirectoryName(fileName);
          string searchPattern = Path.GetFileName(fileName);
          zipAll(zip, new DirectoryInfo(dirName), searchPattern, dirName);

        }
        else
        {
          // A missing file adds nothing and raises no error.
          if (File.Exists(fileName))
          {
            zip.Add(fileName);
          }

        }
        zip.CommitUpdate();
      }
      return null;
    }

    private void zipAll(ZipFile zipFile, DirectoryInfo source, string searchPattern, string root)
    {

      if (!source.Exists) return;

      // Entry names are full paths with the root prefix cut off: root C:\data and file
      // C:\data\sub\a.txt give \sub\a.txt. The root itself yields an empty name and gets no
      // directory entry.
      string entryName = source.FullName.Substring(root.Length);
      if (entryName.Length > 0)
        zipFile.AddDirectory(entryName);
      foreach (FileInfo file in source.GetFiles(searchPattern))
      {
        entryName = file.FullName.Substring(root.Length);
        try
        {
          zipFile.Add(file.FullName, entryName);
        }
        catch (Exception)
        {
          // A failing Add is rethrown unless IgnoreInaccessible converts to true, in which case
          // the file is skipped.
          if (!ignoreInaccessible) throw;
        }
      }
      if (!Recursive) return;
      // Every subdirectory is visited; the search pattern filters files only.
      foreach (DirectoryInfo dir in source.GetDirectories())
      {
        zipAll(zipFile, dir, searchPattern, root);
      }
    }

    #endregion
  }
}
