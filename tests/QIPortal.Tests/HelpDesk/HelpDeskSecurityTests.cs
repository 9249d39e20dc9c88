using System;
using System.Text;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// The help desk's security service (HelpDeskSecurity) without a licence: the rights of the licensed functions
	/// (organisation, public ticket, close) are never granted, so what is left is the owner's rights and the status masks.
	/// </summary>
	[Collection("EntityServices")]
	public class HelpDeskSecurityTests : HelpDeskTestBase
	{
		// Self-signed RSA certificate and the RSA/SHA-256 signature of its key over the ASCII text "A1B2C3D4E5F6"
		// (made with openssl: req -x509 -newkey rsa:1024; dgst -sha256 -sign).
		private const string Certificate = "MIICDDCCAXWgAwIBAgIUaQdTGmaiDw8IhmfkdxxFRJ+6xeEwDQYJKoZIhvcNAQELBQAwGDEWMBQGA1UEAwwNaGVscGRlc2stdGVzdDAeFw0yNjEyMTQwMDM5NTRaFw0zNjEyMTEwMDM5NTRaMBgxFjAUBgNVBAMMDWhlbHBkZXNrLXRlc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAN87BqRM+KTfZkjXo1jn8vbqn7yRVglAo6Zw0FHMDWuEt0erQriyJoMGFkX/XaQtv7Wljk/j/dc9P4JUVg/MH3JWS0UICBdxSPl62kLrCM84hEwy9c6vBvpXDm3vroU7UKcZYi1RFcOg9zRD7gYkKwOjg4JeFF1qJZPNjDgjinPDAgMBAAGjUzBRMB0GA1UdDgQWBBRfOW8haP1vxS8UMlmOkDlMpUydLjAfBgNVHSMEGDAWgBRfOW8haP1vxS8UMlmOkDlMpUydLjAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBABluCorMd/l/YY0VP6j0RitZAzQPMSnTl3/OcLd1pyGKDMt7Y+gNeqr8ixUJntW73RPtgNCkbJIEFL4FZNh2GsFXLu7STIfdAQKHeoAcaLRo9xd5CUMh8MwYoJC6lpAaJ4JcSYB638t2zXShHYoS+/0sOIQpcIyCqVD3sGu+RlAd";
		private const string Signature = "gkgq25QlOaTKokeqF6ZDdN/GveW+BjJ9hYU75ErOYk4gbZo/UCT5ewfu3os1oSqtBk9V9QC+q9m0JtVUmbz49qap+1NsZIyg+9Wl2BfD+vM26xzl2B6jt9Vh2Iqi9jF/b7xoLx1PTBxJQhLOuLJfoJBktiWofTG5hwgtcSpr5nM=";

		private readonly HelpDeskSecurity _security = new HelpDeskSecurity();

		private static QIUser user(long ic, long organizationIC)
		{
			var user = new QIUser { IC = ic, U = 1 };
			user["Login"] = "user" + ic;
			user["OrganizationIC"] = organizationIC;
			user["OrganizationU"] = 1;
			return user;
		}

		private static QIHelpDeskTicket ticketOf(QIUser owner, int status)
		{
			var ticket = new QIHelpDeskTicket();
			ticket.LoginIC = owner.IC;
			ticket.LoginU = owner.U;
			ticket.OrganizationIC = (long)owner["OrganizationIC"];
			ticket.OrganizationU = 1;
			ticket.TicketStatus = status;
			ticket["User"] = owner;
			return ticket;
		}

		[Fact]
		public void SignatureOfTheTicketHash_IsVerifiedWithTheSignersCertificate()
		{
			byte[] cert = Convert.FromBase64String(Certificate), signature = Convert.FromBase64String(Signature);

			Assert.True(_security.VerifySignature(Encoding.ASCII.GetBytes("A1B2C3D4E5F6"), signature, cert));
			Assert.False(_security.VerifySignature(Encoding.ASCII.GetBytes("A1B2C3D4E5F7"), signature, cert));
			signature[0] ^= 1;
			Assert.False(_security.VerifySignature(Encoding.ASCII.GetBytes("A1B2C3D4E5F6"), signature, cert));
		}

		[Fact]
		public void OwnerMayViewEditAndDescribeHisTicket_OthersOfHisOrganisationNeedTheLicensedRights()
		{
			QIUser owner = user(10, 500), colleague = user(11, 500);
			QIHelpDeskTicket ticket = ticketOf(owner, 1);
			string error;

			Assert.True(_security.IsTicketAccessible(ticket, owner));
			Assert.True(_security.IsTicketEditable(ticket, owner, out error));
			Assert.Null(error);
			Assert.True(_security.CanAddNewTicketDescription(ticket, owner, out error));

			Assert.False(_security.IsTicketAccessible(ticket, colleague));
			Assert.False(_security.IsTicketEditable(ticket, colleague, out error));
			Assert.Equal("Nemáte oprávnění na editaci tohoto požadavku.", error);
			Assert.False(_security.CanAddNewTicketDescription(ticket, colleague, out error));
			Assert.False(_security.CanCloseTicket(ticket, owner));
		}

		[Fact]
		public void PublicTicket_IsNotOpenToOthersWithoutThePublicTicketRight_AndNoTicketIsAccessible()
		{
			QIUser owner = user(10, 500), stranger = user(12, 600);
			QIHelpDeskTicket ticket = ticketOf(owner, 1);
			ticket.IsPublic = true;

			Assert.False(_security.IsTicketAccessible(ticket, stranger));
			Assert.False(_security.IsTicketAccessible(null, owner));
		}

		[Fact]
		public void AnonymousUser_MayViewButNotEditHisOwnTicket()
		{
			QIUser anonymous = user(13, 0);
			anonymous["LoginType"] = (int)LoginType.Anonymous;
			QIHelpDeskTicket ticket = ticketOf(anonymous, 1);
			string error;

			Assert.True(_security.IsTicketAccessible(ticket, anonymous));
			Assert.False(_security.IsTicketEditable(ticket, anonymous, out error));
		}
	}
}
