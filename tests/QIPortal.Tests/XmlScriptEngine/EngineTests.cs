using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using TELVINIA.XmlScriptEngine;
using Xunit;

namespace QIPortal.Tests.XmlScriptEngine
{
	public class EngineTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "qiscript-" + Guid.NewGuid().ToString("N"));

		public EngineTests()
		{
			Directory.CreateDirectory(Path.Combine(_root, "src"));
			File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "new a");
			File.WriteAllText(Path.Combine(_root, "src", "b.txt"), "new b");
			Directory.CreateDirectory(Path.Combine(_root, "target"));
			File.WriteAllText(Path.Combine(_root, "target", "a.txt"), "old a");
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private object run(string script)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(script);
			Engine engine = new Engine();
			engine.SetVariable("Root", _root);
			return engine.Process(doc);
		}

		private string path(params string[] parts)
		{
			return Path.Combine(_root, Path.Combine(parts));
		}

		[Fact]
		public void InstallScriptCopiesZipsUnzipsWithBackupAndCallsMethods()
		{
			object result = run(@"<Script>
				<SetVar Name='Out'>out</SetVar>
				<Dir.Create DirName='${Root}/${Out}'/>
				<File.Copy Src='${Root}/src/a.txt' Dest='${Root}/${Out}/'/>
				<File.Copy Src='${Root}/src/missing.txt' Dest='${Root}/${Out}/'/>
				<File.Move Src='${Root}/${Out}/a.txt' Dest='${Root}/${Out}/moved.txt'/>
				<Zip.AddFile ZipFile='${Root}/pkg/package.zip' FileName='${Root}/src/*.txt'/>
				<File.Delete FileName='${Root}/src/b.txt'/>
				<Zip.Extract ZipFile='${Root}/pkg/package.zip' TargetDir='${Root}/target' BackupFileName='${Root}/backup/before.zip'/>
				<Dir.Move Src='${Root}/target' Dest='${Root}/installed'/>
				<ScriptSection Name='Check'>
					<ExecMethod Class='System.IO.File' Method='ReadAllText' Args='${Root}/installed/a.txt' ResultVar='Text'/>
				</ScriptSection>
				<CallSection Name='Check'/>
			</Script>");

			Assert.Equal("new a", result);
			Assert.Equal("new a", File.ReadAllText(path("out", "moved.txt")));
			Assert.False(File.Exists(path("out", "a.txt")));
			Assert.False(File.Exists(path("out", "missing.txt")));
			Assert.False(File.Exists(path("src", "b.txt")));
			Assert.Equal("new b", File.ReadAllText(path("installed", "b.txt")));
			Assert.False(Directory.Exists(path("target")));
			// The backup holds the file as it was before the package overwrote it, and only that one.
			using (ZipFile backup = new ZipFile(path("backup", "before.zip")))
			{
				Assert.Equal(1, backup.Count);
				ZipEntry entry = backup.GetEntry("a.txt");
				using (StreamReader r = new StreamReader(backup.GetInputStream(entry)))
					Assert.Equal("old a", r.ReadToEnd());
			}
		}

		[Fact]
		public void ResultsGoIntoVariablesAndVariablesExpandInText()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(@"<Script xmlns:e='urn:schemas-example-com:xmlscriptengine'>
				<SetVar Name='Name' Value='x'/>
				<ExecMethod Class='System.String' Method='Concat' Args='${Name},-,${Name}' e:SaveResult='${Joined}'/>
				<ExecMethod Class='System.Convert' Method='ToInt32' Args='7' ResultVar='Number'/>
			</Script>");
			Engine engine = new Engine();
			engine.Process(doc);
			Assert.Equal("x-x", engine.GetVariable("Joined"));
			Assert.Equal(7, engine.GetVariable("Number"));
		}

		[Fact]
		public void FailingCommandReportsItsElementUnlessIgnored()
		{
			Directory.CreateDirectory(path("full", "sub"));
			Directory.CreateDirectory(path("existing"));

			CommandException ex = Assert.Throws<CommandException>(() => run("<Script><Dir.Delete DirName='${Root}/full' Recursive='false'/></Script>"));
			Assert.IsAssignableFrom<IOException>(ex.InnerException);
			Assert.Contains("Dir.Delete", ex.SrcLineText);

			run(@"<Script>
				<Dir.Delete DirName='${Root}/full' Recursive='false' IgnoreException='true'/>
				<Dir.Move Src='${Root}/src' Dest='${Root}/existing' IgnoreDestExists='true' IgnoreError='false'/>
			</Script>");
			Assert.True(Directory.Exists(path("full", "sub")));
			// An existing destination folder is left alone, and so is the source.
			Assert.True(File.Exists(path("src", "a.txt")));
			Assert.Empty(Directory.GetFileSystemEntries(path("existing")));
		}
	}
}
