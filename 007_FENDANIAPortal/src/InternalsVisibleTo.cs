using System.Runtime.CompilerServices;

// The web application (Global.asax) runs the portal's request checks and session end (PortalController.Internals, EndSession).
[assembly: InternalsVisibleTo("FENDANIA.Portal.Web")]
