using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Validates the properties of one object; a null property list means all properties.
    /// </summary>
    internal interface IValidator
    {
        Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues);
    }
}
