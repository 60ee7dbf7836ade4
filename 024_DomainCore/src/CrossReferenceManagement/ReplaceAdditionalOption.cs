/*
 * Holds one extra replace switch: whether text scripts are removed.
 */
namespace Domain.Core.CrossReferenceManagement
{
	public class ReplaceAdditionalOption
	{
		public bool RemoveTextScript { get; set; }
	}
}
