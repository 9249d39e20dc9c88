/*
 * A publish controller that keeps the selected sorting and record count, lists sorting attributes
 * as string triples for a token, and builds a Control for a post attachment chosen by id.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using TELVINIA.Utils.Configuration;
using FENDANIA.Portal;


namespace FENDANIA.Publish
{
    public interface IPublishController
    {
        string SelectedSorting { get; set; }
        int SelectedRecordCount { get; set; }

        IList<Tuple<string, string, string>> GetSortingAttributes(TokenInfo tokenInfo);

        Control GetAttachment(IQIPublishPost post, string attachmentId, TokenInfo tokenInfo);

    }
}
