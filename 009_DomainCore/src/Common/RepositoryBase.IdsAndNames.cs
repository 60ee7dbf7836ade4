/*
 * Reads entity ids from the database, either by list position or by name, and each call opens its
 * own context and disposes it when done. GetIds queries only the span from the lowest to the
 * highest requested position, then keeps rows by position in memory. GetUniqueIdAndNames streams
 * id and name pairs as the rows arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common;

internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
    where TModel : class, IUniqueModel
    where TEntity : class, IEntity
{
    public async Task<IList<Guid>> GetIds(RangeCollection ranges, PageRequest pageRequest, bool onlyParents, CancellationToken cancellationToken)
    {
        var retV = new List<Guid>();
        // With no ranges there are no positions to match, so no query is run and the result is
        // empty.
        if (ranges.Count == 0) return retV;

        var isHierarchicalEntity = IsHierarchicalEntity();

        var dbContext = CreatePagingDbContext();

        var set = dbContext.Set<TEntity>();

        await using var dbContextDisposal = dbContext.ConfigureAwait(false);

        var minMaxRange = GetMinMaxRange(ranges);
        var queryString = CreateRangeQueryString(pageRequest, minMaxRange, dbContext);

        var query = set.FromSqlRaw(Utils.EscapeSqLiteSpecialCharacters(queryString.QueryString), queryString.Parameters);

        // ParentId is read only for hierarchical entities. For other entities it stays null, so
        // the onlyParents check never drops their rows.
        IQueryable<NameIdPair> nameIdPairs = isHierarchicalEntity
            ? query.Select(v => new NameIdPair
            {
                UniqueId = v.UniqueId,
                ParentId = ((IHierarchicalEntity)v).ParentId
            })
            : query.Select(v => new NameIdPair
            {
                UniqueId = v.UniqueId
            });

        // The counter starts at the span's first position and advances on every row, including
        // rows dropped below. For example, ranges 3–4 and 7 read rows 3 to 7 and keep rows 3, 4
        // and 7.
        var index = minMaxRange.StartIndex;
        
        await foreach (var nameIdPair in nameIdPairs.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            if (ranges.Contains(index++))
            {
                // A row passes as a parent when its ParentId is null or Guid.Empty.
                if (onlyParents && nameIdPair.ParentId is {} && nameIdPair.ParentId!.Value.Equals(Guid.Empty) == false) continue;
                retV.Add(nameIdPair.UniqueId);
            }
        }

        return retV;
    }
    
    public async IAsyncEnumerable<NameIdPair> GetUniqueIdAndNames(ICollection<string> names, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var dbContext = CreateViewDbContext();

        await using var dbContextDisposal = dbContext.ConfigureAwait(false);

        var set = dbContext.Set<TEntity>().AsNoTracking();

        // A name with no matching entity adds nothing. A repeated name does not repeat rows,
        // because the names only filter the entities.
        var entries = set.Where(e => names.Contains(((INamedEntity)e).Name))
            .Select(e => new NameIdPair
            {
                UniqueId = e.UniqueId,
                Name = ((INamedEntity)e).Name
            })
            .AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false);

        await foreach (var entry in entries)
        {
            yield return entry;
        }
    }
}
