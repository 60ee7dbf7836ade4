namespace Domain.Core.Internals
{
    /// <summary> Holds query string and corresponding parameters for Pagination. </summary>
    internal class PaginationQueryString
    {
        /// <summary> Initializes new instance of <see cref="PaginationQueryString"/>. </summary>
        internal PaginationQueryString(string queryString, object[] parameters)
        {
            // Parameters carry the @PageSize and @Offset values referenced in QueryString. The
            // array is empty when no paging clause was added.
            QueryString = queryString;
            Parameters = parameters;
        }

        /// <summary> The query text. </summary>
        public string QueryString { get; }

        /// <summary> SQL Parameters to be passed with query. </summary>
        public object[] Parameters { get; }
    }
}
