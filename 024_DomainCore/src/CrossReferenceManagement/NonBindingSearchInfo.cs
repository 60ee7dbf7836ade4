/*
 * Adds to the shared search data the non-binding source kind, a security level filter and case
 * sensitivity.
 */
using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement
{
	public class NonBindingSearchInfo : SearchInfoBase
	{
		public NonBindingSourceType SearchType { get; set; }

		public SecurityLevelData SecurityLevelData { get; set; }

		public bool IsCaseSensitive { get; set; }
	}
}
