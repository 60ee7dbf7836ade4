/*
 * Caches the output primitive type of each converter by id, so that ConverterFunctions is queried
 * through the validation context only on a cache miss. The concurrent map lets callers share one
 * instance, and two simultaneous misses for the same id may both run the query.
 */
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    internal sealed class ConverterTypeCache : IConverterTypeCache
    {
        private readonly ValidationContext _validationContext;

        private readonly ConcurrentDictionary<Guid, PrimitiveType> _converterIdTypeMap =
            new ConcurrentDictionary<Guid, PrimitiveType>();

        public ConverterTypeCache(ValidationContext validationContext)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        }

        public async Task<PrimitiveType> GetConverterOutputTypeAsync(Guid converterId, CancellationToken cancellationToken = default)
        {
            if (_converterIdTypeMap.TryGetValue(converterId, out var primitiveType))
            {
                return primitiveType;
            }

            primitiveType = await ConverterFunctions.GetConverterOutputTypeAsync(converterId, _validationContext).ConfigureAwait(false);
            // TryAdd keeps an existing entry, so a duplicate result is discarded but still
            // returned to its caller.
            _converterIdTypeMap.TryAdd(converterId, primitiveType);

            return primitiveType;
        }
    }
}
