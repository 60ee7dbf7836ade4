/*
 * Holds sources, targets and bindings as untyped lists that start empty and cannot be replaced, so
 * callers fill them in place.
 */
using System.Collections.Generic;

namespace Domain.Core.BindingSystem.Internal
{
    internal sealed class SerializableBindingData
    {
        public IList<object> Sources { get; } = new List<object>();
        public IList<object> Targets { get; } = new List<object>();
        public IList<object> Bindings { get; } = new List<object>();
    }
}
