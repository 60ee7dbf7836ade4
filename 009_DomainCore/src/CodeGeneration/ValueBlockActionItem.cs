/*
 * Identifies an object by type, name and id; its PropertyNames list starts empty and cannot be
 * replaced.
 */
namespace Domain.Core.CodeGeneration
{
	internal class ValueBlockActionItem
	{
		public string ObjectType { get; set; }
		public string ObjectName { get; set; }
		public long ObjectId { get; set; }

		public System.Collections.Generic.IList<object> PropertyNames { get; } = new System.Collections.Generic.List<object>();
	}
}
