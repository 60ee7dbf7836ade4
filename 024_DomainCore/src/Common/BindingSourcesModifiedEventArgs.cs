/*
 * Event payload listing the bindings whose sources were modified, together with rename details and
 * the store information.
 */
using System;
using System.Collections.Generic;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common
{
	public class BindingSourcesModifiedEventArgs : EventArgs, IEventPayload
	{
		public BindingSourcesModifiedEventArgs(ICollection<Binding> modifiedBindings, NameChangeInfo nameChangeInfo, StoreInfo storeInfo)
		{
			// Bindings and store info must be non-null; a null NameChangeInfo becomes an empty
			// one, so handlers never see null.
			StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));

			ModifiedBindings = modifiedBindings ?? throw new ArgumentNullException(nameof(modifiedBindings));

			NameChangeInfo = nameChangeInfo ?? new NameChangeInfo();
		}

		public ICollection<Binding> ModifiedBindings { get; }
		public NameChangeInfo NameChangeInfo { get; }
		public StoreInfo StoreInfo { get; }
	}
}
