using System.Runtime.CompilerServices;

// The web application (Global.asax) runs the portal's request checks and session end (PortalController.Internals, EndSession).
[assembly: InternalsVisibleTo("FENDANIA.Portal.Web")]
// The shop's goods detail shows the user's own goods rating (RatingHandler.GetUserGoodsRating).
[assembly: InternalsVisibleTo("FENDANIA.Shop")]
