/*
 * Supplies the listeners that receive binding change notifications.
 */
using System.Collections.Generic;

namespace Domain.Core.BindingSystem
{
    interface IBindingListeners
    {
        internal IEnumerable<IBindingListener> GetListeners();
    }
}
