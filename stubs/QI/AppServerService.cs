// Stands in for the QI client library's SOAP proxy (QI.AppServerService, not served): the operations of the
// QI application server (binding urn:TELVINIA.AppServer, RPC, namespace urn:AppServer) that QISession uses.
// Faults come back as QI's SoapException, which carries the server's main and detail message.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace QI.AppServerService
{
    [WebServiceBinding(Name = "AppServer.Binding", Namespace = "urn:TELVINIA.AppServer")]
    public class AppServerService : SoapHttpClientProtocol
    {
        [SoapRpcMethod("urn:TELVINIA.AppServer#LoginMobileExt", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string LoginMobileExt(string ExtAppID, string User, string Password)
        {
            return (string)Call("LoginMobileExt", ExtAppID, User, Password)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#Logout", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public void Logout(string Ticket)
        {
            Call("Logout", Ticket);
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLGetConfiguration", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLGetConfiguration(string Ticket, [System.Xml.Serialization.SoapElement("Params")] string Params1)
        {
            return (string)Call("MCLGetConfiguration", Ticket, Params1)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLGetFunction", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLGetFunction(string Ticket, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount)
        {
            return (string)Call("MCLGetFunction", Ticket, FunctionID, MasterID, GetDefinition, GetData, Filter, RecNoStart, RecNoCount)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLSetData", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLSetData(string Ticket, string XmlData)
        {
            return (string)Call("MCLSetData", Ticket, XmlData)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLGetSelectFunction", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLGetSelectFunction(string Ticket, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue)
        {
            return (string)Call("MCLGetSelectFunction", Ticket, DSPFID, FieldName, XmlData, Filter, FieldSelectValue)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLExecuteSelectFunction", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLExecuteSelectFunction(string Ticket, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction)
        {
            return (string)Call("MCLExecuteSelectFunction", Ticket, DSPFID, FieldName, XmlData, XmlDataSelectFunction)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLExecuteFunction", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLExecuteFunction(string Ticket, string PFPFID, string xmlData)
        {
            return (string)Call("MCLExecuteFunction", Ticket, PFPFID, xmlData)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLProcessData", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLProcessData(string Ticket, string xmlData)
        {
            return (string)Call("MCLProcessData", Ticket, xmlData)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLLoginRegistrationRequest_ex", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLLoginRegistrationRequest_ex(string User, string Password, string XmlIn, ref int NewAccount, ref string Message)
        {
            object[] results = Call("MCLLoginRegistrationRequest_ex", User, Password, XmlIn, NewAccount, Message);
            NewAccount = (int)results[1];
            Message = (string)results[2];
            return (string)results[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#MCLLoginNia_ex", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string MCLLoginNia_ex(string User, string Password, string ExtAppID, string LoginID, string TokenXml)
        {
            return (string)Call("MCLLoginNia_ex", User, Password, ExtAppID, LoginID, TokenXml)[0];
        }

        [SoapRpcMethod("urn:TELVINIA.AppServer#CreateAttachment", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public void CreateAttachment(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut, [System.Xml.Serialization.SoapElement(DataType = "base64Binary")] byte[] Data)
        {
            object[] results = Call("CreateAttachment", Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, Data);
            XmlOut = (string)results[0];
        }

        /// <summary>Written to after each call: operation, arguments (passwords masked) and result or fault.</summary>
        public Action<string> CommunicationLog { get; set; }

        object[] Call(string operation, params object[] args)
        {
            var log = CommunicationLog;
            try
            {
                object[] results = Invoke(operation, args);
                log?.Invoke(operation + "(" + string.Join(", ", Array.ConvertAll(args, a => a is byte[] b ? "[" + b.Length + " bytes]" : a?.ToString())) + ") -> " + (results.Length > 0 ? results[0] : null));
                return results;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                log?.Invoke(operation + " fault: " + ex.Code?.Name + " " + ex.Message);
                throw new SoapException(ex);
            }
        }
    }

    /// <summary>A fault of the QI application server: FaultString, and MainMsg/DetailMsg from the fault detail.</summary>
    public class SoapException : Exception
    {
        public SoapException(System.Web.Services.Protocols.SoapException fault)
            : base(DetailText(fault, "MainMsg") ?? fault.Message, fault)
        {
            FaultCode = fault.Code?.Name;
            FaultString = fault.Message;
            MainMsg = DetailText(fault, "MainMsg") ?? fault.Message;
            DetailMsg = DetailText(fault, "DetailMsg");
        }

        public string FaultCode { get; }
        public string FaultString { get; }
        public string MainMsg { get; }
        public string DetailMsg { get; }

        /// <summary>The server refused the ticket (unknown or expired): faultcode ending in "SessionError".</summary>
        public bool IsSessionError => FaultCode != null && FaultCode.EndsWith("SessionError", StringComparison.OrdinalIgnoreCase);

        static string DetailText(System.Web.Services.Protocols.SoapException fault, string name)
        {
            XmlNode detail = fault.Detail;
            if (detail == null)
                return null;
            foreach (XmlNode n in detail.SelectNodes("descendant::*"))
                if (n.LocalName == name)
                    return n.InnerText;
            return null;
        }
    }
}
