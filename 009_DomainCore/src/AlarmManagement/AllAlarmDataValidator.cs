/*
 * Runs a cross-object check when the AllAlarm object's HiLoStatusBehavior property changes.
 * ValidateAsync filters the change set, and on a match ValidateCoreAsync reads the current HiLo
 * status setting from the alarm service. It then walks the alarm groups and produces one entry for
 * each keep-active group, tied to that group's AlarmBehavior property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.AlarmManagement
{
    internal class AllAlarmDataValidator : ICrossDataValidator
    {
        private readonly IValidationContext _validationContext;

        public AllAlarmDataValidator(IValidationContext validationContext)
        {
            _validationContext = validationContext ?? throw new System.ArgumentNullException(nameof(validationContext));
        }

        public Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes)
        {
            if (changes == null)
            {
                throw new System.ArgumentNullException(nameof(changes));
            }

            // One matching change is enough to run the check. When none match, an empty array is
            // returned and the alarm service is never contacted.
            if (changes.Any(x => x.ObjectType == Common.ObjectType.AllAlarm && x.PropertyFullNames.Contains(nameof(HiLoStatusBehavior))))
            {
                return ValidateCoreAsync();
            }

            return Task.FromResult((ICollection<ErrorInfo>)System.Array.Empty<ErrorInfo>());
        }

        private async Task<ICollection<ErrorInfo>> ValidateCoreAsync()
        {
            // The service is resolved for the store named in the validation context, so the check
            // reads that store's current data.
            var alarmService = _validationContext.ServiceFactory.GetService<IAlarmService>(_validationContext.StoreInfo);
            // A null all-alarm result is treated as an error rather than as an empty
            // configuration.
            var allAlarm = await alarmService.GetAllAlarmAsync(CancellationToken.None).ConfigureAwait(false)
                ?? throw new System.ArgumentException("All Alarm should not be null");
            // If the property cannot be read as a HiLoStatusBehavior, validation stops with an
            // exception instead of returning errors.
            if (!allAlarm.TryGetValue<HiLoStatusBehavior>(nameof(HiLoStatusBehavior), out var hiLoStatusBehavior))
            {
                throw new System.InvalidOperationException("Invalid HiLoStatusBehavior value");
            }

            var errors = new List<ErrorInfo>();
            await alarmService.GetByFilterAsync<AlarmGroup>().ForEachAsync(lv =>
            {
                // Groups with any other behavior add nothing to the result.
                if (lv.AlarmBehavior == (int)AlarmGroupBehavior.KEEPACTIVE)
                {
                    // An entry is added for each keep-active group either way: Valid when the HiLo
                    // status is Persistent, Warn otherwise, so a previous warning can be replaced
                    // by a pass.
                    errors.Add(CreateError(hiLoStatusBehavior == HiLoStatusBehavior.Persistent ? ErrorLevel.Valid : ErrorLevel.Warn, lv.FullName, lv.UniqueId));
                }
            }, false, CancellationToken.None).ConfigureAwait(false);
            return errors;
        }

        /// <summary>
        /// Each entry uses the same message key and targets the group's AlarmBehavior property,
        /// identified by the group's full name and unique id.
        /// </summary>
        private static ErrorInfo CreateError(ErrorLevel errorLevel, string alarmGroupName, System.Guid uniqueId)
        {
            return new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ErrorMessageKey = "ERROR_MESSAGE_MANDATEACK_ERROR_FOR_KEEPACTIVE",
                ObjectFullName = alarmGroupName,
                ObjectUniqueId = uniqueId,
                ObjectType = Common.ObjectType.AlarmGroup,
                PropertyFullName = nameof(AlarmGroup.AlarmBehavior)
            };
        }
    }
}
