/*
 * Read-only SMTP settings: admin, sender and reply addresses, server host, port, login and
 * password, and an SSL flag. The settings can be cloned.
 */
using System;

namespace FENDANIA.Portal
{
    public interface IMailSettings : ICloneable
    {
        string AdminAddress { get; }
        string ServerAddress { get; }
        int ServerPort { get; }
        string ServerLogin { get; }
        string ServerPassword { get; }
        /// <summary>
        /// Tells whether ServerPassword holds an encrypted value rather than plain text.
        /// </summary>
        bool IsPasswordEncrypted { get; }
        string SenderAddress { get; }
        string SenderName { get; }
        string ReplayToAddress { get; }
        bool UseSSL { get; }
    }
}
