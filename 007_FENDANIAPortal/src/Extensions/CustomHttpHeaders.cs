/*
 * Adds configured HTTP headers to every page response. The constructor merges the system and then
 * the user configuration for this class's key into _headers and registers onPagePreRender
 * globally. That handler copies each pair into the page's response headers. Dispose removes the
 * handler again.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml;
using TELVINIA.Utils.Events;
using FENDANIA.Portal.Common.AppEvents;

namespace FENDANIA.Portal.Extensions
{
    public class CustomHttpHeaders : IDisposable
    {
        /// <summary>
        /// Maps header name to value after both configurations are merged; a user entry overrides
        /// or deletes the system entry of the same name.
        /// </summary>
        Dictionary<string, string> _headers = new Dictionary<string, string>();

        public CustomHttpHeaders()
        {
            initialize();
            PortalController.Events.AddGlobalHandler<IPagePreRenderEvent>(onPagePreRender);
        }

        private void onPagePreRender(IPagePreRenderEvent evnt)
        {
            if (_headers.Count > 0)
            {
                // Any exception while setting headers is swallowed, and headers after the failing
                // one are not written.
                try
                {
                    foreach (var x in _headers)
                    {
                        evnt.Page.Response.Headers[x.Key] = x.Value;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void initialize()
        {
            XmlElement systemConfig = PortalController.Configuration.GetConfigurationManager()?.GetConfiguration("FENDANIA.Portal.Extensions.CustomHttpHeaders") as XmlElement;
            // The user configuration is read only when the manager is a QIConfigurationManager;
            // otherwise it is null and skipped.
            XmlElement userConfig = (PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager)?.GetUserConfiguration("FENDANIA.Portal.Extensions.CustomHttpHeaders") as XmlElement;
            prepareConfig(systemConfig);
            prepareConfig(userConfig);
        }

        /// <summary>
        /// Expects a Headers child holding Header elements with a Name attribute. A Value attribute
        /// wins over inner text even when it is empty, so a user entry &lt;Header Name="X"
        /// Value=""/&gt; removes a system X header.
        /// </summary>
        private void prepareConfig(XmlElement config)
        {
            if (config != null)
            {
                var nl = config["Headers"].GetElementsByTagName("Header");
                for (int i = 0; i < nl.Count; i++)
                {
                    if (nl[i] is XmlElement node)
                    {
                        string name = node.GetAttribute("Name");
                        string value = node.HasAttribute("Value") ? node.GetAttribute("Value") : node.InnerText;
                        if (string.IsNullOrEmpty(value))
                        {
                            if (_headers.ContainsKey(name))
                            {
                                _headers.Remove(name);
                            }
                        }
                        else
                        {
                            _headers[name] = value;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            PortalController.Events.RemoveHandler<IPagePreRenderEvent>(onPagePreRender);
        }
    }
}
