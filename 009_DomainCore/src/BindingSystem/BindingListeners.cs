#nullable enable

using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

/// <summary>
///     Defines a dependency provider that provides the instances of <see cref="IBindingListener" /> to the binding
///     engine.
/// </summary>
internal class BindingListeners : IBindingListeners
{
    /// <summary>
    /// Holds the caller's list itself, so later changes to that list show through GetListeners.
    /// </summary>
    private readonly IList<IBindingListener> _bindingListeners;

    public BindingListeners(IList<IBindingListener> bindingListeners)
    {
        _bindingListeners = bindingListeners
                            ?? throw new ArgumentNullException(nameof(bindingListeners));
    }

    /// <summary>
    /// Implemented explicitly, so it can be called only through the IBindingListeners interface.
    /// </summary>
    IEnumerable<IBindingListener> IBindingListeners.GetListeners()
    {
        return _bindingListeners;
    }
}
