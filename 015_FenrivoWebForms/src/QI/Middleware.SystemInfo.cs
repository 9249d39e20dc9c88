/*
 * Answers ISystemInfoService with a fixed version string.
 */
using CorePCL;
using System;
using System.Web;

namespace Fenrivo.WebForms.QI
{
    class SystemInfo : ISystemInfoService
    {
        public string Version
        {
            get
            {
                return "0.8";
            }
        }

        /// <summary>
        /// The flag is accepted and has no effect here.
        /// </summary>
        public void SetKeepScreenOn(bool enabled)
        {
        }
    }
}
