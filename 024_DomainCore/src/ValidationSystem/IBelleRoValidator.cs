/*
 * Declares three cancellable asynchronous queries, each returning a collection: validation
 * results, collections of change info to check, and the information for count validation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Non-inline validation of one service's data.
    /// </summary>
    internal interface IBelleRoValidator
    {
        Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default);

        Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default);

        Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default);
    }
}
