/*
 * Connects PayPal to the portal's online-payment pipeline. It builds the payment link for an
 * order, then checks IPN notifications and return replies against the stored order before saving
 * the new payment state. Settings are loaded lazily by initConfigData from the payment method
 * whose PaymentType is 0 and cached in _configData; most entry points load it first and treat null
 * as "not configured". Global event handlers refresh that cache after a payment-method sync and
 * give PayPal orders a fresh payment number before completion. The link embeds pn and id values in
 * PayPal's custom field, which processData later parses to find the order.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Payments;
using FENDANIA.Shop;
using FENDANIA.Shop.Controls;
using System.Collections.Generic;
using TELVINIA.Utils.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using FENDANIA.Portal.Security;

namespace FENDANIA.Portal.Payments.PayPal
{
	public class PayPalProvider: IOnlinePaymentProvider
	{
		/// <summary>
		/// Guards the one-time construction in initConfigData.
		/// </summary>
		private object _syncLock=new object();
		/// <summary>
		/// Payment method found by initConfigData; lets IsPayPalPayment(ic,u) answer without a
		/// database lookup when the IC/U pair matches.
		/// </summary>
		private IQIPaymentMethod _paymentMethod=null;

		private ConfigData _configData=null;


		public PayPalProvider()
		{
			// Handlers are registered per instance, so each constructed provider receives these
			// events.
			PortalController.Events.AddGlobalHandler<ISyncStatusChangedEvent>(HandleSyncFinishedEvent);
			PortalController.Events.AddGlobalHandler<IBeforeOrderCompletedEvent>(HandleBeforeOrderCompletedEvent);
		}

		void HandleSyncFinishedEvent(ISyncStatusChangedEvent eventArgs)
		{
			// Only a finished sync named PaymentMethods drops the cached settings; the reload
			// reads the payment method and its configuration as they now stand.
			if(eventArgs.ProcessStatus==ProcessStatus.Finished && "PaymentMethods".Equals(eventArgs.SyncName))
			{
				_configData=null;
				initConfigData();
			}
		}

		private void HandleBeforeOrderCompletedEvent(IBeforeOrderCompletedEvent appevent)
		{
			IQIOrder order=appevent.Order as IQIOrder;
			// Orders that are not IQIOrder or use another payment method keep their payment
			// number.
			if(order==null || !IsPayPalPayment(order))
				return;

			string newpn=ShopController.Order.CreatePaymentNumber();
			order["PaymentNumber"]=newpn;
		}


		#region IOnlinePaymentProvider Members


		public string GetSendOrderUrl(IQIOrder order)
		{
			// Item description comes from PayPal/Description, else OnLinePayment/Description, else
			// the built-in text.
			string itemName=PortalController.Configuration.GetConfigurationValue("PayPal","Description",PortalController.Configuration.GetConfigurationValue("OnLinePayment","Description","Platba na QIShopu"));
			string priceAttribute=PortalController.Configuration.GetConfigurationValue("OnlinePayment","PriceAttribute","FinalPriceInclVAT");
			decimal amount=EntityHelper.GetEntityProperty<decimal>(order,priceAttribute);

			// custom carries both keys: payment number 1234 and internal ID 56 give pn=1234|id=56,
			// which processData splits on the bar before stripping the three-character prefixes.
			// The locale is always en.
			string sendOrderUrl=GetSendOrderUrl(order.Currency,amount,itemName,order.PaymentNumber,string.Format("pn={0}|id={1}",order.PaymentNumber,order.InternalID),"en");
			return sendOrderUrl;
		}

		public Control CreatePaymentLinkControl(IQIOrder order, TokenInfo tokenInfo)
		{
			string url=GetSendOrderUrl(order);
			if(tokenInfo!=null)
			{
				string displayType=tokenInfo.GetPropertyValue("DisplayType");
				// DisplayType Link returns the bare URL as text, skipping the hyperlink and the
				// token's before/after HTML and attributes.
				if("Link".Equals(displayType,StringComparison.InvariantCultureIgnoreCase))
					return new LiteralControl(url);
			}

			HyperLink hl=new HyperLink();
			if(tokenInfo != null && tokenInfo.HasProperty("Text"))
				hl.Text=tokenInfo.GetPropertyValue("Text",true);
			else
				hl.Text=PortalController.Globalization.GetText("Text.PaymentLink","Přejít na platební bránu.");
			hl.NavigateUrl=url;

			Control cc=hl;
			if(tokenInfo!=null)
			{
				// May wrap the hyperlink in another control, so the attributes are set on whatever
				// control is returned.
				cc=CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo,hl);
				CommonTemplateTokenHandlers.SetControlAttributes(cc,tokenInfo);
			}

			return cc;
		}


		#endregion

		#region Public Methods (Alternatively these can be implemented directly in the interface implementation region

		public void CheckPaymentStatus(IQIOrder order)
		{
			// Consistent with SupportsStatusCheck, which is false.
			throw new NotSupportedException();
		}		

		public string GetSendOrderUrl(string currency_code, decimal amount, string item_name, string item_number, string custom, string locale)
		{

			initConfigData();
			// Null means no PaymentType 0 method was found; callers get null instead of a URL.
			if(_configData==null)
			{
				PortalController.Logging.LogItem(LogItemTypes.Error,"PayPal.HandleIPN",null,"PayPal is not configured properly",null);
				return null;
			}

			PayPal paypal=new PayPal(_configData);
			string resultUrl=paypal.GetSendOrderUrl(currency_code,amount,item_name,item_number,custom,locale);
			return resultUrl;

		}

		public PaymentStatus HandleIPN(HttpRequest request)
		{
			Dictionary<string,string> notUsed;
			return HandleIPN(request,out notUsed);
		}

		public PaymentStatus HandleIPN(HttpRequest request, out Dictionary<string,string> ipnData)
		{
			initConfigData();
			if(_configData==null)
			{
				// Logs the raw request body so the notification content is kept when settings are
				// missing.
				PortalController.Logging.LogItem(LogItemTypes.Error,"PayPal.HandleIPN",null,"PayPal is not configured properly. Request:\n" + Encoding.ASCII.GetString(request.BinaryRead(request.ContentLength)),null);
				ipnData = null;
				return PaymentStatus.Unknown;
			}

			PayPal paypal=new PayPal(_configData);
			// The PayPal helper fills ipnData from the request; processData then applies it to the
			// order, labelled IPN.
			paypal.HandleIPN(request, out ipnData);
			return processData(ipnData,"IPN");	

		}

		public bool IsGatewayReplay(out Control ctrl)
		{
			ctrl = null;
			HttpRequest request=HttpCallContext.Current.Request;

			if ("PayPalReplay".Equals(request.QueryString["act"]))
			{
				// A return from PayPal is answered with a PayPalPaymentReplay control bound to
				// this provider.
				ctrl=new PayPalPaymentReplay(this);
				return true;
			}

			if("PayPalIPN".Equals(request.QueryString["act"]))
			{
				Dictionary<string, string> vstup;
				// An IPN call is processed here and reported as handled with ctrl left null; its
				// payment status is discarded.
				this.HandleIPN(request, out vstup);
				return true;
			}


			return false;
		}

		public PaymentStatus HandleReplay(HttpRequest request)
		{
			Dictionary<string,string> notUsed;
			return HandleReplay(request,out notUsed);
		}

		public PaymentStatus HandleReplay(HttpRequest request, out Dictionary<string, string> replayData)
		{

			initConfigData();
			if(_configData==null)
			{
				PortalController.Logging.LogItem(LogItemTypes.Error,"PayPal.HandleReplay",null,"PayPal is not configured properly. Request:\n" + Encoding.ASCII.GetString(request.BinaryRead(request.ContentLength)),null);
				replayData=null;
				return PaymentStatus.Unknown;
			}

			PayPal paypal=new PayPal(_configData);

			PayPalReplyStatus success=paypal.ReceiveReply(request,out replayData);

			PaymentStatus paymentStatus=PaymentStatus.Unknown;
			// An INVALID reply leaves the status Unknown and only fills errorText; any other reply
			// status goes to processData.
			if(success==PayPalReplyStatus.INVALID)
			{
				if(replayData.ContainsKey("PayPalError"))
				{
					// The first seven characters of PayPalError are skipped to leave the error
					// number, so the value must be at least seven characters long.
					string errNum = replayData["PayPalError"].Substring(7);
					switch (errNum)
					{
						case "4020":
							// 4020 gets a message about an invalid PDT token; other numbers show
							// the raw PayPalError value.
							replayData["errorText"]=@"Chyba platby: Neplatný autorizační klíč (PDTToken).";
							break;
						default:
							replayData["errorText"]= replayData["PayPalError"];
							break;
					}
				}
				else
				{
					replayData["errorText"]="Neurčená chyba.";
				}
			}
			else
				paymentStatus=processData(replayData,"Replay");

			return paymentStatus;

		}

		#endregion




		/// <summary>
		/// Finds the order named in custom, checks the notification against it and saves the new
		/// payment state. When a check fails, it writes errorText into data and returns Unknown
		/// without saving. It reads custom, mc_gross, txn_id and payment_status from data; a
		/// missing key throws KeyNotFoundException when that step is reached.
		/// </summary>
		private PaymentStatus processData(Dictionary<string, string> data, string dataType)
		{

			PaymentStatus paymentStatus = PaymentStatus.Unknown;

			string[] customFields = data["custom"].Split('|');
			string paymentNumber = customFields[0].Substring(3);
			string entityICU=customFields[0];

			SqlEntityCondition cond;
			// With an id part, the order is found by InternalID; a custom value without a bar is
			// the older form, holding just the payment number as an integer.
			if(customFields.Length>1)
			{
				entityICU=customFields[1].Substring(3);
				cond=new SqlEntityCondition("InternalID",entityICU);
			}
			else
			{
				// Pro kompatibilitu s verzemi do 1.27.0
				cond=new SqlEntityCondition("PaymentNumber",Int32.Parse(customFields[0]));
			}

			IQIOrder order=null;
			// While a sync holds the order in PaymentProcessInProgress, the lookup repeats every
			// second with no retry limit. This call therefore blocks until the status changes or
			// the order disappears.
			while(true)
			{
				order = EntityHelper.GetEntity<IOrder>(cond) as IQIOrder;
				if(order!=null && order.ProcessStatus==OrderStatuses.PaymentProcessInProgress) // Aktualizace probiha v SyncThreadu, system ceka na uvolneni aktualizace, dalsi ceka 1s a zkousi nacist data znovu...
				{
					System.Threading.Thread.Sleep(1000);
				}
				else
					break;
			}

			if (order == null)
			{
				string txInfo=getXmlString(data, dataType);
				string message = string.Format("Order id: {0}, payment number: {1} not found. PayPal result returned:\n\n{2}",
					entityICU,paymentNumber,txInfo);
				data["errorText"]=message;

				return paymentStatus;
			}

			// Parsed with invariant culture, so 12.50 is twelve and a half, and decimal equality
			// treats 12.5 and 12.50 as equal in the price check.
			decimal mc_gross = decimal.Parse(data["mc_gross"], NumberFormatInfo.InvariantInfo);

			string businessUsrn=data.ContainsKey("business")?data["business"]:null;
			string receiverUsrn=data.ContainsKey("receiver_id")?data["receiver_id"]:null;

			// A transaction ID already stored on the order must match txn_id; an order without one
			// accepts any.
			if (order.PaymentTransactionID != null && !data["txn_id"].Equals(order.PaymentTransactionID))
			{
				string txInfo=getXmlString(data, dataType);
				string message = string.Format("Transaction ID doesn't match. PayPal result returned:\n\n{0}",txInfo);
				data["errorText"]=message;
				return paymentStatus;
			}
    
			// porovnej s daty v objednavce
			decimal itemPrice = EntityHelper.GetEntityProperty<decimal>(order,"FinalPriceInclVAT");

			// The receiver check runs only when business is present and passes if either business
			// or receiver_id equals the configured username, ignoring case. Payment number and
			// price must also match exactly.
			if (( !string.IsNullOrEmpty(businessUsrn) && ! string.Equals(_configData.PayPalUsername,businessUsrn,StringComparison.InvariantCultureIgnoreCase) && ! string.Equals(_configData.PayPalUsername,receiverUsrn,StringComparison.InvariantCultureIgnoreCase)) || 
				order.PaymentNumber != paymentNumber || 
				itemPrice != mc_gross)
			{
				string txInfo=getXmlString(data, dataType);
				string message = string.Format("Order and payment information do not match. Order number: {0}, Payment number: {1}. PayPal result returned:\n\n{2}",
					entityICU,paymentNumber, txInfo);
				data["errorText"]=message;
				return paymentStatus;
			}

			// compare order status
			string paymentExternalStatus=data["payment_status"];
			paymentStatus=getPaymentStatus(data);
			// A completed order is never changed: a later status other than completed is only
			// logged as a security item, and the new status is still returned.
			if(order.PaymentStatus==PaymentStatuses.Completed)
			{
				// payment status is already "completed"
				if(paymentStatus!=PaymentStatus.Completed)
				{
					string txInfo=getXmlString(data, dataType);
					string message = string.Format("Order number ({0}) is already in completed state, but new status came: ({1}, {2}). GPWebPay result returned:\n\n{3}",
						order.PaymentNumber, (int)paymentStatus, paymentStatus.ToString(), txInfo);
					PortalController.Logging.LogItem(LogItemTypes.Security,dataType,entityICU,message,null);
				}
				return paymentStatus;
			}
			
			// update order in db
			order["PaymentStatus"]=(int)paymentStatus;
			// A pending status also stores the reason, so pending_reason X gives Pending;X.
			if("pending".Equals(paymentExternalStatus,StringComparison.InvariantCultureIgnoreCase))
				order["PaymentExternalStatus"]=paymentExternalStatus+";"+data["pending_reason"];
			else
				order["PaymentExternalStatus"]=paymentExternalStatus;
			order["PaymentTransactionID"]=data["txn_id"];
			order["PaymentLog"]=setLogData(order.PaymentLog, data, dataType);
			order["PaymentStatusChangeDate"]=DateTime.Now;
			order["PaymentInstrument"]=(int)PaymentInstruments.Paypal;
			order["ProcessStatus"]=(int)OrderStatuses.JustAdded;
			order["SyncLastCallDate"]=null;
			
			EntityHelper.SaveEntity(order);

			return paymentStatus;

		}

		private PaymentStatus getPaymentStatus(Dictionary<string, string> data){
		
			// Compared in lower case; any other status, such as denied, maps to Incomplete.
			string payment_status = data["payment_status"].ToLowerInvariant();
			PaymentStatus paStatus  = PaymentStatus.Unknown;

			switch (payment_status)
			{
				case "completed":
					paStatus  = PaymentStatus.Completed;
					break;
				case "pending":  // Payment is pending. See pending_reason variable for more information.
					paStatus  = PaymentStatus.Pending;
					break;
				case "refunded":
					paStatus  = PaymentStatus.Refunded;
					break;
				default:
					paStatus  = PaymentStatus.Incomplete;
					break;
			}

			return paStatus;
		}


		private string setLogData(string log, Dictionary<string, string> data, string dataType)
		{
			if (data == null)
				data = new Dictionary<string, string>();

			if (HttpCallContext.Current != null)
			{
				HttpRequest request = HttpCallContext.Current.Request;
				if (request != null)
				{
					// The raw URL and, for POST, the form are added only for the log entry and
					// removed before returning, so the caller's dictionary ends unchanged.
					// Dictionary.Add throws if data already holds either key.
					data.Add("Request_RawUrl", request.RawUrl);

					if ("POST".Equals(request.HttpMethod))
						data.Add("Request_Form", request.Form.ToString());
				}
			}

			// The first entry creates the PayPalLog root. Later entries are inserted before the
			// last closing PayPalLog tag, so an existing log must contain that tag, or LastIndexOf
			// returns -1 and Insert throws.
			if (string.IsNullOrEmpty(log))
			{
				StringWriter stringWriter = new StringWriter();
				XmlTextWriter writer = new XmlTextWriter(stringWriter);
				writer.WriteStartElement("PayPalLog");
				
				writeDataItemToXml(writer , data, dataType);
				
				writer.WriteEndElement();
				writer.Flush();
				writer.Close();
				log = stringWriter.ToString();
			}
			else
			{
				string xmlStr = getXmlString(data,dataType);
				int index = log.LastIndexOf("</PayPalLog>", StringComparison.InvariantCulture);
				log = log.Insert(index, xmlStr);
			}

			data.Remove("Request_RawUrl");
			data.Remove("Request_Form");

			return log;
		}

		public bool IsPayPalPayment(IQIOrder order)
		{
			return IsPayPalPayment(order.PaymentMethodIC, order.PaymentMethodU);
		}

		public bool IsPayPalPayment(IQIPaymentService paymentService)
		{
			return IsPayPalPayment(paymentService.PaymentMethodIC, paymentService.PaymentMethodU);
		}

		public bool IsPayPalPayment(long ic, int u)
		{
			initConfigData();
			if(_configData==null)
				return false;

			if(_paymentMethod!=null && _paymentMethod.Equals(ic,u))
				return true;

			// Otherwise the method is loaded by IC and U and judged by its PaymentType.
			return IsPayPalPayment(PortalController.Entity.GetEntityByICU<IPaymentMethod>(ic, u));			
		}

		private bool IsPayPalPayment(IPaymentMethod paymentMethod)
		{
			if (paymentMethod == null)
				return false;

			// Only a boxed int 0 counts; null or another numeric type gives false.
			object val = paymentMethod["PaymentType"];
			return val is int && (int)val == 0;
		}

		private string getXmlString(Dictionary<string, string> data, string dataType)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writeDataItemToXml(writer , data, dataType);
			writer.Flush();
			writer.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Writes one Items element stamped with the date and, when given, the source type (IPN or
		/// Replay), holding one Item per dictionary entry with the key as its Name.
		/// </summary>
		private void writeDataItemToXml(XmlTextWriter writer, Dictionary<string, string> data, string itemType)
		{
			writer.WriteStartElement("Items");
			writer.WriteAttributeString("Date", DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			if(!string.IsNullOrEmpty(itemType))
				writer.WriteAttributeString("Type", itemType);
			foreach (KeyValuePair<string, string> item in data)
			{
				writer.WriteStartElement("Item");
				writer.WriteAttributeString("Name", item.Key);
				writer.WriteString(item.Value);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private void initConfigData()
		{
			// Double-checked locking: the outer test skips the lock once settings are loaded, and
			// the inner test stops a thread that waited for the lock from rebuilding them.
			if (_configData == null)
			{
				lock (_syncLock)
				{
					if (_configData == null)
					{
						_paymentMethod = EntityHelper.GetEntity<IPaymentMethod>("PaymentType", 0) as IQIPaymentMethod;
						// Without a PaymentType 0 method, _configData stays null and the next call
						// retries the lookup.
						if(_paymentMethod==null)
							return;

						bool isSandbox=Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("OnLinePayment","Sandbox","false"));
						ConfigData configData = new ConfigData(isSandbox);
						
						configData.LoadFromSerializedXmlString(_paymentMethod.PaymentConfiguration);
						// The gateway's address may be set (as GoPay's and GP webpay's are), e.g. to a stand-in.
						string submitUrl = PortalController.Configuration.GetConfigurationValue("PayPal", "Url") ?? PortalController.Configuration.GetConfigurationValue("PayPalUrl");
						if (!string.IsNullOrEmpty(submitUrl)) configData.PayPalSubmitUrl = submitUrl;

						string appRoot = PortalController.Configuration.GetConfigurationValue(null, "ApplicationRoot");
						if (string.IsNullOrEmpty(appRoot))
							appRoot = Utils.GetApplicationRoot();
						configData.ReturnUrl=appRoot + "PayPalReplay.aspx";

						string paypalIpnUrl=PortalController.Configuration.GetConfigurationValue(null,"PayPalIPNUrl");
						// IPN URL precedence: a full PayPalIPNUrl, then PayPalIPNAddress plus the
						// page name, then the application root plus the page name.
						if(string.IsNullOrEmpty(paypalIpnUrl))
						{
							string ipnAddress=PortalController.Configuration.GetConfigurationValue(null,"PayPalIPNAddress");
							if (!string.IsNullOrEmpty(ipnAddress))
							{
								configData.IPNUrl=ipnAddress + "PayPalIPN.aspx";
							}
							else
							{
								configData.IPNUrl=appRoot + "PayPalIPN.aspx";
							}
						}
						else
						{
							configData.IPNUrl=paypalIpnUrl;
						}

						// The token is first decrypted with AES; any exception switches to the RC6
						// decoder instead.
						try
						{
							AesQI aes=new AesQI();
							configData.PDTToken = aes.Decrypt(configData.PDTToken);
						}
						catch(Exception)
						{
							RC6_QI rc6=new RC6_QI(true);
							configData.PDTToken = rc6.DecodeQIText(configData.PDTToken);	
						}

						configData.LogFile=PortalController.Configuration.GetConfigurationValue("OnLinePayment","LogFile","");
						// Outside ASP.NET hosting, the path is kept as configured.
						if(HostingEnvironment.IsHosted && !string.IsNullOrEmpty(configData.LogFile))
							configData.LogFile=HostingEnvironment.MapPath(configData.LogFile);

						// The barrier makes the fully built object visible before the reference is
						// published, because the outer check reads _configData without the lock.
						System.Threading.Thread.MemoryBarrier();
						_configData=configData;
					}
				}
			}

		}


		#region IOnlinePaymentProvider Members

		public string ProviderName
		{
			get {return "PayPal";}
		}

		public bool SupportsStatusCheck
		{
			get {return false;}
		}

		public bool IsPaymentSelected(long paymentMethodIC, int paymentMethodU)
		{
			return IsPayPalPayment(paymentMethodIC, paymentMethodU);
		}

		public bool IsPaymentSelected(IPaymentMethod paymentMethod)
		{
			return IsPayPalPayment(paymentMethod);
		}

		#endregion
	}
}
