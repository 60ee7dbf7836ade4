/*
 * Internal async lookup of a converter's primitive output type by its Guid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	internal interface IConverterTypeCache
    {
        Task<PrimitiveType> GetConverterOutputTypeAsync(Guid converterId, CancellationToken cancellationToken = default);
    }
}
