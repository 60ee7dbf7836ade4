/*
 * An immutable pair of a binding type and the property editor item it applies to, built by
 * BindingCommandConverter. The editor item is required, and passing null throws
 * ArgumentNullException.
 */
namespace Bellero.Core.BindingManagement
{
    using System;

    using Domain.Core.BindingSystem;

    using Bellero.Core.PropertyInspector;

    public class BindingCommandParameter
    {
        public BindingCommandParameter(BindingType bindingType, PropertyEditorItem propertyEditorItem)
        {
            BindingType = bindingType;
            PropertyEditorItem = propertyEditorItem ?? throw new ArgumentNullException(nameof(propertyEditorItem));
        }

        public BindingType BindingType { get; }

        public PropertyEditorItem PropertyEditorItem { get; }
    }
}
