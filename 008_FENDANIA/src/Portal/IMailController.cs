/*
 * Sends mail with the IMailSettings held in Settings. The SendMail overloads take addresses as
 * plain strings, as address and display-name pairs, as MailAddress objects, or as a ready
 * MailMessage. The fuller overloads add flags for an HTML body and high priority.
 */
using System;
using System.Net.Mail;

namespace FENDANIA.Portal
{
    public interface IMailController
    {
        IMailSettings Settings { get; set; }

        void SendMail(string sender, string recipient, string subject, string body);
        void SendMail(string senderAddress, string senderName, string recipientAddress, string recipientName, string subject, string body);
        void SendMail(string senderAddress, string senderName, string recipientAddress, string recipientName, string subject, string body, bool bodyIsHtml, bool highPriority);
        /// <summary>
        /// beforeSend receives the MailMessage, so a caller can change the message before it is
        /// sent.
        /// </summary>
        void SendMail(string senderAddress, string senderName, string recipientAddress, string recipientName, string subject, string body, bool bodyIsHtml, bool highPriority, Action<MailMessage> beforeSend);
        void SendMail(string sender, string recipient, string subject, string body, bool bodyIsHtml, bool highPriority);
        void SendMail(MailAddress sender, MailAddress recipient, string subject, string body, bool bodyIsHtml, bool highPriority);
        void SendMail(MailMessage msg);
    }
}
