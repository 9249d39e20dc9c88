using System;
using System.Web;

namespace FENDANIA.Portal.HttpModules
{
    /// <summary>
    /// 提交状态信息
    /// </summary>
    public class UploadStatusEventArgs : EventArgs
    {
        /// <summary>
        /// 当前的 HTTP 上下文
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public HttpContext context { get; protected set; }
        /// <summary>
        /// 初始化提交状态信息类的新实例
        /// </summary>
        /// <param name="ctx">当前的 HTTP 上下文</param>
        public UploadStatusEventArgs(HttpContext ctx)
        {
            // ScriptIgnore leaves this context out when the arguments are serialized with
            // JavaScriptSerializer.
            context = ctx;
        }
    }
}
