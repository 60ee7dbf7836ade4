/*
 * Builds the action item for a value block bound to a screen object. It chooses the object type
 * and property list by the kind of the first binding source. Taxon and CurrentScreen sources
 * become the "Parent" object with no object name. For Local sources,
 * MasterScreenBindingScriptGenerator rewrites the object name and first property, while other
 * sources have their properties formatted by sub type. Property parsing and formatting are
 * delegated to CodeGeneratorHelper, and the script-info method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    class ScreenObjectValueGenerator : IScriptGenerator
    {
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return Task.FromResult<object>(null);
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Value must be present and have at least one binding source; only the first source is
            // used.
            BindingValue value;
            if (!scriptBlock.TryGetValue("Value", out value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value", screenOutput);
            }

            var bindingSources = value.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            var bindingSource = bindingSources.First();
            string objectFullName = bindingSource.ObjectFullName;
            string propertyFullName = bindingSource.PropertyFullName;
            // A null or empty property path yields an empty list, so the later steps see no
            // properties.
            var properties = string.IsNullOrEmpty(propertyFullName)
                ? new List<object>()
                : CodeGeneratorHelper.GetObjectProperties(propertyFullName);
            
            string objectType;
            switch (bindingSource.ObjectType)
            {
                // Both kinds are addressed as Parent, so the bound object name is cleared and
                // never reaches the item.
                case ObjectType.Taxon:
                case ObjectType.CurrentScreen:
                    objectType = "Parent";
                    objectFullName = null;
                    // The properties are rewritten only when there are at least two and the first
                    // is "Parent"; a lone "Parent" stays as it is.
                    if (properties != null && properties.Count > 1 && properties[0].ToString() == "Parent")
                    {
                        properties = CodeGeneratorHelper.GetUpdatedScreenPropertyNames(properties);
                    }
                    break;
                default:
                    // For every other kind, the object type comes from the block's script type
                    // name, as in the other value generators.
                    objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
                    switch (bindingSource.ObjectType)
                    {
                        case ObjectType.Local:
                            // The first property is converted to a string and resolved into a new
                            // object name and first property. With no properties, the bound object
                            // name is kept.
                            if (properties.Count > 0)
                            {
                                (objectFullName, properties[0])
                                    = MasterScreenBindingScriptGenerator.GetMasterScreenBindingInfo(
                                        PrimitiveValueConverter.ConvertToString(properties.ElementAt(0)));
                            }
                            break;
                        default:
                            // Formatting uses the source's SubType and runs only when a property
                            // path exists; an empty path keeps the empty list.
                            if (!string.IsNullOrEmpty(propertyFullName))
                            {
                                properties = CodeGeneratorHelper.GetFormattedProperties(bindingSource.SubType, propertyFullName, properties);
                            }
                            break;
                    }
                    break;
            }

            var result = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = objectFullName
            };
            // The null check covers a helper returning null. With no properties, PropertyNames is
            // left as the item constructed it.
            if (properties != null && properties.Any())
            {
                result.PropertyNames.AddRange(properties);
            }
            return Task.FromResult<object>(result);
        }
    }
}
