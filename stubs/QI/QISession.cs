// Stands in for the QI client library's session (QI.QISession, not served): signs in to the QI application
// server (LoginMobileExt, then MCLGetConfiguration), keeps the ticket and calls the MCL operations with it:
// MCLGetFunction, MCLGetSelectFunction, MCLExecuteSelectFunction, MCLExecuteFunction, MCLSetData,
// MCLProcessData (answer: a Form), MCLLoginRegistrationRequest_ex, MCLLoginNia_ex, Logout; attachments go
// with CreateAttachment. What goes and comes is the XmlSerializer form of the classes here and in DataModel.cs
// (Form, Configuration, SelectFunction, Function, Registration, NiaLogin); an empty answer is no form.
// A fault whose faultcode ends in "SessionError" (ticket unknown or expired) gives Error_SessionError.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using QI.AppServerService;
using QI.Common;
using QI.Common.Model;
using QI.DataModel;

namespace QI
{
    public class QISession
    {
        public enum ResultStatusEnum
        {
            OK,
            Error,
            Error_SessionError
        }

        public class FormResult : Result
        {
            public Form Form { get; set; }
        }

        readonly AppServerService.AppServerService _service = new AppServerService.AppServerService { Timeout = 300000 };

        public QISession()
        {
            Configuration = new SessionSettings();
            LocalizationManager = new LocalizationManager();
            FormCache = new FormCache();
            AttachmentManager = new AttachmentManager(this);
        }

        /// <summary>Set by callers that resume on their own context; the calls here run on the thread pool either way.</summary>
        public bool ContinueWithCapturedContext { get; set; }
        public SessionSettings Configuration { get; private set; }
        public FormCache FormCache { get; }
        public LocalizationManager LocalizationManager { get; }
        public AttachmentManager AttachmentManager { get; }
        public string QIUrl { get; private set; }
        public bool IsLogged => !string.IsNullOrEmpty(Configuration.SessionTicket);
        internal string ExtAppId { get; private set; }
        internal AppServerService.AppServerService Service => _service;

        string _communicationLogFileName;
        /// <summary>File each server call is appended to; none when empty.</summary>
        public string CommunicationLogFileName
        {
            get => _communicationLogFileName;
            set
            {
                _communicationLogFileName = value;
                _service.CommunicationLog = string.IsNullOrEmpty(value) ? null : (Action<string>)(line =>
                {
                    lock (_service)
                        File.AppendAllText(value, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
                });
            }
        }

        /// <summary>Starts the session with no one signed in, clearing what an earlier use left.</summary>
        public Task InitConfiguration()
        {
            Configuration = new SessionSettings();
            FormCache.Storage = CorePCL.ServiceLocator.Instance.Resolve<CorePCL.IIsolatedStorage>();
            AttachmentManager.Storage = FormCache.Storage;
            return Task.CompletedTask;
        }

        public void SetUrl(string url)
        {
            QIUrl = url;
            _service.Url = url;
        }

        Task<T> Run<T>(Func<T> call) where T : Result, new()
        {
            var task = Task.Run(() =>
            {
                try
                {
                    return call();
                }
                catch (SoapException ex)
                {
                    return new T { Status = ex.IsSessionError ? ResultStatusEnum.Error_SessionError : ResultStatusEnum.Error, Exception = ex };
                }
                catch (Exception ex)
                {
                    return new T { Status = ResultStatusEnum.Error, Exception = ex };
                }
            });
            return task;
        }

        /// <summary>Signs in: a ticket from LoginMobileExt, then (unless skipConfiguration) the session configuration.</summary>
        public Task<Result> LoginAsync(string userName, string password, string extAppId, bool skipConfiguration)
        {
            return Run(() =>
            {
                string ticket = _service.LoginMobileExt(extAppId, userName, password);
                if (string.IsNullOrEmpty(ticket))
                    return new Result { Status = ResultStatusEnum.Error, Exception = new UnauthorizedAccessException("Login refused.") };
                ExtAppId = extAppId;
                Configuration.SessionTicket = ticket;
                Configuration.SessionUserName = userName;
                Configuration.SessionPassword = password;
                if (!skipConfiguration)
                {
                    var config = XmlHelper.Read<Configuration>(_service.MCLGetConfiguration(ticket, ""));
                    Configuration.SessionConfiguration = config;
                    if (config?.Texts != null)
                        LocalizationManager.UpdateLocalizations(config.Texts);
                }
                return new Result { Status = ResultStatusEnum.OK };
            });
        }

        /// <summary>Exchanges an NIA sign-in (login id and token) for the QI user's credentials.</summary>
        public Task<NiaLoginResult> LoginNiaAsync(string wsLogin, string wsPwd, string extAppId, string loginId, string tokenXml)
        {
            return Run(() =>
            {
                var r = XmlHelper.Read<NiaLogin>(_service.MCLLoginNia_ex(wsLogin, wsPwd, extAppId, loginId, tokenXml));
                return new NiaLoginResult { Status = ResultStatusEnum.OK, Login = r?.Login, Password = r?.Password };
            });
        }

        public Task<RegistrationResult> LoginRegistrationRequest(string wsLogin, string wsPwd, string sex, string firstName, string surname, string login, string password, string mobile, string email, string partnerName, string contractNumber)
        {
            return Run(() =>
            {
                var request = new RegistrationRequest { Sex = sex, FirstName = firstName, Surname = surname, Login = login, Password = password, Mobile = mobile, Email = email, PartnerName = partnerName, ContractNumber = contractNumber };
                int newAccount = 0;
                string message = null;
                _service.MCLLoginRegistrationRequest_ex(wsLogin, wsPwd, XmlHelper.Write(request), ref newAccount, ref message);
                return new RegistrationResult { Status = ResultStatusEnum.OK, NewAccount = newAccount, Message = message };
            });
        }

        public Task LogoutAsync(bool clearUserCredentials)
        {
            string ticket = Configuration.SessionTicket;
            Configuration.SessionTicket = null;
            if (clearUserCredentials)
            {
                Configuration.SessionUserName = null;
                Configuration.SessionPassword = null;
                Configuration.SessionConfiguration = null;
            }
            if (string.IsNullOrEmpty(ticket))
                return Task.CompletedTask;
            return Run(() =>
            {
                _service.Logout(ticket);
                return new Result();
            });
        }

        Task<FormResult> FormCall(Func<string, string> call)
        {
            string ticket = Configuration.SessionTicket;
            return Run(() => new FormResult { Status = ResultStatusEnum.OK, Form = XmlHelper.Read<Form>(call(ticket)) });
        }

        public Task<FormResult> GetFormAsync(string pfpfid, string masterId, bool definition, bool data, string filter)
        {
            return FormCall(t => _service.MCLGetFunction(t, pfpfid, masterId, definition, data, filter, 0, 0));
        }

        /// <summary>The selection form of a field; FieldSelectValue is the field's value in the original record.</summary>
        public Task<FormResult> GetSelectFunctionAsync(string DSPFID, string fieldName, Form form, Record originalRecord, string dataFilter)
        {
            string value = originalRecord?.FieldValues?.FirstOrDefault(f => f.Name == fieldName)?.Value;
            return FormCall(t => _service.MCLGetSelectFunction(t, DSPFID, fieldName, XmlHelper.Write(form), dataFilter, value));
        }

        public Task<FormResult> ExecuteSelectFunctionAsync(string DSPFID, string fieldName, Form formData, Form selectionForm, string currentDSPFID, Record currentSelectionRecord, Record originalRecord)
        {
            var selection = new SelectFunctionData { CurrentDSPFID = currentDSPFID, SelectionForm = selectionForm, CurrentRecord = currentSelectionRecord, OriginalRecord = originalRecord };
            return FormCall(t => _service.MCLExecuteSelectFunction(t, DSPFID, fieldName, XmlHelper.Write(formData), XmlHelper.Write(selection)));
        }

        public Task<FormResult> ExecuteFunctionAsync(string PFPFID, Form formData, string DSPFID, Record record)
        {
            var data = new FunctionData { DSPFID = DSPFID, Form = formData, Record = record };
            return FormCall(t => _service.MCLExecuteFunction(t, PFPFID, XmlHelper.Write(data)));
        }

        public Task<FormResult> SetDataAsync(Form formData)
        {
            return FormCall(t => _service.MCLSetData(t, XmlHelper.Write(formData)));
        }

        public Task<FormResult> ProcessDataAsync(Form formData)
        {
            return FormCall(t => _service.MCLProcessData(t, XmlHelper.Write(formData)));
        }
    }

    /// <summary>Answer of MCLLoginNia_ex.</summary>
    public class NiaLogin
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>XmlIn of MCLLoginRegistrationRequest.</summary>
    [XmlRoot("Registration")]
    public class RegistrationRequest
    {
        public string Sex { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string PartnerName { get; set; }
        public string ContractNumber { get; set; }
    }

    /// <summary>XmlDataSelectFunction of MCLExecuteSelectFunction.</summary>
    [XmlRoot("SelectFunction")]
    public class SelectFunctionData
    {
        [XmlAttribute] public string CurrentDSPFID { get; set; }
        public Form SelectionForm { get; set; }
        public Record CurrentRecord { get; set; }
        public Record OriginalRecord { get; set; }
    }

    /// <summary>xmlData of MCLExecuteFunction.</summary>
    [XmlRoot("Function")]
    public class FunctionData
    {
        [XmlAttribute] public string DSPFID { get; set; }
        public Form Form { get; set; }
        public Record Record { get; set; }
    }

    /// <summary>The XML form of what goes to and comes from the server: XmlSerializer, no namespaces; empty text is null.</summary>
    public static class XmlHelper
    {
        public static string Write<T>(T value) where T : class
        {
            if (value == null)
                return "";
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var sw = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(sw, value, ns);
                return sw.ToString();
            }
        }

        public static T Read<T>(string xml) where T : class
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            using (var sr = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
        }
    }
}
