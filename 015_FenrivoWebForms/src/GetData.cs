/*
 * Serves the web client's data requests as an asynchronous ASP.NET handler. The route value
 * "DataType" selects one action, such as login, loading a form, saving data, favourites, signing,
 * QR images or attachments, and most actions hand the work to the per-session Controller. Results
 * are packed into a DataDTO and written back as JSON text. Posted IDs are decrypted before use,
 * and state-changing calls are guarded by CheckHeader, which compares a signed session value
 * issued by CreateSid. After each awaited call the code sets HttpContext.Current back to the
 * request context, because code that runs later in the same request reads it.
 */
using Fenrivo.WebForms.Common.DTO;
using Fenrivo.WebForms.QI;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using global::QI.DataModel;
using WebForm = Fenrivo.WebForms.Common.DataModel.Form;

namespace Fenrivo.WebForms
{
    /// <summary>
    /// Implementing IRequiresSessionState gives the handler read and write access to ASP.NET
    /// session state, which CreateSid and CheckHeader need for the session ID. The public portal
    /// methods let a hosting page drive the same Controller without going through a routed request.
    /// </summary>
    public class GetData : HttpTaskAsyncHandler, IRequiresSessionState
    {
        /// <summary>
        /// Registration keys that must carry a non-empty value when they appear in the posted list.
        /// A key that is absent from the list is not rejected by LoginRegistrationRequest.
        /// </summary>
        private readonly string[] _regRequiredFields = { "regSex", "regFirstName", "regSurname", "regPassword", "regMobile", "regEmail", "regContractNumber" };
        /// <summary>
        /// Maximum value length for each registration key. Keys not listed here, such as regSex or
        /// regLogin, have no length limit in LoginRegistrationRequest.
        /// </summary>
        private readonly Dictionary<string, int> _regSizes = new Dictionary<string, int>() { 
            { "regFirstName", 20 }, 
            { "regSurname", 30}, 
            { "regPassword", 150 }, 
            { "regMobile", 100 }, 
            { "regEmail", 50 }, 
            { "regPartnerName", 120 }, 
            { "regContractNumber", 30 } };

        public GetData()
        {
        }

        /// <summary>
        /// Switches the static Controller settings into portal mode. These are static and not per
        /// request, so the change affects every request until ResetRunningInPortal clears them
        /// again.
        /// </summary>
        public void SetRunningInPortal(string extAppId, string configFile, string urlWsIs)
        {
            // The context is saved and restored in finally, so a setter that touches
            // HttpContext.Current cannot leave the caller with a different context.
            HttpContext ctx = HttpContext.Current;
            try
            {
                Controller.RunningInPortal = true;
                Controller.ExtAppId = extAppId;
                Controller.ConfigFile = configFile;
                Controller.UrlWsIs = urlWsIs;
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        /// <summary>
        /// Stores the portal credentials on the current Controller and logs in at once. A failed
        /// login is raised as an AuthenticationException with the login error as its inner
        /// exception, so the caller learns right away that the credentials are wrong.
        /// </summary>
        public async Task SetCredentials(string portalLogin, string portalPwd)
        {
            HttpContext ctx = HttpContext.Current;
            try
            {
                Controller.Current.PortalLogin = portalLogin;
                Controller.Current.PortalPwd = portalPwd;
                var (success, error) = await LoginPortal();
                if (!success)
                    throw new AuthenticationException(string.Empty, error);
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        public void ResetRunningInPortal()
        {
            Controller.RunningInPortal = false;
            Controller.ExtAppId = null;
            Controller.ConfigFile = null;
            Controller.UrlWsIs = null;
        }

        /// <summary>
        /// Pass-through views of Controller state that a hosting page can read after
        /// SetRunningInPortal and SetCredentials.
        /// </summary>
        public bool RunningInPortal => Controller.RunningInPortal;

        /// <summary>
        /// True as soon as a non-empty portal login has been stored. The password and whether the
        /// login succeeded are not checked here.
        /// </summary>
        public bool CredentialsSet => !string.IsNullOrEmpty(Controller.Current.PortalLogin);

        public string SessionUserName => Controller.Current.SessionUserName;

        public string SessionPassword => Controller.Current.SessionPassword;

        public string SessionTicket => Controller.Current.SessionTicket;

        /// <summary>
        /// Synchronous entry point that blocks on the async version until the whole request has
        /// been handled.
        /// </summary>
        public override void ProcessRequest(HttpContext context)
        {
            ProcessRequestAsync(context).Wait();
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            // The request context is published through HttpContextAccessor first. It is then read
            // back so that a mismatch or a missing session can be logged before any action runs.
            HttpContextAccessor.HttpContext = context;
            HttpContext ctx = HttpContextAccessor.HttpContext;
            if (ctx != context)
                Controller.WriteToLog("ctx != context");
            if (ctx?.Session == null)
            {
                Controller.WriteToLog("HttpContextAccessor.HttpContext or session is null");
                // Falls back to the context passed in by ASP.NET when the accessor gives no
                // session. If that one has no session either, the case is only logged and
                // processing goes on.
                ctx = context;
                if (ctx?.Session == null)
                    Controller.WriteToLog("ProcessRequestAsync(HttpContext context) context or session is null");
            }
            try
            {
                DataDTO dto = null;
                // The action name comes from route data, so the route that maps to this handler
                // must define a DataType segment. An unknown or missing name matches no case, dto
                // stays null and the response body is empty.
                var dataType = ctx.Request.RequestContext.RouteData.Values["DataType"] as string;
                try
                {
                    // Every action works on the controller bound to this request's session.
                    // LastAccess is refreshed on each request, including failed ones.
                    var controller = Controller.GetCurrentController(ctx);
                    controller.LastAccess = DateTime.UtcNow;
                    string dspfid;
                    string fieldName;

                    switch (dataType)
                    {
                        case "Login":
                            {
                                // The body is a JSON array of strings, where index 0 is the login
                                // and index 1 is the password. On success the reply carries the
                                // user's favourites and a fresh SSID for later CheckHeader calls.
                                string posted;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = reader.ReadToEnd();
                                var loginData = JsonConvert.DeserializeObject<string[]>(posted);
                                var (success, error) = await controller.Login(loginData[0], loginData[1]);
                                // HttpContext.Current is restored before the favourites are
                                // loaded, because the await inside Login may resume without it.
                                HttpContext.Current = ctx;
                                if (success)
                                    dto = new DataDTO { 
                                        FavouriteItems = await controller.GetFavouriteItems(),
                                        SSID = CreateSid(ctx)
                                    };
                                else
                                    await HandleLoginError(error);
                            }
                            break;
                        case "LoginPortal":
                            {
                                // Logs in with the stored portal credentials and skips the step if
                                // the session is already logged in. A failure goes through
                                // HandleLoginError, which in portal mode tries the portal login
                                // once more.
                                var (success, error) = await LoginPortal();
                                if (success)
                                    dto = new DataDTO { 
                                        FavouriteItems = await controller.GetFavouriteItems()
                                    };
                                else {
                                    HttpContext.Current = ctx;
                                    await HandleLoginError(error);
                                }
                            }
                            break;
                        case "LoginNia":
                            {
                                // Returns the external login URL as plain data, and the client
                                // navigates there itself.
                                string redirectUrl = GetNiaLoginRedirectionUrl();
                                dto = new DataDTO { Data = redirectUrl };
                            }
                            break;
                        case "CheckLogin":
                            {
                                // Probes whether an account already has a password by logging in
                                // with an empty one. An error whose message contains "incorrect
                                // password" (in any case) is reported as the message PwdSet, and
                                // any other failure is rethrown. If the empty password is
                                // accepted, the session is logged out again, so no login is left
                                // behind.
                                string posted;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = reader.ReadToEnd();
                                var data = JsonConvert.DeserializeObject<string[]>(posted);
                                var (success, error) = await controller.Login(data[0], "");
                                if (!success)
                                {
                                    if (error.Message.IndexOf("incorrect password", StringComparison.InvariantCultureIgnoreCase) > -1)
                                        throw new Exception("PwdSet");
                                    else
                                        throw error;
                                }
                                else
                                    await controller.Logout(true);
                            }
                            break;
                        case "SetFirstPwd":
                            {
                                // The body is a JSON array holding the login and the new password.
                                // The password must first pass CheckPasswordComplexity.
                                string posted;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = reader.ReadToEnd();
                                var data = JsonConvert.DeserializeObject<string[]>(posted);
                                if (!CheckPasswordComplexity(data[1]))
                                    throw new FormValidationException("", "Heslo nesplňuje bezpečnostní požadavky.");
                                if (controller != null)
                                {
#pragma warning disable 618
                                    // Sends the login and the new password through the
                                    // registration call, with the login also passed as the user
                                    // name. It then logs in with the new password so that the
                                    // client receives an SSID. The registration result is
                                    // overwritten by the SSID reply, and a failed login is
                                    // rethrown.
                                    dto = await controller.LoginRegistrationRequest(data[0], "", null, null, null, data[0], data[1], null, null, null, null).ConfigureAwait(true);
#pragma warning restore 618
                                    HttpContext.Current = ctx;
                                    var (success, error) = await controller.Login(data[0], data[1]);
                                    HttpContext.Current = ctx;
                                    if (success)
                                        dto = new DataDTO { 
                                            SSID = CreateSid(ctx)
                                        };
                                    else
                                        throw error;
                                }
                            }
                            break;
                        case "Register":
                            {
                                // Registration is refused before the body is read when the
                                // configuration disables it. The SecurityException reaches the
                                // outer catch like any other error.
                                if (!controller.Config.RegistrationEnabled)
                                    throw new SecurityException("Registration not allowed.");
                                // The body is a JSON array of "key=value" strings, which
                                // LoginRegistrationRequest validates and parses.
                                string posted;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = reader.ReadToEnd();
                                var regInfo = JsonConvert.DeserializeObject<string[]>(posted);
                                dto = await LoginRegistrationRequest(regInfo);
                            }
                            break;
                        case "Logout":
                            {
                                // Logs out first, then builds an external logout URL only for
                                // sessions that logged in that way. The stored authentication and
                                // act-as token are cleared after the URL has been built, because
                                // building it needs the authentication result.
                                await Logout();
                                HttpContext.Current = ctx;
                                if (controller.NiaAuthentication != null)
                                {
                                    string redirectUrl = GetNiaLogoutRedirectionUrl();
                                    dto = new DataDTO { Data = redirectUrl };
                                    controller.NiaAuthentication = null;
                                    controller.NiaActAsToken = null;
                                }

                            }
                            break;
                        case "SessionState":
                            {
                                // Records the client's screen information when a body was posted.
                                // If the session is no longer logged in, HandleLoginError either
                                // logs in to the portal again or ends the response with 401.
                                QIDataDTO result = ParsePostedContent(ctx);
                                if (result != null)
                                    controller.ClientScreen = result.Screen;
                                if (!controller.IsLogged())
                                    await HandleLoginError(null);
                                dto = new DataDTO
                                {
                                    SSID = CreateSid(ctx),
                                    LoginType = controller.NiaAuthentication == null ? null : "nia"
                                };
                            }
                            break;
                        case "MainMenu":
                            dto = await GetMainMenu(ctx);
                            break;
                        case "GetTexts":
                            {
                                // Returns the localisation texts and System* settings in one
                                // dictionary, together with a new SSID.
                                var kv = GetTexts(ctx);
                                dto = new DataDTO { Texts = kv, SSID = CreateSid(ctx) };
                            }
                            break;
                        case "GetRegApprovalText":
                            {
                                var text = "";
                                // A user_ file takes precedence over the default approval page.
                                // Only the text between <body> and </body> is returned. For
                                // example, "<html><body>Terms</body></html>" yields "Terms",
                                // because the start index skips the six characters of "<body>".
                                string fname = HostingEnvironment.MapPath("~/user_RegisterApproval.htm");
                                if (!File.Exists(fname))
                                    fname = HostingEnvironment.MapPath("~/RegisterApproval.htm");
                                if (File.Exists(fname))
                                {
                                    text = File.ReadAllText(fname);
                                    int i = text.IndexOf("<body>", StringComparison.InvariantCultureIgnoreCase);
                                    if (i > -1)
                                    {
                                        int j = text.IndexOf("</body>", i, StringComparison.InvariantCultureIgnoreCase);
                                        text = text.Substring(i + 6, j - i - 6);
                                    }
                                }
                                dto = new DataDTO { Data = text, SSID = CreateSid(ctx) };
                            }
                            break;
                        case "GetForm":
                            {
                                // CheckHeader throws before any form is loaded when the session
                                // value in the request does not match.
                                CheckHeader(ctx);
                                string pfpfid = ctx.GetRequestValue("PFPFID") ?? string.Empty;
                                // A non-empty PFPFID that decrypts to nothing is treated as
                                // tampering and fails with an AuthenticationException. An empty
                                // PFPFID passes through as empty. The decrypted value "0,0" stands
                                // for the main menu.
                                string decryptedPfpfid = Decrypt(pfpfid);
                                if (decryptedPfpfid == null && !string.IsNullOrEmpty(pfpfid))
                                    throw new AuthenticationException();
                                if ("0,0".Equals(decryptedPfpfid))
                                    dto = await GetMainMenu(ctx);
                                else
                                {
                                    // A MasterID of "0,0" is turned into null, so the form opens
                                    // without a master record.
                                    string masterid = ParseMasterID(ctx.GetRequestValue("MasterID"));
                                    if (masterid == "0,0")
                                        masterid = null;
                                    string filter = ctx.GetRequestValue("Filter");
                                    dto = await GetForm(ctx, decryptedPfpfid, masterid, filter);
                                }
                            }
                            break;
                        case "GetFormData":
                            {
                                CheckHeader(ctx);
                                // Unlike GetForm, a PFPFID that fails to decrypt is passed on as
                                // null here instead of being rejected.
                                string pfpfid = Decrypt(ctx.GetRequestValue("PFPFID"));
                                string masterid = ParseMasterID(ctx.GetRequestValue("MasterID"));
                                string filter = ctx.GetRequestValue("Filter");
                                // Only the part of the filter before the last '=' is encrypted.
                                // For example, "XYZ=5" becomes Decrypt("XYZ") + "=5". A filter
                                // with no '=' is passed on unchanged.
                                int indexOf = filter?.LastIndexOf('=') ?? -1;
                                if (indexOf > -1)
                                    filter = Decrypt(filter.Substring(0, indexOf)) + filter.Substring(indexOf);
                                Form form = await controller.GetFormData(pfpfid, masterid, filter).ConfigureAwait(true);
                                HttpContext.Current = ctx;
                                if (form != null)
                                {
                                    WebForm frm = Converters.CreateWebForm(form);
                                    dto = new DataDTO { 
                                        Type = "form", 
                                        FormData = frm, 
                                        SSID = CreateSid(ctx)
                                    };
                                }
                            }
                            break;
                        case "GetSelectFunction":
                            {
                                // Reads the data filter, dataset ID and field name from the named
                                // DTOParams. Any of them may be null when the parameter is
                                // missing.
                                QIDataDTO qiDto = ParsePostedContent(ctx);
                                if (qiDto != null)
                                {
                                    string dataFilter = qiDto.DTOParams?.FirstOrDefault(x => x.Name == "DataFilter")?.Value;
                                    dspfid = qiDto.DTOParams?.FirstOrDefault(x => x.Name == "DSPFID")?.Value;
                                    dspfid = Decrypt(dspfid);
                                    fieldName = qiDto.DTOParams?.FirstOrDefault(x => x.Name == "FieldName")?.Value;
                                    Form form = await controller.GetSelectFunctionAsync(dspfid, fieldName, qiDto.FormData, qiDto.Record, dataFilter);
                                    HttpContext.Current = ctx;
                                    // Novy zaznam neimplicitni -> pokud je vybrana prazdna hodnota, specifikace se nevraci...
                                    if (form == null && qiDto.Record != null && qiDto.Record.RecNo == -1)
                                    {
                                        form = await controller.GetSelectFunctionAsync(dspfid, fieldName, qiDto.FormData, null, dataFilter);
                                        HttpContext.Current = ctx;
                                    }
                                    if (form != null)
                                    {
                                        // The select-function result carries data but no layout.
                                        // The full definition is therefore loaded by its decrypted
                                        // PFID, and the returned data modules are merged into it
                                        // before conversion. IsF4 tells the client to show the
                                        // form as a selection dialog.
                                        Form frm = await controller.GetFormDefinition(Decrypt(form.PFID), null, null);
                                        HttpContext.Current = ctx;
                                        FormHelper.MergeDataModules(frm.DataModule, form.DataModule);
#pragma warning disable 618 //due to inner use of obsolete members
                                        WebForm webForm = Converters.CreateWebForm(frm);
#pragma warning restore 618
                                        webForm.IsF4 = true;
                                        dto = new DataDTO { Type = "form", FormData = webForm, SSID = CreateSid(ctx) };
                                    }
                                }
                            }
                            break;
                        case "ExecuteSelectFunction":
                            {
                                // Both dataset IDs in SelectionParams are passed through Decrypt
                                // once more here, in addition to the decryption that
                                // ParsePostedContent may already have done.
                                CheckHeader(ctx);
                                QIDataDTO qiDto = ParsePostedContent(ctx);
                                if (qiDto != null)
                                {
                                    SelectionParams p = qiDto.SelectionParams;
                                    Form form = await controller.ExecuteSelectFunctionAsync(Decrypt(p.DSPFID), p.FieldName, p.DataForm, p.SelectionForm, Decrypt(p.CurrentDSPFID), p.CurrentRecord, p.OriginalRecord);
                                    HttpContext.Current = ctx;
                                    if (form != null)
                                    {
#pragma warning disable 618 //due to inner use of obsolete members
                                        WebForm webForm = Converters.CreateWebForm(form);
#pragma warning restore 618
                                        dto = new DataDTO { Type = "ExecuteSelectFunctionResult", FormData = webForm, SSID = CreateSid(ctx) };
                                    }
                                }
                            }
                            break;
                        case "ExecuteFunction":
                            {
                                CheckHeader(ctx);
                                QIDataDTO qiDto = ParsePostedContent(ctx);
                                if (qiDto != null)
                                {
                                    // Unlike ExecuteSelectFunction, the IDs are passed on exactly
                                    // as ParsePostedContent left them, without a further Decrypt.
                                    SelectionParams p = qiDto.SelectionParams;
                                    Form form = await controller.ExecuteFunctionAsync(p.PFPFID, p.DataForm, p.DSPFID, p.CurrentRecord);
                                    HttpContext.Current = ctx;
                                    if (form != null)
                                    {
#pragma warning disable 618 //due to inner use of obsolete members
                                        WebForm webForm = Converters.CreateWebForm(form);
#pragma warning restore 618
                                        dto = new DataDTO { Type = "ExecuteFunctionResult", FormData = webForm, SSID = CreateSid(ctx) };
                                    }
                                }
                            }
                            break;
                        case "SetData":
                            {
                                CheckHeader(ctx);
                                QIDataDTO qiDto = ParsePostedContent(ctx);
                                if (qiDto != null)
                                {
                                    // The SetData and ProcessData replies carry no SSID, so the
                                    // client keeps the value it already holds.
                                    Form form = await controller.SetData(qiDto.FormData);
                                    HttpContext.Current = ctx;
                                    if (form != null)
                                    {
#pragma warning disable 618 //due to inner use of obsolete members
                                        WebForm webForm = Converters.CreateWebForm(form);
#pragma warning restore 618
                                        dto = new DataDTO { Type = "SetDataResult", FormData = webForm };
                                    }
                                }
                            }
                            break;
                        case "ProcessData":
                            {
                                CheckHeader(ctx);
                                QIDataDTO result = ParsePostedContent(ctx);
                                if (result != null)
                                {
                                    Form form = await controller.ProcessData(result.FormData);
                                    HttpContext.Current = ctx;
                                    if (form != null)
                                    {
#pragma warning disable 618 //due to inner use of obsolete members
                                        WebForm webForm = Converters.CreateWebForm(form);
#pragma warning restore 618
                                        dto = new DataDTO { Type = "ProcessDataResult", FormData = webForm };
                                    }
                                }
                            }
                            break;
                        case "GetFavouriteItems":
                            {
                                // HttpContext.Current is restored after each favourites call,
                                // since a later step or the final response writing may read it.
                                var items = await controller.GetFavouriteItems();
                                HttpContext.Current = ctx;
                                dto = new DataDTO { Type = "GetFavouriteItemsResult", FavouriteItems = items };
                            }
                            break;
                        case "SetFavouriteItems":
                            {
                                QIDataDTO result = ParsePostedContent(ctx);
                                if (result?.FavouriteItems != null)
                                {
                                    controller.SetFavouriteItems(result.FavouriteItems);
                                    HttpContext.Current = ctx;
                                }
                            }
                            break;
                        case "AddFavouriteItem":
                            {
                                QIDataDTO result = ParsePostedContent(ctx);
                                // Only the first item of the posted list is added or removed.
                                // Further items are ignored.
                                if (result?.FavouriteItems != null && result.FavouriteItems.Count > 0)
                                {
                                    await controller.AddFavouriteItem(result.FavouriteItems[0]);
                                    HttpContext.Current = ctx;
                                }
                            }
                            break;
                        case "RemoveFavouriteItem":
                            {
                                QIDataDTO result = ParsePostedContent(ctx);
                                if (result?.FavouriteItems != null && result.FavouriteItems.Count > 0)
                                {
                                    await controller.RemoveFavouriteItem(result.FavouriteItems[0]);
                                    HttpContext.Current = ctx;
                                }
                            }
                            break;
                        case "GetTemplate":
                            {
                                // A missing Name becomes an empty string, so GetTemplate looks for
                                // "user_.htm" and ".htm". If neither exists, the reply is an empty
                                // DataDTO.
                                string templateName = ctx.GetRequestValue("Name") ?? string.Empty;
                                dto = new DataDTO();
                                await GetTemplate(templateName, dto);
                            }
                            break;
                        case "GetQrCode":
                            {
                                string qrString = null;
                                CheckHeader(ctx);
                                QIDataDTO result = ParsePostedContent(ctx);
                                // The text comes from the posted Data when it is a string, and
                                // otherwise from the qrText request value. A non-string Data value
                                // gives null and no image.
                                if (result?.Data != null)
                                {
                                    qrString = result?.Data as string;
                                }
                                else
                                    qrString = ctx.GetRequestValue("qrText");
                                if (!string.IsNullOrEmpty(qrString))
                                {
                                    QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                                    // Uses error correction level Q and forces UTF-8 encoding of
                                    // the text. GetGraphic(10) draws each module as 10×10 pixels.
                                    QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrString, QRCoder.QRCodeGenerator.ECCLevel.Q, true);
                                    QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                                    Bitmap qrCodeImage = qrCode.GetGraphic(10);
                                    ctx.Response.ContentType = "image/png";
                                    // The PNG is written straight to the response stream. dto
                                    // stays null, so WriteDtoToResponse adds nothing after the
                                    // image.
                                    qrCodeImage.Save(ctx.Response.OutputStream, ImageFormat.Png);
                                }
                                break;
                            }
                        case "GetDataToSign":
                            {
                                string posted = null;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = await reader.ReadToEndAsync();
                                string token = JsonConvert.DeserializeObject<string[]>(posted)[0];
                                if (!string.IsNullOrEmpty(token))
                                {
                                    string url = controller.Config.Server;
                                    url = url.Split('?')[0] + token;
                                    using (HttpClient client = new HttpClient())
                                    {
                                        client.Timeout = TimeSpan.FromMinutes(2);
                                        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("WebFormsClient", "1.0"));
                                        var response = await client.GetAsync(url);
                                        string mime = response.Content.Headers.ContentType?.MediaType ?? "";
                                        // The dspfid and fieldName variables are reused here to
                                        // hold the returned content and its file name. They become
                                        // the first and third elements of the reply.
                                        fieldName = response.Content.Headers.ContentDisposition.FileName;
                                        dspfid = "";
                                        string hash;

                                        // A server that answers with application/sha-256 supplies
                                        // the hash itself as text. In that case no content is
                                        // returned to the client and the first element of the
                                        // reply stays empty.
                                        if ("application/sha-256".Equals(mime, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            hash = await response.Content.ReadAsStringAsync();
                                        }
                                        else
                                        {
                                            System.Security.Cryptography.HashAlgorithm hashAlgoritm;
                                            // Sessions that logged in through the external Nia
                                            // path are hashed with SHA-256, and all others with
                                            // SHA-512. The hash must match the algorithm that the
                                            // signing step expects.
                                            if (controller.NiaAuthentication == null)
                                                hashAlgoritm = new System.Security.Cryptography.SHA512Managed();
                                            else
                                                hashAlgoritm = new System.Security.Cryptography.SHA256Managed();
                                            if (mime.StartsWith("text/", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // Text content is hashed as a string. Binary content
                                                // is sent to the client as Base64 but hashed over
                                                // its raw bytes, so the client must not hash the
                                                // Base64 text.
                                                dspfid = await response.Content.ReadAsStringAsync();
                                                hash = DataSignature.GetHash(dspfid, hashAlgoritm).ToHexString();
                                            }
                                            else
                                            {
                                                byte[] data = await response.Content.ReadAsByteArrayAsync();
                                                dspfid = Convert.ToBase64String(data);
                                                hash = DataSignature.GetHash(data, hashAlgoritm).ToHexString();
                                            }
                                        }
                                        dto = new DataDTO { Data = new string[] { dspfid, hash, fieldName } };
                                    }
                                }
                                break;
                            }

                        case "ProcessSignedData":
                            {
                                string posted = null;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = await reader.ReadToEndAsync();

                                var deserialized = JsonConvert.DeserializeObject<SignatureDto>(posted);
                                // The signature is checked against the ASCII bytes of the hex hash
                                // string, not against the original data. It is verified with the
                                // public certificate sent by the client. Only a valid signature is
                                // turned into XML and posted to the server.
                                if (DataSignature.VerifySignature(Encoding.ASCII.GetBytes(deserialized.hash), Convert.FromBase64String(deserialized.signature), Convert.FromBase64String(deserialized.publicCert)))
                                {
                                    string xmlSignature = DataSignature.GetSignedDataString(deserialized);
                                    dto = await SetSignedData(deserialized.token, xmlSignature);
                                }
                                else
                                    throw new Exception("Data se nepodařilo na serveru ověřit.");
                                break;
                            }
                        case "ProcessSignedDataNia":
                            {
                                string posted = null;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                    posted = await reader.ReadToEndAsync();
                                // No signature is checked here. The XML is built from the posted
                                // result and the session's Nia authentication result.
                                var deserialized = JsonConvert.DeserializeObject<NiaSignatureDto>(posted);
                                dto = await ProcessSignedDataNia(deserialized);
                                break;
                            }
                        case "GetDataByToken":
                            {
                                CheckHeader(ctx);
                                string token = ctx.GetRequestValue("Token");
                                string b = ctx.GetRequestValue("IsHtml");
                                // IsHtml accepts "1" or "true" in any case. Any other value
                                // returns the page as fetched.
                                bool isHtml = "1".Equals(b) || "true".Equals(b, StringComparison.InvariantCultureIgnoreCase);
                                string url = controller.Config.Server;
                                // The session ticket is added as a sessionID query parameter, so
                                // the token is expected to end inside a query string.
                                url = url.Split('?')[0] + token + "&sessionID=" + controller.SessionTicket;

                                using (HttpClient client = new HttpClient())
                                {
                                    client.Timeout = TimeSpan.FromMinutes(2);
                                    string data = await client.GetStringAsync(url);
                                    if (isHtml)
                                    {
                                        // Keeps only the body content. It starts after the '>'
                                        // that closes the opening body tag and ends before the
                                        // last "</body". For example, "<body class=a>Hi</body>"
                                        // gives "Hi".
                                        int start = data.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);
                                        int end = data.IndexOf(">", start, StringComparison.Ordinal);
                                        int end2 = data.LastIndexOf("</body", StringComparison.InvariantCultureIgnoreCase);
                                        data = data.Substring(end + 1, end2 - end - 1);
                                    }
                                    dto = new DataDTO { Data = data };
                                }
                            }
                            break;

                        case "GetAttachmentKey":
                            {
                                string fileName = ctx.GetRequestValue("FileName");
                                // The key is built from a new GUID, the current tick count and the
                                // extension of the supplied file name. Only the extension of the
                                // client's name is used.
                                dto = new DataDTO { Data =  controller.AttachmentManager.CreateKey(Guid.NewGuid().ToString(), DateTime.Now.Ticks.ToString(), Path.GetExtension(fileName)) };
                            }
                            break;

                        case "UploadAttachment":
                            {
                                // Every uploaded file is stored under the one key from the form
                                // field fileName. The local copy is deleted only when
                                // UploadAttachment reports success.
                                foreach(string f in ctx.Request.Files)
                                {
                                    var file = ctx.Request.Files[f];
                                    string Key = ctx.Request.Form["fileName"];
                                    await controller.AttachmentManager.AddAttachmentByKey(file.InputStream, Key);
                                    if (await controller.AttachmentManager.UploadAttachment(Key))
                                        await controller.AttachmentManager.DeleteAttachment(Key);
                                }
                            }
                            break;
                    }
                    // Runs for every successful action. A null dto leaves the body empty, which is
                    // how actions without a reply and the QR image response are finished.
                    WriteDtoToResponse(ctx, dto);
                }
                catch (Exception ex)
                {
                    // Every failure is logged and then reported. CheckHeader's 400 is sent with an
                    // empty body, while other errors are serialised as an "exception" DTO.
                    Controller.WriteToLog(ex);
                    WriteExceptionToResponse(ctx, ex);
                }
            }
            finally
            {
                // Restores the context for whatever ASP.NET runs after the handler, whichever path
                // the request took.
                HttpContext.Current = ctx;
            }
        }

        private async Task<DataDTO> ProcessSignedDataNia(NiaSignatureDto deserialized)
        {
            // The session's Nia authentication is cast to NiaAuthResult. If it is another type or
            // missing, the cast gives null for the signing helper.
            string xmlSignature = DataSignature.GetSignedDataStringNia(deserialized, Controller.Current.NiaAuthentication as Dingo.Authentication.Nia.NiaAuthResult);
            return await SetSignedData(deserialized.token, xmlSignature);
        }

        /// <summary>
        /// Posts the signed XML back to the server URL built from the token, in the same way as
        /// GetDataToSign.
        /// </summary>
        private static async Task<DataDTO> SetSignedData(string token, string xmlSignature)
        {
            string url = Controller.Current.Config.Server;
            url = url.Split('?')[0] + token;
            var content = new StringContent($"signatureXml=" + WebUtility.UrlEncode(xmlSignature), null, "application/x-www-form-urlencoded");
            // Clearing CharSet keeps a charset parameter out of the Content-Type header, leaving
            // plain application/x-www-form-urlencoded.
            content.Headers.ContentType.CharSet = "";
            HttpResponseMessage response;
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(2);
                response = await client.PostAsync(url, content);
            }
            // The body is read after the client has been disposed. On success the XML itself is
            // returned, and on failure the body text (or the reason phrase when it is null)
            // becomes the exception message.
            string txt = await response.Content.ReadAsStringAsync();
            DataDTO dto = null;
            if (response.IsSuccessStatusCode)
            {
                dto = new DataDTO { Data = xmlSignature };
            }
            else
                throw new Exception(txt ?? response.ReasonPhrase);
            return dto;
        }

        /// <summary>
        /// Carries an exception's type name and message in private fields.
        /// </summary>
        [Serializable]
        private class ExceptionInfo
        {
            string ClassNeme;
            string Message;
            public ExceptionInfo(Exception ex)
            {
                ClassNeme = ex.GetType().ToString();
                Message = ex.Message;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetNiaLoginRedirectionUrl()
        {
            InitializeNia();
            // Passes "WFDebug" in debug configuration and "WF" otherwise, together with the fixed
            // value "0_0".
            return Dingo.Authentication.Nia.Nia.GetLoginRedirectionUrl(Controller.Current.Config.Debug ? "WFDebug" : "WF", "0_0", false);
        }

        private static string GetNiaLogoutRedirectionUrl()
        {
            InitializeNia();
            // The logout URL is built from the session's stored Nia result, so it must be read
            // before Logout clears it.
            return Dingo.Authentication.Nia.Nia.GetLogoutRedirectionUrl(Controller.Current.NiaAuthentication as Dingo.Authentication.Nia.NiaAuthResult);
        }

        /// <summary>
        /// Sets the static Nia endpoints and certificates once per process. The check uses
        /// SigningCertificate, so every call repeats the setup for as long as that certificate is
        /// still null.
        /// </summary>
        internal static void InitializeNia()
        {
            if (Dingo.Authentication.Nia.Nia.SigningCertificate == null)
            {
                Dingo.Authentication.Nia.Nia.AuthServiceUrl = new Uri("https://portal.customer.example/nia/Auth.aspx");
                Dingo.Authentication.Nia.Nia.Issuer = "https://portal.customer.example";
                Dingo.Authentication.Nia.Nia.SigningCertificate = Dingo.Authentication.Nia.Nia.LoadCertificateIfExist("~/nia/customer_nia.pfx", "<PFX_PASSWORD>");
                Dingo.Authentication.Nia.Nia.SignatureVerificationCertificate = Dingo.Authentication.Nia.Nia.LoadCertificateIfExist("~/nia/nia.cer");
                Dingo.Authentication.Nia.Nia.PublicADUCertificate = Dingo.Authentication.Nia.Nia.LoadCertificateIfExist("~/nia/customer_adu.cer");
            }
        }

        /// <summary>
        /// Encodes a bitmap as PNG bytes in memory.
        /// </summary>
        private static byte[] BitmapToBytes(Bitmap img)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Without a configured default form, this loads the main menu and marks it for the
        /// MainMenu template, adding the texts so that the first screen needs no extra request.
        /// With a default form configured, that form is opened instead, using its configured master
        /// ID.
        /// </summary>
        private async Task<DataDTO> GetMainMenu(HttpContext ctx)
        {
            DataDTO dto = null;
            Controller controller = Controller.Current;
            if (string.IsNullOrEmpty(controller.Config.DefaultFormID))
            {
                Form form = await controller.GetMainMenu().ConfigureAwait(true);
                HttpContext.Current = ctx;
                if (form != null)
                {
#pragma warning disable 618 //due to inner use of obsolete members
                    WebForm frm = Converters.CreateWebForm(form);
#pragma warning restore 618
                    frm.IsMainMenu = true;
                    frm.TemplateName = "MainMenu";
                    dto = new DataDTO
                    {
                        Type = "form",
                        FormData = frm,
                        SSID = CreateSid(ctx),
                        Texts = GetTexts(ctx)
                    };
                }
            }
            else
            {
                dto = await GetForm(ctx, controller.Config.DefaultFormID, controller.Config.DefaultFormMasterID);
                HttpContext.Current = ctx;
            }
            return dto;
        }


        /// <summary>
        /// Loads a form and converts it for the client. When the form names a template, its HTML
        /// and CSS are added to the same reply.
        /// </summary>
        private async Task<DataDTO> GetForm(HttpContext ctx, string pfpfid, string masterid = null, string filter = null)
        {
            DataDTO dto = null;
            Form form = await Controller.Current.GetForm(pfpfid, masterid, filter).ConfigureAwait(true);
            HttpContext.Current = ctx;
            if (form != null)
            {
#pragma warning disable 618 //due to inner use of obsolete members
                WebForm webForm = Converters.CreateWebForm(form);
#pragma warning restore 618
                dto = new DataDTO
                {
                    Type = "form",
                    FormData = webForm,
                    SSID = CreateSid(ctx),
                };
                if (!string.IsNullOrEmpty(webForm.TemplateName))
                    await GetTemplate(webForm.TemplateName, dto);
            }
            return dto;
        }

        private async Task GetTemplate(string name, DataDTO dto)
        {
            // Templates are searched in resources/templates under the controller's root directory.
            // If the folder does not exist, the DTO is left as it is.
            DirectoryInfo di = new DirectoryInfo(HostingEnvironment.MapPath(Controller.RootDir + "resources/templates/"));
            if (di.Exists)
            {
                // A user_ prefixed file overrides the default one. For example, for name "Order",
                // "user_Order.htm" wins over "Order.htm". The HTML and CSS are resolved
                // independently of each other.
                FileInfo[] fl = di.GetFiles("user_" + name + ".htm");
                if (fl.Length == 0)
                    fl = di.GetFiles(name + ".htm");
                if (fl.Length > 0)
                {
                    using (StreamReader sr = fl[0].OpenText())
                        dto.TemplateHtml = await sr.ReadToEndAsync();
                }

                fl = di.GetFiles("user_" + name + ".css");
                if (fl.Length == 0)
                    fl = di.GetFiles(name + ".css");
                if (fl.Length > 0)
                {
                    using (StreamReader sr = fl[0].OpenText())
                        dto.TemplateCss = await sr.ReadToEndAsync();
                }
            }
        }

        private Dictionary<string, string> GetTexts(HttpContext ctx) 
        {
            // Copies the localisation items into a new dictionary so the System* additions do not
            // change the manager's own data. Because Add is used, a localisation key that already
            // has one of these System* names makes the call throw.
            Dictionary<string, string> kv = new Dictionary<string, string>(Controller.Current.LocalizationManager.GetItems());

            kv.Add("SystemShortCountryCode", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

            // Spaces are removed from the short date pattern before it is converted. For example,
            // "d. M. yyyy" becomes "d.M.yyyy". The date-time format joins the date and time
            // patterns with one space.
            string datePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace(" ", "");
            string timePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

            kv.Add("SystemDateTimeJSFormat", MomentJSHelpers.GenerateMomentJSFormatString(datePattern + " " + timePattern, true));
            kv.Add("SystemDateJSFormat", MomentJSHelpers.GenerateMomentJSFormatString(datePattern ?? "", true));
            kv.Add("SystemTimeJSFormat", MomentJSHelpers.GenerateMomentJSFormatString(timePattern ?? "", true));

            // Booleans are sent as lowercase "true" or "false" strings, which the client can
            // compare directly.
            kv.Add("SystemRegEnabled", Controller.Current.Config.RegistrationEnabled.ToString().ToLowerInvariant());
            kv.Add("SystemRegApproval", Controller.Current.Config.RegistrationApprovalCheckbox.ToString().ToLowerInvariant());
            kv.Add("SystemPageTitle", Controller.Current.Config.PageTitle);
            kv.Add("SystemPasswordHelp", Controller.Current.Config.PasswordHelp);
            // The application root is formed from scheme, host and port plus the application path
            // with a trailing slash.
            kv.Add("SystemAppRoot", ctx.Request.Url.GetLeftPart(UriPartial.Authority) + VirtualPathUtility.AppendTrailingSlash(ctx.Request.ApplicationPath));
            kv.Add("SystemQIUrl", Controller.Current.SessionQIUrl);
            // The hash code of the application object with an underscore appended, giving a
            // per-application identifier on the client.
            kv.Add("SystemAppId", $"{ctx.Application.GetHashCode()}_");
            return kv;
        }

        /// <summary>
        /// Issues a new session value for the client. The value encrypts "ticks|sessionID", for
        /// example "638000000000000000|abc", and is stored as the controller's CurrentSSID so that
        /// CheckHeader can check it later.
        /// </summary>
        private string CreateSid(HttpContext ctx)
        {
            if (HttpContextAccessor.HttpContext != ctx)
                Controller.WriteToLog("CreateSid - HttpContextAccessor.HttpContext != ctx");
            if (ctx?.Session == null)
            {
                Controller.WriteToLog("Context or session is null.");
                HttpContext hc = HttpContextAccessor.HttpContext;
                if (hc?.Session == null)
                {
                    Controller.WriteToLog("Cannot get session.");
                    // When no session can be found, the last issued value is returned unchanged.
                    return Controller.Current.CurrentSSID;
                }
                ctx = hc;
            }

            var controller = Controller.Current;
            string sessionId = ctx.Session.SessionID;
            string sid = controller.Encrypt($"{DateTime.Now.Ticks}|{sessionId}");
            controller.CurrentSSID = sid;
            return sid;
        }

        /// <summary>
        /// Guards state-changing actions. The check is skipped in portal mode and when this
        /// controller has not issued an SSID yet.
        /// </summary>
        private void CheckHeader(HttpContext ctx)
        {
            Controller controller = Controller.GetCurrentController(ctx);
            if (string.IsNullOrEmpty(controller?.CurrentSSID) || Controller.RunningInPortal)
                return;

            if (ctx?.Session == null)
            {
                Controller.WriteToLog("Context or session is null.");
                HttpContext hc = HttpContextAccessor.HttpContext;
                if (hc?.Session == null)
                {
                    Controller.WriteToLog("Cannot get session.");
                    return;
                }
                ctx = hc;
            }

            bool success = false;
            // The value is taken from the X-WFSid header, or from the wfsid request value when the
            // header is missing.
            string wfsid = ctx.Request.Headers["X-WFSid"];
            if (string.IsNullOrEmpty(wfsid))
            {
                wfsid = ctx.GetRequestValue("wfsid");
            }
            if (!string.IsNullOrEmpty(wfsid))
            {
                string decrypted = Decrypt(wfsid);
                // The text after the first '|' of the decrypted value must equal the current
                // session ID. For example, "6380…|abc" matches session "abc". The controller must
                // also accept the encrypted value itself.
                success = decrypted != null && decrypted.Substring(decrypted.IndexOf('|') + 1) == ctx.Session.SessionID && controller.CheckSessionID(wfsid);
            }
            if (!success)
            {
                // The 400 status is set before throwing, so WriteExceptionToResponse sends a bare
                // error code instead of exception details.
                ctx.Response.StatusCode = 400;
                throw new SecurityException("Invalid request"); ;
            }
        }

        public void WriteExceptionToResponse(HttpContext context, Exception ex)
        {
            // When an earlier step has already set an error status, the response is cleared and
            // only that status is kept. The code is saved before Clear and set again afterwards so
            // the client still receives it.
            if (context.Response.StatusCode >= (int)System.Net.HttpStatusCode.BadRequest)
            {
                int code = context.Response.StatusCode;
                context.Response.Clear();
                context.Response.StatusCode = code;
            }
            else
            {
                // Otherwise the exception is serialised into the DTO and sent with the usual
                // status.
                DataDTO dto = new DataDTO { Type = "exception", Data = ex };
                WriteDtoToResponse(context, dto);
            }
        }

        public void WriteDtoToResponse(HttpContext context, DataDTO dto)
        {
            try
            {
                // Setting the content type fails once headers have been sent, for example after
                // HandleLoginError has ended the response. The error is ignored so the rest of the
                // method still runs.
                context.Response.ContentType = "text/plain";
            }
            catch (Exception) { }
            if (dto != null)
            {
                // Null properties are left out of the JSON, so each action's reply contains only
                // the fields it filled.
                var settings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                string posted = JsonConvert.SerializeObject(dto, settings);
                context.Response.Write(posted);
            }
        }

        /// <summary>
        /// In portal mode a lost login is repaired by logging in to the portal again, and an
        /// AuthenticationException is thrown if that fails. Otherwise the response is finished with
        /// 401 and the message in both the X-WF-Error header and the body.
        /// </summary>
        private async Task HandleLoginError(Exception exception)
        {
            HttpContext ctx = HttpContext.Current;
            try
            {
                if (RunningInPortal)
                {
                    var (success, error) = await LoginPortal();
                    if (!success)
                        throw new AuthenticationException(string.Empty, error);
                }
                else
                {
                    string exceptionMessage = null;
                    if (exception != null)
                        exceptionMessage = string.IsNullOrEmpty(exception.Message) && exception.InnerException != null ? exception.InnerException.Message : exception.Message;
                    if (string.IsNullOrEmpty(exceptionMessage))
                        exceptionMessage = "Chybné přihlašovací údaje.";
                    ctx.Response.Clear();
                    ctx.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    ctx.Response.AddHeader("X-WF-Error", exceptionMessage);
                    ctx.Response.Write(exceptionMessage);
                    ctx.Response.End();
                }
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        /// <summary>
        /// Returns at once when the session is already logged in. Otherwise it logs in with the
        /// stored portal credentials. Without a controller it reports failure with no error object.
        /// </summary>
        public async Task<(bool success, Exception error)> LoginPortal()
        {
            HttpContext ctx = HttpContext.Current;
            try
            {
                if (Controller.Current != null)
                {
                    if (Controller.Current.IsLogged())
                        return (true, null);
                    string portalLogin = Controller.Current.PortalLogin;
                    string portalPwd = Controller.Current.PortalPwd;
                    return await Controller.Current.Login(portalLogin, portalPwd).ConfigureAwait(true);
                }
                else
                    return (false, null);
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        /// <summary>
        /// Accepts a dotted or quoted local part, then '@', then either a bracketed IPv4 address or
        /// a domain whose last label has at least two letters.
        /// </summary>
        readonly static Regex _mailRegex = new Regex(@"^(([^<>()\[\]\\.,;:\s@""]+(\.[^<>()\[\]\\.,;:\s@""]+)*)|("".+""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$");

        /// <summary>
        /// Parses "key=value" items, splitting each at its first '=' so that a value may itself
        /// contain '='. Items without '=' are skipped. A repeated key makes Dictionary.Add throw.
        /// </summary>
        public async Task<DataDTO> LoginRegistrationRequest(string[] regInfo)
        {
            Dictionary<string, string> regDict = new Dictionary<string, string>();
            foreach (string item in regInfo)
            {
                int index = item.IndexOf('=');
                if (index != -1)
                {
                    string key = item.Substring(0, index);
                    string value = index < item.Length ? item.Substring(index + 1) : "";
                    if (Array.IndexOf(_regRequiredFields, key) > -1 && string.IsNullOrEmpty(value))
                        throw new FormValidationException(key, "Field value required.");
                    if (_regSizes.TryGetValue(key, out int size) && value.Length > size)
                        throw new FormValidationException(key, $"Value is too long (max. {size}).");
                    if ("regEmail".Equals(key) && !_mailRegex.IsMatch(value))
                        throw new FormValidationException(key, "Invalid email address.");
                    regDict.Add(key, value);
                }
            }
            // Password complexity is checked only after every field has passed its own checks, and
            // only when a regPassword item was posted.
            if (regDict.TryGetValue("regPassword", out string pwd) && !CheckPasswordComplexity(pwd))
                throw new FormValidationException("regPassword","Heslo nesplňuje bezpečnostní požadavky.");

            HttpContext ctx = HttpContext.Current;
            try
            {
                if (Controller.Current != null)
                {
#pragma warning disable 618 // Due to calling obsolete method LoginRegistrationRequest.
                    // Registration runs under the configured registration account. Keys that were
                    // not posted are passed as whatever GetValue returns for a missing key.
                    return await Controller.Current.LoginRegistrationRequest(
                        Controller.Current.Config.RegistrationLogin,
                        Controller.Current.Config.RegistrationPassword,
                        regDict.GetValue("regSex"),
                        regDict.GetValue("regFirstName"),
                        regDict.GetValue("regSurname"),
                        regDict.GetValue("regLogin"),
                        regDict.GetValue("regPassword"),
                        regDict.GetValue("regMobile"),
                        regDict.GetValue("regEmail"),
                        regDict.GetValue("regPartnerName"),
                        regDict.GetValue("regContractNumber")).ConfigureAwait(true);
#pragma warning restore 618
                }
                // Without a current controller, nothing is registered and null is returned.
                return null;
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        /// <summary>
        /// Uses the configured pattern when one is set, and otherwise a built-in rule.
        /// </summary>
        private bool CheckPasswordComplexity(string password)
        {
            bool ok = true;
            string regEx = Controller.Current.Config.PasswordComplexityRexEx;
            if (string.IsNullOrEmpty(regEx))
            {
                int up = 0;
                int low = 0;
                int digit = 0;
                int other = 0;
                // The built-in rule needs more than six characters and at least one upper-case
                // letter, one lower-case letter, one digit and one other character, counting only
                // ASCII letters and digits. For example, "Abcdef1!" passes. "Ab1!" fails because
                // the loop is skipped for short input and every count stays zero. Accented letters
                // count as other characters.
                if (password.Length > 6)
                    foreach (char c in password)
                        if (c >= 'A' && c <= 'Z')
                            up++;
                        else if (c >= 'a' && c <= 'z')
                            low++;
                        else if (c >= '0' && c <= '9')
                            digit++;
                        else
                            other++;
                if (up < 1 || low < 1 || digit < 1 || other < 1)
                    ok = false;
            }
            else
                ok = Regex.IsMatch(password, regEx);
            return ok;
        }


        /// <summary>
        /// Logs out the current controller, if there is one, and keeps HttpContext.Current intact
        /// for the caller.
        /// </summary>
        public async Task Logout()
        {
            HttpContext ctx = HttpContext.Current;
            try
            {
                if (Controller.Current != null)
                {
                    await Controller.Current.Logout(true).ConfigureAwait(true);
                }
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }


        /// <summary>
        /// Reads the body and turns it into a QIDataDTO. Because the input stream is read here, the
        /// body cannot be read a second time in the same request.
        /// </summary>
        private QIDataDTO ParsePostedContent(HttpContext context)
        {
            QIDataDTO result = null;
            string posted = null;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                posted = reader.ReadToEnd();
            if (!string.IsNullOrEmpty(posted))
            {
                try
                {
                    // Malformed JSON is swallowed and gives null. Callers then do nothing and
                    // reply with an empty body instead of an error.
                    result = JsonConvert.DeserializeObject<QIDataDTO>(posted);
                }
                catch
                {
                }
            }
            if (result != null)
                DecryptSentData(result);
            return result;
        }


        /// <summary>
        /// IDs are decrypted only when the configuration has ID encryption on. Otherwise the posted
        /// values are used as sent.
        /// </summary>
        private void DecryptSentData(QIDataDTO result)
        {
            if (!Controller.Current.Config.EncryptIDs)
                return;
            // Decrypt posted data
            Decrypt(result.FormData);
            Decrypt(result.Record);
            Decrypt(result.SelectionParams);
        }

        /// <summary>
        /// Decrypts the IDs in the selection parameters and then walks both forms and both records.
        /// </summary>
        private void Decrypt(SelectionParams sel)
        {
            if (sel == null)
                return;
            sel.CurrentDSPFID = Decrypt(sel.CurrentDSPFID);
            sel.DSPFID = Decrypt(sel.DSPFID);
            sel.PFPFID = Decrypt(sel.PFPFID);
            Decrypt(sel.DataForm);
            Decrypt(sel.SelectionForm);
            Decrypt(sel.CurrentRecord);
            Decrypt(sel.OriginalRecord);
        }

        private void Decrypt(global::QI.DataModel.Record rec)
        {
            if (rec == null)
                return;
            rec.MasterIDParent = Decrypt(rec.MasterIDParent);
            rec.RecID = Decrypt(rec.RecID);
            if (rec.FieldValues != null)
            {
                foreach (FieldValue fv in rec.FieldValues)
                {
                    // Only values of fields named "ic" or "u", those starting with "ic_" or "u_",
                    // or those ending in ".ic", ".u" or their "_a" and "_b" variants are
                    // decrypted. All other field values are left as sent.
                    if ("ic".Equals(fv.Name) ||
                        "u".Equals(fv.Name) ||
                        fv.Name.StartsWith("ic_") ||
                        fv.Name.StartsWith("u_") ||
                        fv.Name.EndsWith(".ic") ||
                        fv.Name.EndsWith(".u") ||
                        fv.Name.EndsWith(".ic_a") ||
                        fv.Name.EndsWith(".u_a") ||
                        fv.Name.EndsWith(".ic_b") ||
                        fv.Name.EndsWith(".u_b")
                        )
                        fv.Value = Decrypt(fv.Value);
                }
            }
        }

        /// <summary>
        /// Decrypts the form's IDs and every dataset's IDs, including each record.
        /// </summary>
        private void Decrypt(global::QI.DataModel.Form frm)
        {
            if (frm == null)
                return;
            frm.PFID = Decrypt(frm.PFID);
            frm.PFPFID = Decrypt(frm.PFPFID);
            global::QI.DataModel.DataModule dm = frm.DataModule;
            if (dm != null)
            {
                // The data module is expected to have a dataset list.
                foreach (global::QI.DataModel.Dataset ds in dm.Datasets)
                {
                    ds.DSID = Decrypt(ds.DSID);
                    ds.DSPFID = Decrypt(ds.DSPFID);
                    ds.InnerDSDSID = Decrypt(ds.InnerDSDSID);
                    ds.OuterDSDSID = Decrypt(ds.OuterDSDSID);
                    ds.MasterDSPFID = Decrypt(ds.MasterDSPFID);
                    ds.MasterIDParent = Decrypt(ds.MasterIDParent);
                    if (ds.Records != null)
                        foreach (global::QI.DataModel.Record rec in ds.Records)
                        {
                            Decrypt(rec);
                        }
                }
            }
        }


        /// <summary>
        /// A "first,second" master ID is decrypted part by part. In development configuration, two
        /// whole numbers such as "12,34" pass unchanged so that plain IDs can be used. A part that
        /// decrypts to null adds nothing, so two failed parts give ",".
        /// </summary>
        private string ParseMasterID(string masterid)
        {
            if (!string.IsNullOrEmpty(masterid))
            {
                int indexOf = masterid.IndexOf(',');
                if (indexOf > -1)
                {
                    string s1 = masterid.Substring(0, indexOf);
                    string s2 = masterid.Substring(indexOf + 1);
                    if (Controller.Current.Config.IsDevelopment && s1.IsWholeNumber() && s2.IsWholeNumber())
                        return masterid;
                    masterid = Decrypt(s1) + "," + Decrypt(s2);
                }
                else
                    masterid = Decrypt(masterid);
            }
            return masterid;
        }


        /// <summary>
        /// Null or empty input is returned as it is. A decrypted result of "" or "," becomes null,
        /// so callers can treat an empty ID and an empty ID pair as missing.
        /// </summary>
        private string Decrypt(string data)
        {
            if (string.IsNullOrEmpty(data))
                return data;
            string result = Controller.Current.Decrypt(data);
            if (result == "," || result == "")
                result = null;
            return result;
        }

        /// <summary>
        /// Bound by field name from the client's JSON for ProcessSignedData. hash is the hex hash
        /// that was signed, while signature and publicCert are Base64.
        /// </summary>
        public class SignatureDto
        {
            public string token;
            public string data;
            public string fileName;
            public string hash;
            public string signature;
            public string publicCert;
        }

        /// <summary>
        /// Bound by field name from the client's JSON for ProcessSignedDataNia, and carries the
        /// result of the Nia signing step in nia.
        /// </summary>
        public class NiaSignatureDto
        {
            public string token;
            public string data;
            public string fileName;
            public string hash;
            public NiaSignatureDtoNia nia;
        }

        /// <summary>
        /// Result fields of the Nia signing step, bound by their JSON names and used as they stand
        /// when the signature XML is built.
        /// </summary>
        public class NiaSignatureDtoNia
        {
            public string status;
            public string detail;
            public string idUkonu;
            public string sePP;
            public string loA;
            public string cas;
            public string vysledekOvereni;
        }
    }
}
