/*
 * Builds the color editor's state from one or more property objects by reading each object's
 * "ColorIndexEnabled" and "Value" sub-properties under FullName. The primary object seeds
 * IsColorIndexEnabled and ColorValue, and every other object is compared against them. Any
 * mismatch sets HasDifferentValue, so the editor can show a mixed selection.
 */
using Bellero.Core.Controls;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Bellero.Core.PropertyInspector
{
    public class ColorPropertyEditorItemContext : PropertyEditorItemContext
    {
        public bool IsColorIndexEnabled { get; set; }

        public int ColorValue { get; set; }

        public ColorPropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition) :
            base(name, fullName, type, propertyObjects, primaryPropertyDefinition)
        {
        }

        protected override bool CheckAndPrepareForObjectOverride(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (editorContext == null)
            {
                throw new ArgumentNullException(nameof(editorContext));
            }

            // A missing flag reads as false, so an object without it counts as "index disabled"
            // when compared.
            var isColorIndexEnabled = propertyObject.GetValueOrDefault(FullName.AppendPropertyName("ColorIndexEnabled"), false);

            if (primaryObject)
            {
                // The primary object's flag is copied as is; the comparison below only means
                // something once this has run.
                IsColorIndexEnabled = isColorIndexEnabled;
            }
            else if (IsColorIndexEnabled != isColorIndexEnabled)
            {
                HasDifferentValue = true;
                // A mixed selection forces the index mode on rather than keeping the primary
                // object's value.
                IsColorIndexEnabled = true;
            }

            var colorValueObject = propertyObject.GetValue(FullName.AppendPropertyName("Value"));
            if (colorValueObject is BindingValue bindingValue)
            {
                // For a bound value, the binding's fallback stands in for the color, so the
                // comparison uses a concrete value.
                colorValueObject = bindingValue.FallbackValue;
            }

            // Anything that doesn't convert to an int is treated as the integer form of
            // transparent.
            var colorValue = colorValueObject.TryConvert(out int convertedColorValue) ? convertedColorValue : ColorUtility.ToValue(Colors.Transparent);

            if (primaryObject)
            {
                ColorValue = colorValue;
            }
            else if (colorValue != ColorValue)
            {
                HasDifferentValue = true;
                // -1 marks a mixed color, e.g. a primary red and a second blue give ColorValue -1
                // with HasDifferentValue set.
                ColorValue = -1;
            }

            return true;
        }
    }
}
