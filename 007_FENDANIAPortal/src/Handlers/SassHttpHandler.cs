/*
 * Compiles the Sass file at the requested path into CSS on every request, using DartSassHost on
 * the V8 engine, and writes it as text/css without a source map. A new compiler is created and
 * disposed for each request, while the engine factory is one static instance shared by all
 * requests. Compilation errors are logged and return 500 with the message as plain text. Other
 * exceptions are not caught here.
 */
using System.Web;
using DartSassHost;
using JavaScriptEngineSwitcher.Core;
using JavaScriptEngineSwitcher.V8;

namespace FENDANIA.Portal.Handlers
{
    public class SassHttpHandler : IHttpHandler
    {
        private static readonly IJsEngineFactory jsEngineFactory = new V8JsEngineFactory();

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string filePath = context.Server.MapPath(context.Request.Path);
            
            try
            {
                using (var sassCompiler = new SassCompiler(jsEngineFactory))
                {
                    var result = sassCompiler.CompileFile(filePath, outputFilePath: null, sourceMapRootPath: null,
                        new CompilationOptions { SourceMap = false });

                    context.Response.ContentType = "text/css";
                    context.Response.Write(result.CompiledContent);
                }
            }
            catch (SassCompilationException ex)
            {
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 500;
                context.Response.Write($"Error compiling SASS: {ex.Message}");
                PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "SassHttpHandler", null, $"Error compiling SASS: {ex.Message}");
            }
        }
    }
}
