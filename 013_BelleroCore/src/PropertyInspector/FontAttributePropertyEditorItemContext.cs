/*
 * Merges the bold, italic, underline and shadow-enabled flags of the selected property objects
 * into one font-attribute state. The primary object sets the flags and IsValueDefault, which is
 * true when all four are off. Each later object either matches that default-ness, or it marks the
 * selection as mixed and clears every flag. Once the selection is mixed, later objects are
 * skipped.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;

namespace Bellero.Core.PropertyInspector
{
    public class FontAttributePropertyEditorItemContext : PropertyEditorItemContext
    {
        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public bool IsUnderlined { get; set; }

        public bool IsShadowEnabled { get; set; }

        public FontAttributePropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition) :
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

            // After a default and a non-default object have been seen, no further object can
            // change the result, so the method returns at once.
            if (HasBothDefaultAndNonDefaultValue)
            {
                return true;
            }

            var isBold = propertyObject.GetValueOrDefault(FullName.AppendPropertyName("Bold"), false);
            var isItalic = propertyObject.GetValueOrDefault(FullName.AppendPropertyName("Italic"), false);
            var isUnderlined = propertyObject.GetValueOrDefault(FullName.AppendPropertyName("Underline"), false);
            // Shadow is a nested struct, so its flag is read from "Shadow.Enabled" rather than a
            // direct child.
            var isShadowEnabled = propertyObject.GetValueOrDefault(FullName.AppendPropertyName("Shadow").AppendPropertyName("Enabled"), false);

            var fontAttributesAreDefault = !isBold && !isItalic && !isUnderlined && !isShadowEnabled;

            if (!primaryObject)
            {
                // One side all off and the other not gives a mixed state; the flags are cleared
                // instead of guessing which object to show.
                if (IsValueDefault != fontAttributesAreDefault)
                {
                    IsValueDefault = false;
                    HasBothDefaultAndNonDefaultValue = true;
                    IsBold = false;
                    IsItalic = false;
                    IsUnderlined = false;
                    IsShadowEnabled = false;
                    return true;
                }
                else if (IsValueDefault)
                {
                    // Both objects are all off, so the flags stay false and there is nothing to
                    // combine.
                    return true;
                }

                // A flag stays set only if every object has it: primary bold+italic and second
                // bold-only leave IsBold true and IsItalic false.
                IsBold &= isBold;
                IsItalic &= isItalic;
                IsUnderlined &= isUnderlined;
                IsShadowEnabled &= isShadowEnabled;
                return true;
            }

            IsBold = isBold;
            IsItalic = isItalic;
            IsUnderlined = isUnderlined;
            IsShadowEnabled = isShadowEnabled;
            // This is the same test as fontAttributesAreDefault, applied to the primary object's
            // values.
            IsValueDefault = !IsBold && !IsItalic && !IsUnderlined && !IsShadowEnabled;
            return true;
        }
    }
}
