/*
 * Builds signed order-creation redirect URLs for the card gateway and checks the signatures on its
 * replies, using Signing for the RSA work. The overloads taking file paths read the key or
 * certificate bytes and delegate to the byte-array versions, which hold the logic. Both sides join
 * fields with '|' in a fixed order. That string must match field for field what the gateway signs
 * or expects, so adding, dropping or reordering a field breaks every signature.
 */
using System;
using System.Linq;
using System.Text;
using TELVINIA.Web;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Payments.GPWebPay
{
  public class Muzo
  {

    /// <summary>
    /// Builds the URL with CreateOrderExt and redirects the browser to it in one step.
    /// </summary>
    public static void CreateOrder(Page page, string urlMuzoCreateOrder, string replyUrl, string privateKeyFile, string privateKeyPass,
                string merchantNumber, string orderNumber, string amount, string currency, string depositFlag,
                string merOrderNum, string description, string md, string cardHolderName, string cardHolderEmail)
    {
      PortalController.Navigation.Redirect(CreateOrderExt(urlMuzoCreateOrder, replyUrl, privateKeyFile, privateKeyPass,
                merchantNumber, orderNumber, amount, currency, depositFlag,
                merOrderNum, description, md, cardHolderName, cardHolderEmail));
    }

    public static bool ReceiveReply(Page page, string muzoPublicKeyFile, out string orderNumber, out string merOrderNum,
                                           out string md, out string prCode, out string srCode, out string resultText, string merchantNumber)
    {
      return ReceiveReply(page.Request, File.ReadAllBytes(muzoPublicKeyFile), out orderNumber, out merOrderNum,
        out md, out prCode, out srCode, out resultText, merchantNumber);
    }

    /// <summary>
    /// The request indexer looks across the query string, form, cookies and server variables.
    /// RESULTTEXT alone is parsed from the raw URL with the windows-1250 code page, the same one
    /// Signing uses when hashing, so decoding and hashing agree for non-ASCII text.
    /// </summary>
    public static bool ReceiveReply(HttpRequest req, byte[] muzoPublicKeyFile, out string orderNumber, out string merOrderNum,
                                           out string md, out string prCode, out string srCode, out string resultText, string merchantNumber)
    {
      orderNumber = req["ORDERNUMBER"];
      merOrderNum = req["MERORDERNUM"];
      md = req["MD"];
      prCode = req["PRCODE"];
      srCode = req["SRCODE"];
      resultText = System.Web.HttpUtility.ParseQueryString(req.RawUrl, Encoding.GetEncoding("windows-1250"))["RESULTTEXT"];

      string digest = req["DIGEST"];
      string digest1 = req["DIGEST1"];      
      return ReceiveReplyExt(muzoPublicKeyFile, orderNumber, merOrderNum, md, prCode, srCode, resultText, digest, merchantNumber, digest1);
    }


    /// <summary>
    /// Passes a null merchant number, which makes ReceiveReplyExt skip the DIGEST1 check.
    /// </summary>
    public static bool ReceiveReply(Page page, string muzoPublicKeyFile, out string orderNumber, out string merOrderNum,
                                               out string md, out string prCode, out string srCode, out string resultText)
    {
      return ReceiveReply(page, muzoPublicKeyFile, out orderNumber, out merOrderNum, out md, out prCode, out srCode, out resultText, null);
    }

    public static string CreateOrderExt(string urlMuzoCreateOrder, string replyUrl, string privateKeyFile, string privateKeyPass,
                string merchantNumber, string orderNumber, string amount, string currency, string depositFlag,
                string merOrderNum, string description, string md, string cardHolderName, string cardHolderEmail)
    {
      return CreateOrderExt(urlMuzoCreateOrder, replyUrl, File.ReadAllBytes(privateKeyFile), privateKeyPass ,
                merchantNumber, orderNumber, amount, currency, depositFlag,
                merOrderNum, description, md, cardHolderName, cardHolderEmail);
    }

    /// <summary>
    /// The additional-info XML is both part of the signed string and sent as ADDINFO, so the two
    /// must be identical; the email element appears only when an address is given. description and
    /// md are trimmed here, so both must be non-null or a NullReferenceException is thrown.
    /// </summary>
    public static string CreateOrderExt(string urlMuzoCreateOrder, string replyUrl, byte[] privateCert, string privateKeyPass,
        string merchantNumber, string orderNumber, string amount, string currency, string depositFlag,
        string merOrderNum, string description, string md, string cardHolderName, string cardHolderEmail)
    {
      StringBuilder addInfoXml = new StringBuilder("<additionalInfoRequest version=\"5.0\" xmlns=\"http://gpe.cz/gpwebpay/additionalInfo/request\"><cardholderInfo><cardholderDetails>");      
      addInfoXml.Append("<name>" + cardHolderName + "</name>");      
      if (!string.IsNullOrEmpty(cardHolderEmail))
      {
        addInfoXml.Append("<email>" + cardHolderEmail + "</email>");
      }

      addInfoXml.Append("</cardholderDetails></cardholderInfo></additionalInfoRequest>");

      string addInfoXmlStr = addInfoXml.ToString();
      description = description.Trim();
      md = md.Trim();

      string operation = "CREATE_ORDER";
      // The signature covers the raw values joined with '|', while the query below carries them
      // URL-encoded; a value containing '|' shifts the field boundaries of the signed text.
      string str = merchantNumber + "|" + operation + "|" + orderNumber + "|" + amount + "|" + currency + "|" + depositFlag + "|" + merOrderNum + 
        "|" + replyUrl + "|" + description + "|" + md + "|" + addInfoXmlStr;
      string digest = Signing.Sign(str, privateCert, privateKeyPass);

      // The query is appended after a literal '?', so urlMuzoCreateOrder must carry no query
      // string of its own.
      StringBuilder url = new StringBuilder(urlMuzoCreateOrder);
      url.Append("?")
         .Append("MERCHANTNUMBER=").Append(System.Web.HttpUtility.UrlEncode(merchantNumber)).Append("&")
         .Append("OPERATION=").Append(System.Web.HttpUtility.UrlEncode(operation)).Append("&")
         .Append("ORDERNUMBER=").Append(System.Web.HttpUtility.UrlEncode(orderNumber)).Append("&")
         .Append("AMOUNT=").Append(System.Web.HttpUtility.UrlEncode(amount)).Append("&")
         .Append("CURRENCY=").Append(System.Web.HttpUtility.UrlEncode(currency)).Append("&")
         .Append("DEPOSITFLAG=").Append(System.Web.HttpUtility.UrlEncode(depositFlag)).Append("&")
         .Append("MERORDERNUM=").Append(System.Web.HttpUtility.UrlEncode(merOrderNum)).Append("&")
         .Append("URL=").Append(System.Web.HttpUtility.UrlEncode(replyUrl)).Append("&")
         .Append("DESCRIPTION=").Append(System.Web.HttpUtility.UrlEncode(description)).Append("&")
         .Append("MD=").Append(System.Web.HttpUtility.UrlEncode(md)).Append("&")
         .Append("ADDINFO=").Append(System.Web.HttpUtility.UrlEncode(addInfoXmlStr)).Append("&")
         .Append("DIGEST=").Append(System.Web.HttpUtility.UrlEncode(digest))
         ;

      return url.ToString();            
    }


    public static bool ReceiveReplyExt(string muzoPublicKeyFile, string orderNumber, string merOrderNum,
                                       string md, string prCode, string srCode, string resultText,
                                       string digest, string merchantNumber, string digest1)
    { 
      return Muzo.ReceiveReplyExt(File.ReadAllBytes(muzoPublicKeyFile), orderNumber, merOrderNum, md, prCode,
            srCode, resultText, digest, merchantNumber, digest1);
    }

    /// <summary>
    /// Rebuilds the reply message and checks DIGEST against it, then optionally DIGEST1 over the
    /// same text plus the merchant number. A missing DIGEST returns false at once.
    /// </summary>
    public static bool ReceiveReplyExt(byte[] muzoPublicCert, string orderNumber, string merOrderNum,
                           string md, string prCode, string srCode, string resultText,
                           string digest, string merchantNumber, string digest1)
    {
      if (string.IsNullOrEmpty(digest)) return false; // no signature => no contact with payment server yet

      string operation = "CREATE_ORDER";
      // Null optional fields are left out together with their separator. Order 15, merOrderNum
      // null, md "x", codes 0 and 0 and text "OK" give CREATE_ORDER|15|x|0|0|OK. prCode and srCode
      // are always included, and a null one leaves an empty field.
      string str = operation;
      str += "|" + orderNumber;
      if (merOrderNum != null)
        str += "|" + merOrderNum;      
      if (md != null)
        str += "|" + md;
      str += "|" + prCode;
      str += "|" + srCode;
      if (resultText != null)
        str += "|" + resultText;

      bool valid = false;
      // Malformed Base64 or an unreadable certificate makes Verify throw; the exception is logged
      // and valid stays false, so the reply is treated as unverified instead of failing the
      // request.
      try
      {
        if (!string.IsNullOrEmpty(digest))
          valid = Signing.Verify(str, digest, muzoPublicCert);
      }
      catch (Exception ex)
      {
        PortalController.Logging.LogException(ex);
      }
      
      // DIGEST1 is checked only after DIGEST passes and only when both a merchant number and
      // DIGEST1 are present; otherwise the first result stands. This call sits outside the try
      // block, so an exception here propagates to the caller.
      if (valid && merchantNumber != null && !string.IsNullOrEmpty(digest1))
      {
        valid = Signing.Verify(str + "|" + merchantNumber, digest1, muzoPublicCert);
      }
      return valid;
    }

  }
}
