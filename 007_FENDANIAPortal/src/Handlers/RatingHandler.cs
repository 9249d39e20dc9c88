/*
 * Reads and stores ratings for help-desk tickets and goods. POST takes entity, ic, u and value
 * from the form and saves a ticket or goods rating. GET takes the same keys from the query string
 * and returns either a goods average or a count of goods ratings as plain text. Goods ratings are
 * kept as one row per user and goods, and each save also adjusts the average and count stored on
 * the goods and, for a variant, on its representative. Requests that complete end with status 200,
 * and unrecognized entities write nothing.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;

namespace FENDANIA.Portal.Handlers
{
    /// <summary>
    /// Handles rating requests via GET and POST methods for specific entities.
    /// </summary>
    public class RatingHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        #region Базов клас IHttpHandler

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            context.Items["System.IgnoreBasket"] = "1";
            PortalController.Initialization.Initialize();

            string httpMethod = context.Request.HttpMethod;
            string entity;
            string sIC;
            string sU;

            if (httpMethod.Equals("POST", StringComparison.InvariantCultureIgnoreCase))
            {
                NameValueCollection nvc = context.Request.Form;
                entity = nvc["entity"];
                if (entity == null)
                    return;
                string sRating = nvc["value"];
                sIC = nvc["ic"];
                sU = nvc["u"];
                // Only "ticket" and "goods" are saved, compared case-insensitively; other values
                // are ignored.
                switch (entity.ToLowerInvariant())
                {
                    case "ticket":
                        saveTicketRating(sIC, sU, sRating);
                        break;
                    case "goods":
                        saveGoodRating(sIC, sU, sRating);
                        break;
                }
            }
            else if (httpMethod.Equals("GET", StringComparison.InvariantCultureIgnoreCase))
            {
                NameValueCollection nvc = context.Request.QueryString;
                entity = nvc["entity"]?.ToLowerInvariant();
                sIC = nvc["ic"];
                sU = nvc["u"];
                // GET answers only goods and goods_ratingscount. The second passes "goods" as the
                // entity and the optional value as a rating filter.
                switch (entity.ToLowerInvariant())
                {
                    case "goods":
                        {
                            string result = getRating(entity, sIC, sU);
                            context.Response.Write(result);
                            break;
                        }
                    case "goods_ratingscount":
                        {
                            string sRatingValue = nvc["value"];
                            string result = getRatingCount("goods", sIC, sU, sRatingValue);
                            context.Response.Write(result);
                            break;
                        }
                }
            }
            context.Response.StatusCode = 200;
        }

        #endregion

        /// <summary>
        /// Parse failures of ic or u are logged and answered with "0"; an entity other than ticket
        /// or goods returns null.
        /// </summary>
        private string getRating(string entity, string sIC, string sU)
        {
            try
            {
                long ic = long.Parse(sIC);
                int u = int.Parse(sU);
                switch (entity.ToLowerInvariant())
                {
                    case "ticket":
                        return getTicketRating(ic, u);
                    case "goods":
                        return GetGoodsRating(ic, u);
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "getRating");
                return "0";
            }

            return null;
        }

        private string getTicketRating(long ic, int u) => "0";

        internal string GetGoodsRating(long ic, int u)
        {
            var goods = PortalController.Entity.GetEntityByICU<FENDANIA.Shop.IQIGoods>(ic, u);
            // Zero is returned as "0" because the "#.0" pattern would print ".0". Other values
            // keep one decimal with the invariant dot, e.g. 4.5 gives "4.5" and 0.8 gives ".8".
            return goods.AverageRating == 0 ? "0" : goods.AverageRating.ToString("#.0", NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Returns "-1" when the current user is not an IQIUser, the user's stored rating for these
        /// goods when one exists, and "0" otherwise.
        /// </summary>
        internal string GetUserGoodsRating(long goodsIC, int goodsU)
        {
            if (!(PortalController.User.CurrentUser is IQIUser currentUser))
                return "-1";

            var condition = new FENDANIA.Portal.Data.SqlEntityCondition("LoginIC", currentUser.IC)
                .And("LoginU", currentUser.U, TELVINIA.Utils.Data.ComparsionOperator.Equals)
                .And("GoodsIC", goodsIC, TELVINIA.Utils.Data.ComparsionOperator.Equals)
                .And("GoodsU", goodsU, TELVINIA.Utils.Data.ComparsionOperator.Equals);

            var rating = EntityHelper.GetEntity<FENDANIA.Shop.IQIGoodsRating>(condition);
            return (rating?.RatingValue.ToString()) ?? "0";
        }

        private string getRatingCount(string entity, string sIC, string sU, string ratingValue)
        {
            try
            {
                long ic = long.Parse(sIC);
                int u = int.Parse(sU);
                // An empty value becomes -1, which means no filter on RatingValue; value=5 counts
                // only ratings of 5.
                int ratingIntValue = string.IsNullOrEmpty(ratingValue) ? -1 : int.Parse(ratingValue);
                switch (entity.ToLowerInvariant())
                {
                    case "ticket":
                        return getTicketRatingCount(ic, u, ratingIntValue);
                    case "goods":
                        return GetGoodsRatingCount(ic, u, ratingIntValue);
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "getRating");
                return "0";
            }

            return null;
        }

        private string getTicketRatingCount(long ic, int u, int ratingValue) => "0";

        internal string GetGoodsRatingCount(long ic, int u, int ratingValue)
        {
            // The count covers all users' ratings, yet a current IQIUser is still required;
            // without one, "-1" is returned.
            if (!(PortalController.User.CurrentUser is IQIUser currentUser))
                return "-1";

            var condition = new FENDANIA.Portal.Data.SqlEntityCondition("GoodsIC", ic)
                .And("GoodsU", u, TELVINIA.Utils.Data.ComparsionOperator.Equals);
            if (ratingValue > -1)
                condition = condition.And("RatingValue", ratingValue, TELVINIA.Utils.Data.ComparsionOperator.Equals);

            return EntityHelper.GetEntitiesCount<FENDANIA.Shop.IQIGoodsRating>(condition).ToString();
        }

        /// <summary>
        /// ic, u and rating are parsed with long.Parse and int.Parse, so bad input throws out of
        /// the handler. The rating is stored only if the ticket exists and the help-desk security
        /// service allows closing it.
        /// </summary>
        private void saveTicketRating(string ic, string u, string rating)
        {
            var ticket = PortalController.Entity.GetEntityByICU<FENDANIA.HelpDesk.IQIHelpDeskTicket>(long.Parse(ic), int.Parse(u));
            if (ticket is null)
                return;
            
            var security = PortalController.GetService<FENDANIA.HelpDesk.IHelpDeskSecurity>();
            if (security is null || !security.CanCloseTicket(ticket))
                return;

            ticket.SolutionRating = int.Parse(rating);
            EntityHelper.UpdateEntity(ticket);
        }

        private void saveGoodRating(string ic, string u, string sRating)
        {
            if (PortalController.User.IsAnonymous())
                return; // user isn't logged

            // Bad keys, and ratings outside 1..5, throw rather than return, so such a request
            // fails instead of ending with 200.
            if (!long.TryParse(ic, out long goodsIC) || !int.TryParse(u, out int goodsU) ||
                !int.TryParse(sRating, out int newRating) || newRating < 1 || newRating > 5)
            {
                throw new Exception($"Invalid value: \"{sRating}\". Must be in range 1..5.");
            }

            var currentUser = PortalController.User.CurrentUser as IQIUser;
            var condition = new FENDANIA.Portal.Data.SqlEntityCondition("LoginIC", currentUser.IC)
                .And("LoginU", currentUser.U, TELVINIA.Utils.Data.ComparsionOperator.Equals)
                .And("GoodsIC", goodsIC, TELVINIA.Utils.Data.ComparsionOperator.Equals)
                .And("GoodsU", goodsU, TELVINIA.Utils.Data.ComparsionOperator.Equals);

            // An existing row for this user and goods marks a re-rating, which replaces the old
            // value instead of adding a new one.
            var lastRating = EntityHelper.GetEntity<FENDANIA.Shop.IQIGoodsRating>(condition);

            var goods = PortalController.Entity.GetEntityByICU<FENDANIA.Shop.IQIGoods>(goodsIC, goodsU);
            var avgRating = goods.AverageRating;
            var oldCount = goods.RatingsCount;
            var newCount = oldCount;
            // A first rating adds one to the count: an average of 4 over 2 ratings plus a new 1
            // gives (4*2+1)/3 = 3 over 3.
            if (lastRating is null)
                newCount += 1;
            else
            {
                // A re-rating first removes the old value. An average of 4 over 2 with an old 5
                // becomes (8-5)/1 = 3 over 1, and adding a new 1 gives (3+1)/2 = 2 over 2. With a
                // single existing rating, the reset to 0 over 0 makes the result just the new
                // rating.
                if (oldCount == 1)
                {
                    avgRating = 0;
                    oldCount = 0;
                    newCount = 1;
                }
                else
                {
                    avgRating = (avgRating * oldCount - lastRating.RatingValue) / (oldCount - 1);
                    oldCount -= 1;
                }
            }
            var newAvgRating = (avgRating * oldCount + newRating) / newCount;
            goods.RatingsCount = newCount;
            goods.AverageRating = newAvgRating;
            EntityHelper.UpdateEntity(goods);

            // The rating row is written after the goods totals, so the totals rely on lastRating
            // as it was read above.
            if (lastRating is null)
            {
                var newGoodsRating = EntityHelper.CreateNewEntity<FENDANIA.Shop.IQIGoodsRating>();
                newGoodsRating.LoginIC = currentUser.IC;
                newGoodsRating.LoginU = currentUser.U;
                newGoodsRating.GoodsIC = goodsIC;
                newGoodsRating.GoodsU = goodsU;
                newGoodsRating.RatingValue = newRating;
                newGoodsRating.RatingDate = DateTime.Now;
                EntityHelper.SaveEntity(newGoodsRating);
            }
            else
            {
                lastRating.RatingValue = newRating;
                lastRating.RatingDate = DateTime.Now;
                EntityHelper.UpdateEntity(lastRating);
            }

            // The representative gets the same update, keyed on whether this user had rated the
            // variant, not the representative itself.
            if (goods.IsVariant)
            {
                var parent = goods.Representative;
                avgRating = parent.AverageRating;
                oldCount = parent.RatingsCount;
                newCount = oldCount;
                if (lastRating is null)
                    newCount += 1;
                else
                {
                    if (oldCount == 1)
                    {
                        avgRating = 0;
                        oldCount = 0;
                        newCount = 1;
                    }
                    else
                    {
                        avgRating = (avgRating * oldCount - lastRating.RatingValue) / (oldCount - 1);
                        oldCount -= 1;
                    }
                }
                newAvgRating = (avgRating * oldCount + newRating) / newCount;
                parent.RatingsCount = newCount;
                parent.AverageRating = newAvgRating;
                EntityHelper.UpdateEntity(parent);
            }
        }
    }
}
