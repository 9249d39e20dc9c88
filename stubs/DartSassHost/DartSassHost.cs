// Stands in for DartSassHost (SassCompiler, CompilationOptions, CompilationResult, SassCompilationException)
// and JavaScriptEngineSwitcher (IJsEngineFactory, V8JsEngineFactory), which are not served. It holds only what
// FENDANIA.Portal.Handlers.SassHttpHandler and ScssHttpHandler call. There is no JavaScript engine here: each
// compile is handed to Debian's sassc (libsass), which reads .sass files as the indented syntax and the rest
// as SCSS; what sassc reports on a failed compile becomes a SassCompilationException.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace JavaScriptEngineSwitcher.Core
{
    /// <summary>The engine the compiler would run in; sassc needs none, so it only marks the choice.</summary>
    public interface IJsEngineFactory
    {
    }
}

namespace JavaScriptEngineSwitcher.V8
{
    public class V8JsEngineFactory : JavaScriptEngineSwitcher.Core.IJsEngineFactory
    {
    }
}

namespace DartSassHost
{
    public class CompilationOptions
    {
        /// <summary>Whether a source map is made; sassc then puts it inline in the CSS.</summary>
        public bool SourceMap { get; set; }
    }

    public class CompilationResult
    {
        public string CompiledContent { get; }

        public CompilationResult(string compiledContent)
        {
            CompiledContent = compiledContent;
        }
    }

    public class SassCompilationException : Exception
    {
        public SassCompilationException(string message) : base(message)
        {
        }
    }

    public class SassCompiler : IDisposable
    {
        public SassCompiler(JavaScriptEngineSwitcher.Core.IJsEngineFactory jsEngineFactory)
        {
            if (jsEngineFactory == null)
                throw new ArgumentNullException(nameof(jsEngineFactory));
        }

        /// <summary>
        /// Compiles the file to CSS (expanded style) with sassc. outputFilePath and sourceMapRootPath only name
        /// where the result would go; the CSS is returned, not written.
        /// </summary>
        public CompilationResult CompileFile(string inputPath, string outputFilePath = null, string sourceMapRootPath = null, CompilationOptions options = null)
        {
            if (!File.Exists(inputPath))
                throw new FileNotFoundException("File not found: " + inputPath, inputPath);

            string args = "--style expanded" + (options != null && options.SourceMap ? " --sourcemap=inline" : "") + " \"" + inputPath + "\"";
            var startInfo = new ProcessStartInfo("sassc", args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(inputPath))
            };
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                string css = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new SassCompilationException(error.Result.Trim());
                return new CompilationResult(css);
            }
        }

        /// <summary>Nothing to free: each compile is its own sassc process, ended when it returns.</summary>
        public void Dispose()
        {
        }
    }
}
