/*
 * Serializable record of a change to one object: its type, sub-type, id and full name, the names
 * of its changed properties and the ids of its parents. The With methods add parents to this same
 * instance and return it, so calls can be chained without copying. FromPropertyObject builds a
 * record from an existing PropertyObject.
 */
using System;
using System.Collections.Generic;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common
{
	[Serializable]
	public class ChangeInfo
	{
		public ObjectType ObjectType { get; }
		public string SubType { get; }
		public Guid ObjectId { get; }
		public string ObjectFullName { get; set; }
		private HashSet<string> _propertyFullNames;

		/// <summary>
		/// The set is created on first read and compares ordinally and case-sensitively, so adding
		/// the same property name twice keeps one entry.
		/// </summary>
		public ICollection<string> PropertyFullNames
		{
			get
			{
				if (_propertyFullNames == null)
				{
					_propertyFullNames = new HashSet<string>(StringComparer.Ordinal);
				}

				return _propertyFullNames;
			}
		}

		public IList<Guid> ParentIds { get; } = new UniqueList<Guid>();

		public ChangeInfo(ObjectType objectType, Guid objectId, string objectFullName)
			: this(objectType, null, objectId, objectFullName)
		{
		}

		public ChangeInfo(ObjectType objectType, string subType, Guid objectId, string objectFullName)
		{
			ObjectType = objectType;
			ObjectId = objectId;
			SubType = subType;
			ObjectFullName = objectFullName ?? string.Empty;
		}

		public ChangeInfo(ObjectType objectType, string subType, Guid objectId, string objectFullName, Guid? parentId)
			: this(objectType, subType, objectId, objectFullName)
		{
			if (parentId.HasValue)
			{
				ParentIds.Add(parentId.Value);
			}
		}

		public ChangeInfo(ObjectType objectType, string subType, Guid objectId, string objectFullName, Guid? parentId1, Guid? parentId2)
			: this(objectType, subType, objectId, objectFullName)
		{
			if (parentId1.HasValue)
			{
				ParentIds.Add(parentId1.Value);
			}

			if (parentId2.HasValue)
			{
				ParentIds.Add(parentId2.Value);
			}
		}

		public ChangeInfo WithParent(Guid? parentId)
		{
			if (parentId.HasValue)
			{
				ParentIds.Add(parentId.Value);
			}

			return this;
		}

		public ChangeInfo WithParents(IList<Guid> parentIds)
		{
			// A null or empty list leaves the parents unchanged.
			if (parentIds == null || parentIds.Count == 0)
			{
				return this;
			}

			foreach (var p in parentIds)
			{
				ParentIds.Add(p);
			}

			return this;
		}

		/// <summary>
		/// Inserts at index 0 rather than appending, so the screen id comes before the parents
		/// already added.
		/// </summary>
		public ChangeInfo WithScreen(Guid screenId)
		{
			ParentIds.Insert(0, screenId);
			return this;
		}

		/// <summary>
		/// Parents are copied from obj.ParentIds first and the screen is put in front afterwards.
		/// For parents A and B and screen S, the list reads S, A, B.
		/// </summary>
		internal static ChangeInfo FromPropertyObject(PropertyObject obj, Guid? screenId = null)
		{
			var info = new ChangeInfo(obj.Type, obj.SubType, obj.UniqueId, obj.FullName).WithParents(obj.ParentIds);
			if (screenId != null)
			{
				info = info.WithScreen(screenId.Value);
			}
			return info;
		}
	}
}
