/*
 * Supplies the validation system with the alarm objects to check and with the object counts to
 * limit. GetObjectInfoToValidateAsync resolves the alarm service for the context's store, reads
 * the alarm-message root and the operation log, and reports both as added objects in one
 * collection. GetInfoForCountValidationAsync first gathers the unique ids of all alarm groups,
 * then returns a count rule for alarm classes and one for alarm message groups that carries those
 * ids. ValidateAsync is inherited from the base class, which returns an empty result.
 */
namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Bellero.Shared.Extensions;
    using Domain.Core.AlarmManagement;
    using Domain.Core.Common;

    /// <summary>
    /// Вилидация для сервиса управления аварийными сообщениями.
    /// </summary>
    internal class AlarmServiceValidator : BaseServiceValidator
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
        /// The base constructor rejects a null context, so the methods below can use
        /// ValidationContext without checking it.
        /// </summary>
        public AlarmServiceValidator(IValidationContext validationContext)
            : base(validationContext)
        {
        }

        /// <summary>
        /// Data that need to be validated.
        /// </summary>
        /// <param name="cancellationToken">Cancellataion Token.</param>
        /// <returns>Change information of the alarm objects.</returns>
        public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
        {
            var alarmService = this.ValidationContext.ServiceFactory.GetService<IAlarmService>(this.ValidationContext.StoreInfo);
            // The two reads are awaited one after the other, so the operation log is requested
            // only after the alarm root has arrived.
            var allAlarm = await alarmService.GetAllAlarmAsync(cancellationToken).ConfigureAwait(false);
            var operationLog = await alarmService.GetOperationLogAsync(cancellationToken).ConfigureAwait(false);
            var result = new ChangeInfoCollection(this.ValidationContext.StoreInfo);
            // Both objects are filed under ChangeType.Add, with the message root as AlarmMessage
            // and the log as OperationEventLogging.
            result.AddRange(ChangeType.Add, new ChangeInfo[] { new ChangeInfo(ObjectType.AlarmMessage, allAlarm.UniqueId, allAlarm.Name), new ChangeInfo(ObjectType.OperationEventLogging, operationLog.UniqueId, operationLog.Name) });
            // Returns a one-element array because all objects come from the single store in the
            // context.
            return new ChangeInfoCollection[] { result };
        }

        /// <inheritdoc />
        public override async Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
        {
            // The parent ids must be loaded before the list is built, because the second rule
            // embeds them.
            var parentIds = await this.GetParentIdsForObjectTypeAsync(cancellationToken).ConfigureAwait(false);
            // Only the AlarmMessageGroup rule gets parent ids; with two groups it would hold their
            // two Guids.
            return new List<CountValidationInfo>()
            {
                new CountValidationInfo(ObjectType.AlarmClass, null, null),
                new CountValidationInfo(ObjectType.AlarmMessageGroup, null, parentIds),
            };
        }

        private async Task<ICollection<Guid>> GetParentIdsForObjectTypeAsync(CancellationToken cancellationToken)
        {
            // Passes null as the filter and projects each AlarmGroup to its UniqueId; the query is
            // not awaited here, only materialized on the next line.
            var allAlarm = this.ValidationContext.ServiceFactory.GetService<IAlarmService>(this.ValidationContext.StoreInfo).GetByFilterAsync<AlarmGroup, Guid>(null, g => g.UniqueId, cancellationToken);
            return await allAlarm.ToListAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
