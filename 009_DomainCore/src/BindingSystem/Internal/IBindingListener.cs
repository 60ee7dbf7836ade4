/*
 * Contract for objects notified asynchronously of a batch of binding changes.
 */
using System.Threading.Tasks;

namespace Domain.Core.BindingSystem
{
    interface IBindingListener
    {
        internal Task NotifyBindingChangesAsync(BindingChanges bindingChanges);
    }
}
