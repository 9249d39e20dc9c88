/*
 * Holds mail server, sender and admin settings as read-only properties that are set once by a
 * constructor and never changed afterwards. Cloning copies every value from any IMailSettings into
 * a new instance through the private copy constructor. IsPasswordEncrypted only flags the form of
 * ServerPassword; the type itself neither encrypts nor decrypts it.
 */
using System;
using System.Security.Cryptography;

namespace FENDANIA.Portal.Mail
{
	/// <summary>
	/// Immutable mail settings.
	/// </summary>
	public class MailSettings : IMailSettings, ICloneable
	{
		public string AdminAddress { get; private set; }
		public string ServerAddress { get; private set; }
		public int ServerPort { get; private set; }
		public string ServerLogin { get; private set; }
		public string ServerPassword { get; private set; }
		public bool IsPasswordEncrypted { get; private set; }

		public string SenderAddress { get; private set; }
		public string SenderName { get; private set; }
		public string ReplayToAddress { get; private set; }
		public bool UseSSL { get; private set; }

		/// <summary>
		/// Copy constructor used by both Clone methods; it reads all ten values from the interface,
		/// so a null source throws NullReferenceException.
		/// </summary>
		private MailSettings(IMailSettings s)
		{
			this.AdminAddress = s.AdminAddress;

			this.ServerAddress = s.ServerAddress;
			this.ServerPort = s.ServerPort;
			this.ServerLogin = s.ServerLogin;
			this.ServerPassword = s.ServerPassword;
			this.IsPasswordEncrypted = s.IsPasswordEncrypted;

			this.SenderAddress = s.SenderAddress;
			this.SenderName = s.SenderName;
			this.ReplayToAddress = s.ReplayToAddress;
			this.UseSSL = s.UseSSL;
		}

		public MailSettings(string adminAddress,

			string serverAddress, int serverPort, string serverLogin, string serverPassword, bool isPasswordEncrypted,

			string senderAddress, string senderName, string replayToAddress,
			bool useSSL)
		{
			this.AdminAddress = adminAddress;

			this.ServerAddress = serverAddress;
			this.ServerPort = serverPort;
			this.ServerLogin = serverLogin;
			this.ServerPassword = serverPassword;
			this.IsPasswordEncrypted = isPasswordEncrypted;

			this.SenderAddress = senderAddress;
			this.SenderName = senderName;
			this.ReplayToAddress = replayToAddress;
			this.UseSSL = useSSL;
		}

		/// <summary>
		/// Explicit ICloneable member, so callers through the interface get an object while direct
		/// callers get the typed result of the public Clone; both build an equal new instance.
		/// </summary>
		object ICloneable.Clone()
		{
			return new MailSettings(this);
		}

		public MailSettings Clone()
		{
			return new MailSettings(this);
		}
	}
}
