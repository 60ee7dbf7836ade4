/*
 * Before variable types are deleted, records as deleted each non-symbol variable whose data type
 * is one of them, and each non-symbol type that uses one as its element type. Full names of the
 * doomed types are read first, then two untracked queries stream matches into the caller's change
 * result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Threading;

using Domain.Core.Common;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <summary>
        /// The delete query is read here, so it must still return the rows to be removed when this
        /// runs.
        /// </summary>
        private static async Task ReportDeletedVariableTypesAsync(DbContext dbContext, IQueryable<VariableTypeEntity> deleteQuery, ChangeResult changeResult, CancellationToken cancellationToken = default(CancellationToken))
        {
            //Setting changeInfo reporting for deleted variable types
            var variableTypesNamesToDelete = await deleteQuery.Select(e => new VariableTypeEntity
            {
                Name = e.Name,
                ParentName = e.Parent.Name,
                FolderName = e.Folder.Name
            }).Select(x => VariableType.GetVariableTypeFullName(x.FolderName, x.ParentName, x.Name)).ToListAsync(cancellationToken).ConfigureAwait(false);

            // Matching compares full-name strings built by GetVariableTypeFullName from folder,
            // parent and type names; variables without a data type never match.
            var variablesChangeQuery = dbContext.Set<VariableEntity>().AsNoTracking().Where(x => !x.IsSymbolVariable && x.DataType != null && variableTypesNamesToDelete.Contains(x.DataType))
                .Select(e => new Common.ChangeInfo(ObjectType.Variable, null, e.UniqueId, e.Name, e.ParentId, e.RootParentId)).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false);

            await foreach (var v in variablesChangeQuery)
            {
                changeResult.Changes.Add(ChangeType.Deleted, v);
            }

            // Element-type users with an empty dimension and no parent are not reported.
            var arrayTypeChangeQuery = dbContext.Set<VariableTypeEntity>().AsNoTracking()
                .Where(x => !x.IsSymbolType && x.ElementTypeName != null && variableTypesNamesToDelete.Contains(x.ElementTypeName)
                    && (!string.IsNullOrEmpty(x.Dimension) || x.ParentId != null))
                .Select(e => new Common.ChangeInfo(ObjectType.VariableType, null, e.UniqueId, e.Name, e.ParentId)).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false);

            await foreach (var v in arrayTypeChangeQuery)
            {
                changeResult.Changes.Add(ChangeType.Deleted, v);
            }
        }
    }
}
