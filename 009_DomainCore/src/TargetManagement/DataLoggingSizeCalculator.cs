/*
 * Estimates the bytes a store's logging database needs and returns them as a double.
 * CalculateSizeAsync counts the logging groups first and returns 0 when there are none. Otherwise
 * it builds a group-to-variable id map from bindings through GetGroupVariableIdMap and asks the
 * variable service for the size of each group's variables. The total is one database header plus,
 * for each group, a group header and its record size times MaxRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;

namespace Domain.Core.TargetManagement
{
    internal class DataLoggingSizeCalculator : ISizeCalculator
    {
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// These are fixed byte overheads: one database header, one header per group and one header
        /// per record.
        /// </summary>
        public const int LoggingDbHeaderSize = 2048;
        public const int LoggingGroup_FolderName_MaxLength = 256;
        public const int LoggingGroupHeaderSize = 2048;
        public const int LoggingRecordHeaderSize = 43;

        public DataLoggingSizeCalculator(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
        }

        public virtual async Task<double> CalculateSizeAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            double totalSize = 0;

            var variableService = _serviceFactory.GetService<IVariableService>(storeInfo);
            var loggingService = _serviceFactory.GetService<ILoggingService>(storeInfo);

            // With no groups, the result is 0 and no database header is added.
            var loggingGroupCount = await loggingService.GetAllCountAsync<LoggingGroup>(cancellationToken)
                .ConfigureAwait(false);
            if (loggingGroupCount == 0)
                return totalSize;

            totalSize += LoggingDbHeaderSize;

            // All groups are summed here, including unnamed ones, as the logging database holds them
            // all.
            var loggingGroups =
                await loggingService.GetByFilterAsync<LoggingGroup>(cancellationToken: cancellationToken).ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

            // The map is built once, before the loop; a group missing from it, or mapped to an
            // empty id list, keeps a variable size of 0.
            var groupVariableIdMap = await GetGroupVariableIdMap(storeInfo, cancellationToken).ConfigureAwait(false);

            foreach (var loggingGroup in loggingGroups)
            {
                double variableRecordSize = 0;

                if (groupVariableIdMap.TryGetValue(loggingGroup.UniqueId, out var variableIds) && variableIds.Count > 0)
                {
                    variableRecordSize = await variableService.CalculateVariableSizeAsync(variableIds, cancellationToken).ConfigureAwait(false);
                }

                // The record header is added even when a group has no variables. Example:
                // variables of 20 bytes and MaxRecord 10 give (20 + 43) * 10 + 2048 = 2678 for the
                // group, so one such group makes the total 2048 + 2678 = 4726.
                double variablesloggingRecordSize = variableRecordSize + LoggingRecordHeaderSize;

                totalSize += (variablesloggingRecordSize * loggingGroup.MaxRecord) + LoggingGroupHeaderSize;
            }

            return totalSize;
        }

        /// <summary>
        /// Each key is the first parent id of a binding's target, and each value is the object id
        /// of that binding's first source.
        /// </summary>
        private async Task<MultiValueDictionary<Guid, Guid>> GetGroupVariableIdMap(Domain.Core.Common.StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            var result = new MultiValueDictionary<Guid, Guid>();
            var bindingService = _serviceFactory.GetService<IBindingServiceInternal>(storeInfo);

            IList<IdPair> idPairs = await bindingService.GetByTargetFilterAsync<IdPair>(
                t => t.ObjectType == ObjectType.Variable,
                b => (int)b.Type == (int)BindingType.DirectLink && b.BindingSources[0].ObjectId != null,
                b => new IdPair(b.BindingTarget.ParentIds[0], b.BindingSources[0].ObjectId.Value),
                cancellationToken
            ).ConfigureAwait(false);

            foreach (var idPair in idPairs)
            {
                result.Add(idPair.LoggingGroupId, idPair.VariableId);
            }

            return result;
        }

        /// <summary>
        /// This is the projection result for one matching binding, and GetGroupVariableIdMap adds
        /// it to the map as a key and value pair.
        /// </summary>
        private sealed class IdPair
        {
            public IdPair(Guid loggingGroupId, Guid variableId)
            {
                LoggingGroupId = loggingGroupId;
                VariableId = variableId;
            }
            public Guid LoggingGroupId { get; }
            public Guid VariableId { get; }
        }
    }
}
