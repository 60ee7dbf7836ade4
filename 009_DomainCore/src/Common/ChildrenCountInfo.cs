/*
 * Pairs a parent's id and name, fixed at construction, with a child count that callers may change
 * afterwards.
 */
using System;

namespace Domain.Core.Common
{
	internal sealed class ChildrenCountInfo
	{
		public ChildrenCountInfo(Guid parentId, string parentName, int childrenCount)
		{
			ParentId = parentId;
			ParentName = parentName;
			ChildrenCount = childrenCount;
		}

		public Guid ParentId { get; }
		public string ParentName { get; }
		public int ChildrenCount { get; set; }
	}
}
