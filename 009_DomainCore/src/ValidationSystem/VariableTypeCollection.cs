/*
 * Indexes variable types for lookup by id and by full name and answers what primitive type a
 * complex type holds. The constructor builds the tree: types without a parent become root entries
 * keyed by full name, all others are appended to their parent's Children. Lookups by name only see
 * root types, while GetById sees every type. Results of the recursive primitive-type search are
 * memoized per type name in a concurrent dictionary, so repeated queries skip the tree walk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public class VariableTypeCollection : IVariableTypeCollection
	{
		private readonly IDictionary<Guid, VariableTypeInfo> _allTypes;
		private readonly Dictionary<string, VariableTypeInfo> _types = new Dictionary<string, VariableTypeInfo>();
		private readonly ConcurrentDictionary<string, VariableTypes> _firstPrimitiveTypeMap = new ConcurrentDictionary<string, VariableTypes>();

		public VariableTypeCollection(IDictionary<Guid, VariableTypeInfo> allTypes)
		{
			_allTypes = allTypes ?? throw new ArgumentNullException(nameof(allTypes));
			// Sorting by Order makes each parent's Children list come out in Order sequence. A
			// ParentId missing from allTypes makes the indexer throw; two roots with the same
			// FullName make Add throw ArgumentException.
			foreach (VariableTypeInfo info in allTypes.Values.OrderBy(t => t.Order))
			{
				if (!info.ParentId.HasValue)
				{
					_types.Add(info.FullName, info);
				}
				else
				{
					// This modifies the passed VariableTypeInfo objects, so building two
					// collections from the same infos appends each child twice.
					_allTypes[info.ParentId.Value].Children.Add(info);
				}
			}
		}

		/// <summary>
		/// Counts root types only; enumeration, Contains and CopyTo also cover only roots.
		/// </summary>
		public int Count => _types.Count;

		public bool IsReadOnly => true;

		public System.Collections.Generic.IEnumerator<VariableTypeInfo> GetEnumerator()
		{
			return _types.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(VariableTypeInfo item) => throw new NotSupportedException("Collection is read-only.");

		public void Clear() => throw new NotSupportedException("Collection is read-only.");

		public VariableTypeInfo GetById(Guid uniqueId)
		{
			return _allTypes.TryGetValue(uniqueId, out VariableTypeInfo value) ? value : null;
		}

		public VariableTypeInfo GetByName(string fullName)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException(nameof(fullName));
			}

			return _types.TryGetValue(fullName, out VariableTypeInfo value) ? value : null;
		}

		public bool Contains(VariableTypeInfo item)
		{
			return item != null && _types.ContainsKey(item.FullName);
		}

		public void CopyTo(VariableTypeInfo[] array, int arrayIndex) => _types.Values.CopyTo(array, arrayIndex);

		public bool Remove(VariableTypeInfo item) => throw new NotSupportedException("Collection is read-only.");

		public VariableTypes GetFirstPrimitiveElementType(string typeName)
		{
			// Enum.TryParse is case-sensitive here and also accepts numeric text, so "3" parses to
			// an enum value.
			if (Enum.TryParse(typeName, out VariableTypes primitive) && primitive != VariableTypes.Unknown)
			{
				return primitive;
			}

			// The result of the first search for a name is stored and reused, including an Unknown
			// result.
			return _firstPrimitiveTypeMap.GetOrAdd(typeName, _ =>
			{
				return FindFirstPrimitiveType(typeName);
			});
		}

		public string GetArrayElementType(string arrayName)
		{
			if (Enum.TryParse(arrayName, out VariableTypes primitive) && primitive != VariableTypes.Unknown)
			{
				return primitive.ToString();
			}

			return FindElementArrayType(arrayName);
		}

		private VariableTypes FindFirstPrimitiveType(string complexType)
		{
			if (Enum.TryParse(complexType, out VariableTypes primitive) && primitive != VariableTypes.Unknown)
			{
				return primitive;
			}

			VariableTypeInfo type = GetByName(complexType);

			if (type == null)
			{
				return VariableTypes.Unknown;
			}

			if (type.IsUdtArray)
			{
				// An array of a user type resolves through its element type.
				return FindFirstPrimitiveType(type.ElementTypeName);
			}

			// For a structure, children are searched depth-first in Order; the first one that
			// resolves to a known primitive wins. If none does, FirstOrDefault yields the enum's
			// default value.
			return type
				.Children
				.Select(childInfo => FindFirstPrimitiveType(childInfo.ElementTypeName))
				.FirstOrDefault(childType => childType != VariableTypes.Unknown);
		}

		private string FindElementArrayType(string complexType)
		{
			VariableTypeInfo info = GetByName(complexType);

			// Follows nested array types: if "A" is an array of "B" and "B" an array of "Int", the
			// loop stops when "Int" is not a root type and returns "Int".
			while (info?.IsUdtArray == true)
			{
				VariableTypeInfo child = GetByName(info.ElementTypeName);
				if (child == null)
				{
					return info.ElementTypeName;
				}

				info = child;
			}

			// A non-array type returns its Name (not FullName); an unknown name returns "Unknown".
			return info?.Name ?? VariableTypes.Unknown.ToString();
		}
	}
}
