/*
 * Supplies custom editors for device address sub-properties by presentation type:
 * DeviceAddressChoice gets an enum editor whose options depend on the address data type, a
 * recognized number format gets a formatted number editor, and any other type gets null.
 */
using System;
using System.Linq;
using Bellero.Core.Localization;
using Bellero.Core.PropertyInspector;
using Bellero.ThemesShared.Controls;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
namespace Bellero.Core.Device
{
    /// <summary>
    /// This class provides an option to set a property editor for DeviceAddress ValueEditor attribute type = DeviceAddressChoice.
    /// </summary>
    public class DeviceAddressPropertyEditorProvider : PropertyEditorProvider
    {
        protected override PropertyEditorInfo GetPropertyEditorInfoOverride(PropertyEditorItemContext editorItemContext)
        {
            if (editorItemContext == null)
            {
                throw new ArgumentNullException(nameof(editorItemContext));
            }

            if (editorItemContext.PresentationType == "DeviceAddressChoice")
            {
                return GetDeviceAddressChoiceEditor(editorItemContext);
            }

            if (NumberFormats.IsValidFormat(editorItemContext.PresentationType))
            {
                return CreateEditorInfo(new FormattedNumberValueEditorPropertyItem(editorItemContext), EditorTemplateSelector.Instance.CommonTypeEditors?.NumberFormatEditor);
            }

            return null;
        }

        private PropertyEditorInfo GetDeviceAddressChoiceEditor(PropertyEditorItemContext editorItemContext)
        {
            // The definition's default value must be a DeviceAddressChoiceSelector, which supplies
            // both the option list and the fallback for a given data type.
            if (!(editorItemContext.GetPrimaryPropertyDefinition().DefaultValue is DeviceAddressChoiceSelector defaultValue))
            {
                throw new InvalidOperationException("Invalid DeviceAddress DefaultValue");
            }

            var propertyObject = editorItemContext.PropertyObjects[0];
            var currentValue = PrimitiveValueConverter.ConvertToString(editorItemContext.Value);
            // The data type stored on the property object decides the options, so choices follow
            // the variable's element type.
            var dataType = propertyObject.GetValueOrDefault("DeviceAddressDataType", string.Empty);
            var options = defaultValue.GetOptions(dataType);

            // The current value is matched by its text, falling back to the selector's default for
            // the data type, and the result is written to both property object and context.
            // Example: "3" among options "1","2" falls back to the default.
            var matchingEnumValue = options.FirstOrDefault(x => x.Value?.ToString() == currentValue) ?? defaultValue.GetDefaultValue(dataType);
            propertyObject.SetValue(editorItemContext.FullName, matchingEnumValue?.Value);
            editorItemContext.Value = matchingEnumValue?.Value;

            var enumEditor = new EnumPropertyEditorItem(editorItemContext, true);
            enumEditor.SetSupportedEnums(options);
            return CreateEditorInfo(enumEditor);
        }
    }
}
