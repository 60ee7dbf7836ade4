/*
 * Wraps a named object together with the store information it is associated with. Both are
 * required, and StoreInfo is fixed once built.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.CompoundObjectManagement
{
	public class CompoundObject : PropertyObject, IStoreAssociated
	{
		internal CompoundObject(string name, StoreInfo storeInfo) : base(ObjectType.CompoundObject, name: name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			if (storeInfo == null) throw new ArgumentNullException(nameof(storeInfo));
			StoreInfo = storeInfo;
		}

		public StoreInfo StoreInfo { get; }
	}
}
