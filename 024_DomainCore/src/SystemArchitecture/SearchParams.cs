/*
 * Pairs a search text with the Enums.SearchType that says how to match it.
 */
namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Search Params 
    /// </summary>
    public class SearchParams
    {
        public string SearchKey { get; set; }
        public Enums.SearchType SearchType { get; set; }
    }
}
