/*
 * Reads stored validation results. It returns models for one object or several by Guid within a
 * store, totals overall and per error level, counts matching a predicate with or without a store,
 * and pages of models as an async stream. Predicates are expression trees rather than delegates,
 * so an implementation can inspect and translate them instead of only running them.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public interface IValidationDataProviderService
    {
        Task<ValidationModelCollection> GetValidationDataByObjectIdAsync(Guid objectId, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task<ObjectValidationModelCollection> GetValidationDataByObjectIdsAsync(ICollection<Guid> objectIds, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task<int> GetAllCountAsync(CancellationToken cancellationToken = default);

        Task<IDictionary<ErrorLevel, int>> GetCountsByErrorTypeAsync(CancellationToken cancellationToken = default);

        Task<int> GetCountAsync(Expression<Func<ValidationModel, bool>> predicate, CancellationToken cancellationToken = default);
        
        Task<int> GetCountAsync(Expression<Func<ValidationModel, bool>> predicate, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        IAsyncEnumerable<ValidationModel> GetByPageAsync(PageRequest pageRequest, CancellationToken cancellationToken = default);
    }
}
