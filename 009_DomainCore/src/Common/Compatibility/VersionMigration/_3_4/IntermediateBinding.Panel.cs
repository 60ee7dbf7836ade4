/*
 * Carries a binding entity with the legacy binding dictionary it came from and its panel object;
 * unlike the screen variant, every property has a setter, so any part can be swapped after
 * construction.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    public class IntermediateBinding
    {
        public IntermediateBinding(
            BindingEntity bindingEntity,
            IDictionary<string, object> bindingDictionary,
            PropertyObject panel)
        {
            BindingEntity = bindingEntity;
            BindingDictionary = bindingDictionary;
            Panel = panel;
        }

        public BindingEntity BindingEntity { get; set; }
        public IDictionary<string, object> BindingDictionary { get; set; }
        public PropertyObject Panel { get; set; }
    }
}
