/*
 * Compiles the SCSS file at the requested path into CSS on every request, using DartSassHost on
 * the V8 engine, and writes it as text/css without a source map. Each request gets its own
 * disposed compiler, while the static engine factory is shared. A SassCompilationException is
 * logged and answered with 500 and its message as plain text. Other exceptions propagate.
 */
using System.Web;
using DartSassHost;
using JavaScriptEngineSwitcher.Core;
using JavaScriptEngineSwitcher.V8;

namespace FENDANIA.Portal.Handlers
{
    public class ScssHttpHandler : IHttpHandler
    {
        private static readonly IJsEngineFactory jsEngineFactory = new V8JsEngineFactory();

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string filePath = context.Server.MapPath(context.Request.Path);
            
            try
            {
                using (var scssCompiler = new SassCompiler(jsEngineFactory))
                {
                    var result = scssCompiler.CompileFile(filePath, outputFilePath: null, sourceMapRootPath: null,
                        new CompilationOptions { SourceMap = false });

                    context.Response.ContentType = "text/css";
                    context.Response.Write(result.CompiledContent);
                }
            }
            catch (SassCompilationException ex)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 500;
                context.Response.Write($"Error compiling SCSS: {ex.Message}");
                PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "ScssHttpHandler", null, $"Error compiling SCSS: {ex.Message}");
            }
        }
    }
}
