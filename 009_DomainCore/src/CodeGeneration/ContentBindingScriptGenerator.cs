/*
 * Builds the source side of a binding to a content object. It binds either to the enclosing Parent
 * or to an object named after the source's object type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.CodeGeneration;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class ContentBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();

            if (source is null)
            {
                return Task.FromResult(new BindingPointItem());
            }

            var properties = GetProperties(source.PropertyFullName);

            // Parent is matched case-insensitively and needs a second segment; only that segment
            // is kept. ScreenID in any casing is written as ScreenId, so [parent, SCREENID, X]
            // gives Object [Parent] and Property [ScreenId].
            if (properties.Count() > 1 && PrimitiveValueConverter.ConvertToString(properties[0]).Equals("Parent", StringComparison.OrdinalIgnoreCase))
            {
                var propertiesName = PrimitiveValueConverter.ConvertToString(properties[1]).Equals("ScreenID", StringComparison.OrdinalIgnoreCase) ? "ScreenId" : properties[1];

                return Task.FromResult(new BindingPointItem
                           {
                               Object = new List<string> { "Parent" },
                               Property = new List<object> { propertiesName }
                           });
            }

            // Otherwise the object type's enum name becomes the object and the full parsed path
            // becomes the property.
            return Task.FromResult(new BindingPointItem
            {
                Object = new List<string> { source.ObjectType.ToString() },
                Property = properties
            });
        }

        #endregion
    }
}
