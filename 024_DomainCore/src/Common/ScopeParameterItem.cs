/*
 * Holds a target id together with a TargetScope value.
 */
namespace Domain.Core.Common
{
  public class ScopeParameterItem
	{
		public int TargetId { get; set; }
		public TargetScope TargetScope { get; set; }
	}
}
