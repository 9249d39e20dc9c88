/*
 * Answers an AJAX request with a JSON object built from one or more data providers. The
 * ax_dataType value is looked up in configuration under "Ajax." plus that name. A configured
 * comma-separated list names several providers; otherwise the name itself is used. Each name
 * resolves to an IAjaxDataProvider, which fills a dictionary that is merged into one result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TELVINIA.Utils;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TELVINIA.Web;
using TELVINIA.Utils.Web;


namespace FENDANIA.Portal
{
	public class AjaxData : System.Web.UI.Page
	{
		#region init

		protected override void OnInit(EventArgs e)
		{
			// Initialization must run before configuration and entity definitions are read below.
			if ( PortalController.GetTicket() == null)
				PortalController.Initialization.Initialize();

			EnableViewState = false;

			string[] dataTypes = null;
			string dataType = Request["ax_dataType"];

			string dataKey = "Ajax." + dataType;
			string dataSource = PortalController.Configuration.GetConfigurationValue(dataKey);

			if (string.IsNullOrEmpty(dataSource))
			{
				dataTypes = new string[] { dataType };
			}
			else
			{
				// Example: "Goods.Price, Basket.Info" gives two names, each trimmed in the loop.
				dataTypes = dataSource.Split(',');
			}
			

			Dictionary<string, string> result = new Dictionary<string, string>();
			for (int i = 0; i < dataTypes.Length; i++)
			{
				string key = dataTypes[i].Trim();
				IAjaxDataProvider provider = null;
				if (key == "PutToBasket")
				{
					provider = Activator.CreateInstance(Type.GetType("FENDANIA.Shop.Ajax.PutToBasketAjaxProvider, FENDANIA.Shop")) as IAjaxDataProvider ;
				}
				else
				{
					EntityDefinition ed = PortalController.Entity.GetEntityDefinition(key);
					// Names with no entity definition are skipped.
					if (ed == null) continue;

					if (ed.RegisterAsService || ed.RegisterAsUserService)
					{
						// Service-registered entities answer through the container's instance;
						// others get a new instance.
						provider = PortalController.GetService(ed.EntityType) as IAjaxDataProvider;
					}
					else
					{
						provider = ed.GetNewInstance() as IAjaxDataProvider;
					}
				}
				if (provider == null)
				{
					continue;
				}
			
				Dictionary<string, string> data = new Dictionary<string,string>();
				provider.GetData(this, data);
				foreach (KeyValuePair<string, string> de in data)
				{
					string s_val = de.Value;
					// Empty or null values are left out of the JSON.
					if (!string.IsNullOrEmpty(s_val))
					{
						string s_key = de.Key;
						// An empty key falls back to the text after the name's first dot, so
						// "Shop.Basket" gives "Basket". Keys must be unique across providers,
						// because Add throws on a repeat.
						result.Add(string.IsNullOrEmpty(s_key)?key.Substring(key.IndexOf('.')+1) : s_key, s_val);
					}
					
				}				
			}

			string JSONValue = "";
            // With no entries the body is an empty string, not "{}".
            if (result.Count > 0)
    		{
				JsonSerializer json = new JsonSerializer();
                json.NullValueHandling = NullValueHandling.Ignore;
                using (StringWriter sw = new StringWriter())
				{
					using (JsonTextWriter jtw = new JsonTextWriter(sw))
					{
						jtw.QuoteName = true;
						json.Serialize(jtw, result);
					}
					JSONValue = sw.ToString();										
				}
			}




			Response.ContentType = "application/json";
			Response.Clear();
			Response.Write(JSONValue);
			// Skips the rest of the page pipeline, so no page markup follows the JSON.
			Context.ApplicationInstance.CompleteRequest();
			
		}

		#endregion

		public override void VerifyRenderingInServerForm(Control control)
		{
		}

    }

	
}
