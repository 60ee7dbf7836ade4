/*
 * Supplies no objects for item-by-item validation and asks the run to count languages and user
 * languages in the store.
 */
using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem {
    internal class LanguageServiceValidator : BaseServiceValidator {
        public LanguageServiceValidator(IValidationContext validationContext) : base(validationContext) {
        }

        public override Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default) {
            // Returns an empty collection rather than null, so there is nothing to enumerate.
            return Task.FromResult<ICollection<ChangeInfoCollection>>(Array.Empty<ChangeInfoCollection>());
        }

        public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default) {
            // Both count entries are built from the object type alone, with no parent id list.
            return Task.FromResult<ICollection<CountValidationInfo>>(new List<CountValidationInfo> { new CountValidationInfo(ObjectType.LANGUAGE), new CountValidationInfo(ObjectType.USER_LANGUAGE) });
        }
    }
}
