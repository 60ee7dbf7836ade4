/*
 * Bundles a binding entity, the raw legacy binding dictionary it came from and the owning screen
 * object; all three are fixed at construction, though the objects they refer to can still be
 * changed.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class IntermediateBinding
    {
        public IntermediateBinding(BindingEntity bindingEntity, IDictionary<string, object> bindingDictionary, PropertyObject screen)
        {
            this.BindingEntity = bindingEntity;
            this.BindingDictionary = bindingDictionary;
            this.Screen = screen;
        }

        public BindingEntity BindingEntity { get; }

        public IDictionary<string, object> BindingDictionary { get; }

        public PropertyObject Screen { get; }
    }
}
