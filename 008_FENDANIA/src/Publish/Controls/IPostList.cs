namespace FENDANIA.Publish.Controls
{
    public interface IPostList
    {
        // Gets or sets whether the post list is standalone or affected by current post filters 
        bool Standalone { get; set; }

        /// <summary>
        /// Filter applied to the list alongside the group and sorting settings.
        /// </summary>
        string FilterAttribute { get; set; }
        string FilterName { get; set; }
        string FilterOperator { get; set; }
        string FilterValue { get; set; }
        string HeaderTemplate { get; set; }
        string FooterTemplate { get; set; }
        string ItemsTemplate { get; set; }
        long GroupIC { get; set; }
        int GroupU { get; set; }
        int PageSize { get; set; }
        string SortBy { get; set; }
    }
}
