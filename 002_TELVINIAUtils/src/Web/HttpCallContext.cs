/*
 * Supplies the current HttpContext even on threads where ASP.NET has none, by keeping a copy in
 * the thread-local named data slot "Context". The getter prefers the platform value and falls back
 * to the slot. Both setters write the slot and also try to set HttpContext.Current.
 */
using System;
using System.Threading;
using System.Web;

namespace TELVINIA.Utils.Web
{
    public static class HttpCallContext
    {
        private static LocalDataStoreSlot _slot = Thread.GetNamedDataSlot("Context");
        public static HttpContext Current
        {
            get
            {
                if (HttpContext.Current != null)
                    return HttpContext.Current;

                HttpContext context = null;
                try
                {
                    context = Thread.GetData(Thread.GetNamedDataSlot("Context")) as HttpContext;
                }
                catch (System.InvalidOperationException) { }

                return context;
            }
            set
            {
                // The setter assigns HttpContext.Current only when it is empty, and ignores a
                // SecurityException from doing so.
                Thread.SetData(Thread.GetNamedDataSlot("Context"), value);
                if (HttpContext.Current == null)
                {
                    try
                    {
                        HttpContext.Current = value;
                    }
                    catch (System.Security.SecurityException) { }
                }
            }
        }

        public static void SetContext(HttpContext context)
        {
            Thread.SetData(_slot, context);
            
            HttpContext.Current = context; 
        }
    }
}
