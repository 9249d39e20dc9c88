/*
 * Prepares card payments through the gateway wrapped by Muzo and interprets the replies.
 * CreateOrderSupp stores the order in gpwebpay_SupportLib and derives an order number from the new
 * row id. It keeps that number in the session and redirects the browser to a signed URL.
 * ReceiveReplySupp later checks the reply's signature and that its order number matches the
 * session, records the result codes and maps them through ClassifyError to a user message. Both
 * calls share the static settings fields and append a line to Logfile.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Globalization;
using System.Web.UI;
using TELVINIA.Web;
using SqlTools;
using FENDANIA.Portal.Payments.GPWebPay;
using FENDANIA.Portal;

namespace FENDANIA.Portal.Payments.GPWebPay
{
  public class GPWebPaySupp
  {
    /// <summary>
    /// Outcome categories returned by ClassifyError. Each one keys a message in ErrorClassMessages,
    /// so a new member needs an entry there or the lookup in ReceiveReplySupp throws
    /// KeyNotFoundException.
    /// </summary>
    public enum ErrorClassification
    {
      OK,
      NoOnlinePayment,
      Blocked,
      LimitExceeded,
      TechnicalProblem,
      DuplicateOrderNumber,
      UserCancelled,
      InvalidSignature
    };

    public static Dictionary<ErrorClassification, string> ErrorClassMessages =
      new Dictionary<ErrorClassification, string>
      {
        { ErrorClassification.OK, "OK" },
        { ErrorClassification.NoOnlinePayment,    "Chyba platby: Vaše karta nepodporuje online platbu. Kontaktujte vydavatelskou banku vaší karty." },
        { ErrorClassification.Blocked,            "Chyba platby: Vaše karta je blokována nebo zamítnuta. Kontaktujte vydavatelskou banku vaší karty." },
        { ErrorClassification.LimitExceeded,      "Chyba platby: Limit karty překročen, nedostatek peněz na účtu nebo karta nepodporuje online platbu. Kontaktujte vydavatelskou banku vaší karty." },
        { ErrorClassification.TechnicalProblem,   "Chyba platby: Technický problém. Kontaktujte podporu e-shopu." },
        { ErrorClassification.DuplicateOrderNumber, "Chyba platby: Duplikátní číslo objednávky. Kontaktujte podporu e-shopu." },
        { ErrorClassification.UserCancelled,        "Chyba platby: Uživatel přerušil provádění platby." },
        { ErrorClassification.InvalidSignature,     "Chyba platby: Odpověď od brány nemohla být ověřena, digitální podpis nesouhlasí." },
      };

    /// <summary>
    /// Added to the database row id to form the order number sent to the gateway, so at 0 the order
    /// number equals the id. Changing it shifts only new numbers; existing rows keep the numbers
    /// they were saved with.
    /// </summary>
    static int OrderNumberOffset = 0; 

    /// <summary>
    /// Gateway settings read by CreateOrderSupp and ReceiveReplySupp; being static, they are shared
    /// by every request.
    /// </summary>
    static string MerchantNumber;
    static string UrlMuzoCreateOrder;
    static string ReplyUrl;
    static string PrivateKeyFile;
    static string PrivateKeyPass;
    static string MuzoPublicKeyFile;
    static string Logfile;    

    /// <summary>
    /// Transliterates to ASCII, trims and cuts to at most 125 characters, so a 130-character
    /// description keeps its first 125.
    /// </summary>
    public static string FixDescription(string description)
    {
      string s = BinaryAnalysis.UnidecodeSharp.Unidecoder.Unidecode(description).Trim();

      s = s.Trim();
      if (s.Length > 125) s = s.Substring(0, 125);

      return s;
    }

    /// <summary>
    /// Returns how many CZK one unit of the currency costs; CZK itself gives 1 without any
    /// download. Otherwise it scans the downloaded daily text for a line of five pipe-separated
    /// fields whose fourth equals the code, and divides field five by the quantity in field three,
    /// so "...|100|XYZ|12.500" gives 0.125. en-US formatting makes the dot the decimal separator
    /// whatever the server culture.
    /// </summary>
    public static double GetCnbCurrencyRate(string currency)
    {
      if (currency == "CZK") return 1;

      string lines;
      using (var client = new WebClient())
      {
        lines = client.DownloadString("http://www.cnb.cz/en/financial_markets/foreign_exchange_market/exchange_rate_fixing/daily.txt");
      }

      var lineArr = lines.Split('\n');
      foreach (var line in lineArr)
      {
        var lineArr2 = line.Split('|');
        if (lineArr2.Length == 5)
        {
          if (lineArr2[3] == currency)
          {
            var enUsNumberFormat = CultureInfo.GetCultureInfo("en-US").NumberFormat;
            var result = double.Parse(lineArr2[4], enUsNumberFormat) / double.Parse(lineArr2[2], enUsNumberFormat);
            return result;
          }
        }
      }

      // Reached when no line matches, for example an unknown currency code.
      throw new Exception("Nelze urcit kurz z CNB!");
    }

    /// <summary>
    /// Success requires both codes to be 0 and valid to be true; zero codes with valid false give
    /// InvalidSignature, and any non-zero code with valid false gives TechnicalProblem whatever the
    /// code. Otherwise the listed pairs are matched, so prCode 30 with srCode 1005 gives
    /// LimitExceeded, and unlisted pairs fall back to TechnicalProblem.
    /// </summary>
    public static ErrorClassification ClassifyError(bool valid, int prCode, int srCode)
    {
      if ((prCode == 0) && (srCode == 0))
        if (valid)
          return ErrorClassification.OK;
        else
          return ErrorClassification.InvalidSignature;

      if (!valid)
        return ErrorClassification.TechnicalProblem;


      if (prCode == 28 && Array.IndexOf(new int[] { 3000, 3002, 3004, 3005, 3008 }, srCode) > -1)
        return ErrorClassification.NoOnlinePayment;

      if (prCode == 30 && Array.IndexOf(new int[] { 1001, 1002 }, srCode) > -1)
        return ErrorClassification.Blocked;

      if (prCode == 30 && Array.IndexOf(new int[] { 1003, 1005 }, srCode) > -1)
        return ErrorClassification.LimitExceeded;

      if (prCode == 14 && srCode == 0)
        return ErrorClassification.DuplicateOrderNumber;

      if (prCode == 50 && srCode == 0)
        return ErrorClassification.UserCancelled;

      return ErrorClassification.TechnicalProblem;
    }


    /// <summary>
    /// Amount is converted to minor units by rounding, so 19.99 becomes 1999. currency must be CZK,
    /// EUR, USD or GBP, or the dictionary lookup throws KeyNotFoundException before anything is
    /// saved.
    /// </summary>
    public static void CreateOrderSupp(Page page, double amount, string currency, bool depositFlag, long merOrderNum, string description)
    {
      int amountInCents = (int)Math.Round(amount * 100);
      Dictionary<string, int> currenciesCodes = new Dictionary<string, int> { { "CZK", 203 }, { "EUR", 978 }, { "USD", 840 }, { "GBP", 826 } };
      int curCode = currenciesCodes[currency];

      string desc = FixDescription(description);

      // Save to database
      int id = SqlTool.ExecuteInsertGetId(@"insert into gpwebpay_SupportLib (merOrderNum, amount, currency, depositFlag, description, orderDate) 
                                                                              values (@1, @2, @3, @4, @5, @6)",
                   merOrderNum, amount, currency, depositFlag, description, DateTime.Now);

      // The id from the insert above seeds the order number, which is written back to the same row
      // so ReceiveReplySupp can find it by orderNumber. The row keeps the raw description, while
      // the gateway receives the transliterated desc.
      int orderNum = id + OrderNumberOffset;
      SqlTool.Execute("update gpwebpay_SupportLib set orderNumber = @1 where id = @2", orderNum, id);
      // Lets the reply be matched to the session that started the payment.
      page.Session["gpwebpay_OrdNum"] = orderNum;

      // md is fixed to "x" and the cardholder name and email are empty, so ADDINFO carries an
      // empty name element and no email.
      string url = Muzo.CreateOrderExt(UrlMuzoCreateOrder, ReplyUrl, PrivateKeyFile, PrivateKeyPass, MerchantNumber.ToString(),
        orderNum.ToString(), amountInCents.ToString(), curCode.ToString(), depositFlag ? "1" : "0",
        merOrderNum.ToString(), desc, "x", "", "");
      writeLogFile("SENDING_ORDER " + url + "   " + page.Request.UserHostAddress);
      PortalController.Navigation.Redirect(url);
    }

    /// <summary>
    /// Returns true only when the signature verifies, the order number equals the one in the
    /// session and both codes are 0; resultMsg is always filled from ErrorClassMessages. A missing
    /// or non-numeric order number or code makes int.Parse or long.Parse throw.
    /// </summary>
    public static bool ReceiveReplySupp(Page page, out long merOrderNum, out string resultMsg)
    {
      string resultText;
      bool valid = Muzo.ReceiveReply(page,
                    MuzoPublicKeyFile, out string orderNumber, out string merOrderNumStr, out string mdStr, out string prCodeStr, out string srCodeStr,
                    out resultText, MerchantNumber);

      int orderNumber1 = int.Parse(orderNumber);
      merOrderNum = long.Parse(merOrderNumStr);
      int srCode = int.Parse(srCodeStr);
      int prCode = int.Parse(prCodeStr);

      // A missing session value, as after session expiry, makes match false.
      bool match = (page.Session["gpwebpay_OrdNum"] != null) && ((int)page.Session["gpwebpay_OrdNum"] == orderNumber1);
      writeLogFile("REPLY Signature " + (valid ? "OK" : "INVALID") + " OrdnumCheck " + (match ? "OK" : "INVALID") + " " + page.Request.UserHostAddress + " " + page.Request.RawUrl);

      // Only a verified and session-matched reply updates the row, so any other reply leaves the
      // stored result unchanged.
      if (valid && match)
      {
        SqlTool.Execute("update gpwebpay_SupportLib set replyDate=@1, prCode=@2, srCode=@3, resultText=@4 where orderNumber=@5", DateTime.Now, prCode, srCode, resultText, orderNumber1);
      }

      // Because valid && match is passed, a session mismatch on an otherwise successful reply is
      // reported as InvalidSignature.
      ErrorClassification res = ClassifyError(valid && match, prCode, srCode);
      resultMsg = ErrorClassMessages[res];
      bool paid = valid && (match && prCode == 0 && srCode == 0);
      return paid;
    }


    /// <summary>
    /// Logfile must name a writable path, otherwise the exception from AppendAllText reaches the
    /// caller.
    /// </summary>
    private static void writeLogFile(string s)
    {
      System.IO.File.AppendAllText(Logfile, DateTime.Now.ToString() + "   " + s + "\n");
    }

  }
}
