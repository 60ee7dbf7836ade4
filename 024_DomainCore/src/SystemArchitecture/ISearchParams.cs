/*
 * Pairs a settable search key with a settable SearchType.
 */
using static Domain.Core.SystemArchitecture.Enums;

namespace Domain.Core.SystemArchitecture
{
	public interface ISearchParams
    {
        string SearchKey { get; set; }
        SearchType SearchType { get; set; }
    }
}
