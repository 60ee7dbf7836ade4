/*
 * Supplies the validation system with the data-logging objects to check and with the object counts
 * to limit. GetObjectInfoToValidateAsync resolves the logging service for the context's store,
 * reads the all-logging root, loads the names and ids of the logging groups and reports the groups
 * plus the root as added objects in one collection. GetInfoForCountValidationAsync first gathers
 * the unique ids of the logging groups, then returns a count rule for logging groups and one for
 * group variables that carries those ids. Validation itself falls back to the base class's empty
 * result.
 */
namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Bellero.Shared.Extensions;
    using Domain.Core.Common;
    using Domain.Core.DataLoggingManagement;

    /// <summary>
    /// Вилидация данных журналирования.
    /// </summary>
    internal class DataLoggingServiceValidator : BaseServiceValidator
    {
        /// <summary>
        /// Location in Component Purpose Data.
        /// </summary>
        public const string DataLocation = "DataLocation";

        /// <summary>
        /// Field inside Component Purpose Data.
        /// </summary>
        public const string WriteDataTo = "ExportData.WriteDataTo";

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggingServiceValidator"/> class.
        /// </summary>
        /// <param name="validationContext">Application validation context.</param>
        public DataLoggingServiceValidator(IValidationContext validationContext)
            : base(validationContext)
        {
        }

        /// <summary>
        /// Data that need to be validated.
        /// </summary>
        /// <param name="cancellationToken">Cancellataion Token.</param>
        /// <returns>Change information of the data logging objects.</returns>
        public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
        {
            var logDataService = this.ValidationContext.ServiceFactory.GetService<ILoggingService>(this.ValidationContext.StoreInfo);
            // The root object is read first so its change entry can be appended after the groups.
            var allLogging = await logDataService.GetAllLoggingAsync(cancellationToken).ConfigureAwait(false);
            // The root is reported as ObjectType.AllLogging, separate from the per-group entries.
            var loggingChangeInfo = new ChangeInfo(ObjectType.AllLogging, allLogging.UniqueId, allLogging.Name);
            var objects = new ChangeInfoCollection(this.ValidationContext.StoreInfo);
            // The predicate x => true lets every LoggingGroup through; the names and ids are fully
            // listed before Select maps each to a DataLoggingGroup entry, and Concat places the
            // root last, so groups A and B yield A, B, then the root, all under ChangeType.Add.
            objects.AddRange(ChangeType.Add, (await logDataService.GetNamesAndIdsAsync<LoggingGroup>(x => true, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false)).Select(group => new ChangeInfo(ObjectType.DataLoggingGroup, group.UniqueId, group.Name)).Concat(new ChangeInfo[] { loggingChangeInfo }));
            // One collection is returned because every entry belongs to the context's single
            // store.
            return new ChangeInfoCollection[] { objects };
        }

        /// <inheritdoc />
        public override async Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
        {
            // The group ids are loaded before the list is built because the variable rule embeds
            // them.
            var parentIds = await this.GetParentIdsForObjectTypeAsync(cancellationToken).ConfigureAwait(false);
            // The DataLoggingGroup rule carries no parent ids, while the DataLoggingGroupVariable
            // rule gets the group ids, for example three Guids when three groups exist.
            return new List<CountValidationInfo>()
            {
                new CountValidationInfo(ObjectType.DataLoggingGroup, null, null),
                new CountValidationInfo(ObjectType.DataLoggingGroupVariable, null, parentIds),
            };
        }

        /// <summary>
        /// Not marked async: it hands back the task produced by the query, and the caller above
        /// awaits it.
        /// </summary>
        private Task<List<Guid>> GetParentIdsForObjectTypeAsync(CancellationToken cancellationToken)
        {
            // Passes null as the filter and projects each LoggingGroup to its UniqueId; nothing
            // runs until the list is requested.
            var allDataLogging = this.ValidationContext.ServiceFactory.GetService<ILoggingService>(this.ValidationContext.StoreInfo).GetByFilterAsync<LoggingGroup, Guid>(null, g => g.UniqueId, cancellationToken);
            // AsTask adapts the ToListAsync result to the declared Task<List<Guid>> return type.
            return allDataLogging.ToListAsync(cancellationToken).AsTask();
        }
    }
}
