using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Creates the validators for an object type; a null result means the type has no validator of
    /// that kind.
    /// </summary>
    internal interface IValidatorFactory
    {
        IObjectCountValidator CreateTypeSpecificCountValidator(ObjectType objectType, string subType, IValidationContext validationContext, Guid? screenUniqueId);

        ICrossDataValidator CreateCrossDataValidator(ObjectType objectType, string subType, Guid? screenUniqueId, IValidationContext validationContext);

        IValidator CreateGenericPropertyValidator(ObjectType type, string subType, IValidationContext validationContext);

        IList<IBelleRoValidator> CreateBelleRoValidators(IValidationContext validationContext);

        IValidator CreateTypeSpecificPropertyValidator(ObjectType type, string subType, IValidationContext validationContext);
    }
}
