/*
 * Builds the source side of a binding to equipment. It addresses the equipment under Equipments by
 * its full name minus the first dotted segment. With no source it returns an empty point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.CodeGeneration;

namespace Domain.Core.CodeGeneration
{
    internal class EquipmentBindingScriptGenerator : BindingScriptGeneratorBase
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
            var objectFullName = source.ObjectFullName;
            // Only the first segment is dropped: "A.B.C" becomes "B.C", and a name without a dot
            // is kept whole.
            var index = objectFullName.IndexOf('.');
            objectFullName = index == -1 ? objectFullName : objectFullName.Substring(index + 1);

            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Equipments", objectFullName },
                                       Property = properties
                                   });
        }

        #endregion
    }
}
