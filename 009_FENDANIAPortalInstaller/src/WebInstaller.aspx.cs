/*
 * A web page that runs an installation step while the request is initialising, on a separate
 * thread, and waits for it to finish. Request values choose the step: run a named section of
 * Installation.config through the script engine, unzip a named archive inside the application
 * folder, only unzip Installation.zip, install it without unzipping, or do a full install.
 * Failures are appended to WebInstaller.err and rethrown on the request thread. The page registers
 * with the hosting environment so that a shutdown during the install calls Stop, which waits for
 * the worker thread.
 */
using TELVINIA.XmlScriptEngine;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;

namespace FENDANIA.Portal.Installer
{
    public class WebInstaller : Page, IRegisteredObject
    {
        /// <summary>
        /// These fields are shared by the request thread and the worker thread: the worker reads
        /// _context and writes _installError, and OnInit reads _installError after Join.
        /// </summary>
        Thread _installThread = null;
        HttpContext _context = null;
        Exception _installError = null;

        protected override void OnInit(EventArgs e)
        {
            try 
            {
                _context = this.Context;
                // This handler clears thread-abort errors so they are not reported as application
                // errors.
                _context.ApplicationInstance.Error += new EventHandler(applicationInstance_Error);

                // Registration comes before the thread starts, so a shutdown that begins
                // mid-install reaches Stop and waits for the thread.
                HostingEnvironment.RegisterObject(this);
                base.OnInit(e);

                _installThread = new Thread(doInstall);
                _installThread.Start();

                // Join blocks the request until the install ends, and makes the worker's write to
                // _installError visible here.
                _installThread.Join();
                // the install thread's failure is thrown on the request's thread (thrown on its own, it ends the process)
                if (_installError != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(_installError).Throw();
            }
            catch (ThreadAbortException)
            {
                _context.Server.ClearError();
            }
        }

        private void applicationInstance_Error(object sender, EventArgs e)
        {
            // Walks the whole exception chain, so an abort wrapped inside other exceptions is
            // cleared too.
            for (Exception exc = _context.Server.GetLastError(); 
                exc != null; exc = exc.InnerException)
            {
                if (exc is ThreadAbortException)
                {
                    _context.Server.ClearError();
                    break;
                }
            }
        }

        private void doInstall()
        {
            // A new thread has no HttpContext.Current, so the captured request context is set for
            // code on this thread that reads it.
            if (HttpContext.Current == null)
                HttpContext.Current = _context;

            try
            {
                string targetDir = this.MapPathSecure("~");

                Install install = new Install();
                // The checks run in this order, so the first match wins: with Exec=Setup and
                // UnzipOnly=1, only the Setup section runs.
                if(!string.IsNullOrEmpty(Request["Exec"]))
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(Path.Combine(targetDir, "Installation.config"));

                    Engine engine = new Engine();
                    engine.IsInHostingEnvironment = true;
                    engine.Variables.Add("TargetDir", targetDir);
                    engine.ProcessSection(doc, Request["Exec"]);
                }
                else if (!string.IsNullOrEmpty(Request["UnzipFile"]))
                {
                    var unzipFile = Request["UnzipFile"];
                    // "data" becomes "data.zip", while "Data.ZIP" is left unchanged because the
                    // check ignores case.
                    if (!unzipFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                        unzipFile += ".zip";
                    
                    // Throws if the name leads outside the root, for example "..\\other.zip".
                    var unzipPath = getPathInside(targetDir, unzipFile);

                    install.UnzipFile(unzipPath, targetDir);

                    // The archive is deleted only when DeleteAfter converts to true.
                    if (TELVINIA.Utils.Tools.StringToBool(Request["DeleteAfter"]))
                        File.Delete(unzipPath);
                }
                else if (Request["UnzipOnly"] == "1")
                {
                    install.UnzipFile(Path.Combine(targetDir, "Installation.zip"), targetDir);
                }
                else if (Request["NoUnzip"] == "1")
                {
                    install.DoInstallWithoutUnzip(Path.Combine(targetDir, "Installation.zip"), targetDir);
                }
                else
                {
                    // The optional app-data archive is unzipped first, and any failure in it is
                    // swallowed so the main install still runs.
                    if (File.Exists(Path.Combine(targetDir, "Installation_AppData.zip")))
                    {
                        try
                        {
                            install.UnzipFile(Path.Combine(targetDir, "Installation_AppData.zip"), targetDir);
                        }
                        catch
                        {
                        }
                    }

                    install.DoInstall(Path.Combine(targetDir, "Installation.zip"), targetDir);
                }
            }
            catch(ThreadAbortException)
            {
                HttpContext.Current.Server.ClearError();
            }
            catch (CommandException ce)
            {
                string errFile = HostingEnvironment.MapPath("~/WebInstaller.err");
                // Each write has its own try, so a failed log write does not stop the logging or
                // replace the original error.
                try
                {
                    File.AppendAllText(errFile,
                        string.Format("\n-------------------------\n{0}\nLine text: {1}\n--------\n{2}\n",
                            ce.Message, ce.SrcLineText, ce.StackTrace));
                }
                catch { }

                for (var ex = ce.InnerException; ex != null; ex = ex.InnerException)
                {
                    try
                    {
                        File.AppendAllText(errFile,
                            string.Format("\n--------Inner Exception:\n{0}\n--------\n{1}\n",
                                ex.Message, ex.StackTrace));
                    }
                    catch { }
                }

                _installError = ce;
            }
            catch (Exception ex)
            {
                _installError = ex;
                // Strips reflection wrappers so the log starts at the real error, while
                // _installError keeps the outer exception for rethrow.
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;

                var errFile = HostingEnvironment.MapPath("~/WebInstaller.err");
                for ( ; ex != null; ex = ex.InnerException)
                {
                    try
                    {
                        File.AppendAllText(errFile,
                            string.Format("\n-------------------------\n{0}\n--------\n{1}\n", 
                                ex.Message, ex.StackTrace));
                    }
                    catch { }
                }
            }
            finally
            {
                // Unregistering here means the hosting environment will not call Stop after the
                // install has ended, and the null field tells Stop there is nothing to wait for.
                HostingEnvironment.UnregisterObject(this);
                _installThread = null;
            }
        }

        private static string getPathInside(string baseDir, string relativePath)
        {
            string basePath = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling folder from passing the prefix test, so with
            // root C:\app, C:\app2\x.zip is rejected.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            // GetFullPath resolves ".." segments, and a rooted relativePath replaces the base in
            // Combine; the prefix check below catches both cases.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file must be located inside the application folder.", "relativePath");

            return fullPath;
        }

        /// <summary>
        /// Called by the hosting environment at shutdown. Both the first call and the immediate
        /// call wait for the install thread to finish.
        /// </summary>
        public void Stop(bool immediate)
        {
            // The barrier makes this read see the latest value of _installThread, which the worker
            // sets to null when it ends.
            Thread.MemoryBarrier();
            try
            {
                if (_installThread != null && _installThread.IsAlive)
                {
                    _installThread.Join();
                }
            }
            finally
            {
                // Unregistering tells the hosting environment that this object has finished
                // stopping.
                HostingEnvironment.UnregisterObject(this);
            }
        }
    }
}
