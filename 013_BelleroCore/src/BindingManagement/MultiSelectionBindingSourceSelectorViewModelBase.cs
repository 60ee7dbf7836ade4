/*
 * Marks a source selector that supports picking several bindings at once. A derived class must
 * wrap the chosen values into a BindingDialogResult.
 */
namespace Bellero.Core.BindingManagement
{
    using Domain.Core.PropertySystem;

    using System.Collections.Generic;

    public abstract class MultiSelectionBindingSourceSelectorViewModelBase : BindingSourceSelectorViewModelBase
    {
        public abstract BindingDialogResult GetBindingResult(IList<BindingValue> bindingValues);
    }
}
