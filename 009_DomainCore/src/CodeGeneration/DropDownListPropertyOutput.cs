/*
 * Produces the output for a drop-down list's Items, turning each item into an entry keyed Item.
 * Shadow goes to the base implementation, Items is handled here, and every other property is
 * returned unhandled with ignore set. Plain item values are copied, and struct items are unwrapped
 * to their Item child. Bound items become a language id, a zero placeholder or an empty object,
 * depending on the binding type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    using Bellero.Shared.Extensions;

    internal class DropDownListPropertyOutput : ScreenObjectPropertyGenerator
    {
        private const string ItemKey = "Item";

        public DropDownListPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            if (property.Name == "Shadow")
            {
                return base.GeneratePropertyOutputOverride(property, screenOutput);
            }

            if (property.Name != "Items")
            {
                return
                    Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((false, true,
                        property.Name, null));
            }

            // An Items value that is not a PropertyCollection still counts as handled and is
            // emitted as an empty list.
            if (PropertyObject.GetValue(property.Name) is not PropertyCollection itemCollectionPropertyCollection)
            {
                return
                    Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((true, false,
                        property.Name, new List<object>()));
            }

            var values = new List<object>();

            itemCollectionPropertyCollection.ForEach(item =>
            {
                var propertyValue = item.GetValue();

                // Items property has advanced options applied, drillDownwards to "Item" which the actual property value
                // - Some property are of type Struct which the property value is inside the ones of its children such as
                //   BinderingValue or StructProperty
                if (propertyValue is StructProperty propertyStruct)
                {
                    var itemProperty = propertyStruct.GetDirectProperty(ItemKey);
                    // A struct without an Item child keeps the struct itself as the value.
                    if (itemProperty is not null)
                    {
                        propertyValue = itemProperty.GetValue();
                    }
                }

                if (propertyValue is BindingValue bindingValue)
                {
                    AddBasedOnBindingType(bindingValue, values);
                }
                else
                {
                    values.Add(new PropertyOutput
                    {
                        { ItemKey, propertyValue }
                    });
                }
            });

            return
                Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((true, false,
                    property.Name, values));
        }

        /// <summary>
        /// Only Language bindings can drop an item. The text before the first colon is parsed and
        /// kept only when it is above zero. For example, "12:Yes" gives Item 12, while a prefix
        /// that parses to zero or less adds nothing, so the list can end up shorter than the
        /// collection.
        /// </summary>
        private static void AddBasedOnBindingType(BindingValue bindingValue, List<object> values)
        {
            switch (bindingValue.BindingType)
            {
                case BindingType.Language:
                    {
                        var languageValue =
                            GetLanguageId(bindingValue.BindingText).TryParseToInt32OrDefault();
                        if (languageValue > 0)
                        {
                            values.Add(new PropertyOutput
                            {
                                { ItemKey, languageValue }
                            });
                        }

                        break;
                    }

                case BindingType.VariableType:
                case BindingType.ObjectTagPoint:
                    {
                        values.Add(new PropertyOutput
                        {
                            { ItemKey, 0 }
                        });
                        break;
                    }

                default:
                    // Other binding types add a bare object with no Item key, which still takes up
                    // a position in the list.
                    values.Add(new object());
                    break;
            }
        }

        /// <summary>
        /// Returns the text before the first colon: "5:Open" gives "5", text without a colon is
        /// returned whole, and a leading colon gives an empty string.
        /// </summary>
        private static string GetLanguageId(string bindingText)
        {
            int startIndex = bindingText.IndexOf(':');
            if (startIndex < 0)
            {
                return bindingText;
            }

            return startIndex == 0 ? string.Empty : bindingText.Substring(0, startIndex);
        }
    }
}
