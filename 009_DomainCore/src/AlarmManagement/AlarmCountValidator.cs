/*
 * Checks object counts against target limits, either for the total number of alarm groups or for
 * alarms per group. The object type given at construction chooses which check runs. Each check
 * returns an ErrorInfo even when the limit holds, using NoError in that case, and passes the limit
 * as the message parameter. Any other object type yields an empty collection. The per-group check
 * resolves the alarm service for the current store, loads metadata for the requested groups and
 * counts each group's alarms in turn.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmCountValidator : IObjectCountValidator
    {
        public AlarmCountValidator(ObjectType objectType,IValidationContext validationContext, ITargetLimits targetLimits)
        {
            _targetLimits = targetLimits ?? throw Exceptions.ArgumentNull(nameof(targetLimits));
            _objectType = objectType;
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        }
        public Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            // parentIds is used only for Alarm, where it names the alarm groups whose alarms are
            // counted. The group total ignores it.
            return _objectType switch
            {
                ObjectType.AlarmGroup => ValidateAlarmGroupCountAsync(),
                ObjectType.Alarm => ValidateAlarmCountPerGroupAsync(parentIds),
                _ => Task.FromResult((ICollection<ErrorInfo>)Array.Empty<ErrorInfo>())
            };
        }

        private async Task<ICollection<ErrorInfo>> ValidateAlarmGroupCountAsync()
        {
            var count = await _validationContext.Cache.GetAllCountAsync(ObjectType.AlarmGroup).ConfigureAwait(false);
            return new[]
            {
                new ErrorInfo
                {
                    // Reaching the limit is allowed: with a limit of 10, a count of 10 gives
                    // NoError and a count of 11 gives Error.
                    ErrorLevel = ((count > _targetLimits.AlarmGroup) ? ErrorLevel.Error : ErrorLevel.NoError),
                    ErrorMessageKey = "ERROR_MAX_ALARMGROUPCOUNT",
                    ObjectType = ObjectType.AlarmManagement,
                    Metadata = new Dictionary<string, object>
                    {
                        ["Parameters"] = new List<Object> { _targetLimits.AlarmGroup }
                    }
                }
            };
        }

        private async Task<ICollection<ErrorInfo>> ValidateAlarmCountPerGroupAsync(ICollection<Guid> parentIds)
        {
            var service = _validationContext.ServiceFactory.GetService<IAlarmService>(_validationContext.StoreInfo);
            var alarmGroups = await service.GetSourceMetadataAsync<AlarmGroup>(parentIds).ConfigureAwait(false);
            var errorResults = new List<ErrorInfo>(alarmGroups.Count + 1);
            // Groups are checked one after another, each awaiting its own count query. Only groups
            // present in the returned metadata produce an entry.
            foreach (var alarmGroupInfo in alarmGroups.Values)
            {
                var errorInfo = await ValidateAlarmCountAsync(alarmGroupInfo, service).ConfigureAwait(false);
                errorResults.Add(errorInfo);
            }
            return errorResults;
        }

        private async Task<ErrorInfo> ValidateAlarmCountAsync(ObjectMetadata alarmGroupInfo, IAlarmService alarmService)
        {
            // Alarms are matched by AlarmGroupId, so the count covers only this group's alarms.
            var count = await alarmService.GetCountAsync<AlarmObject>(x => x.AlarmGroupId.Equals(alarmGroupInfo.UniqueId)).ConfigureAwait(false);
            // The result carries the group's id, full name and parent ids, so it is reported
            // against the alarm group rather than against a single alarm.
            return new ErrorInfo
            {
                ErrorMessageKey = "ERROR_MAX_ALARMCOUNT",
                ErrorLevel = (count > _targetLimits.AlarmPerGroup ? ErrorLevel.Error : ErrorLevel.NoError),
                ObjectType = ObjectType.AlarmGroup,
                ObjectUniqueId = alarmGroupInfo.UniqueId,
                ObjectFullName = alarmGroupInfo.ObjectFullName,
                ParentIds = alarmGroupInfo.ParentIds,
                Metadata = new Dictionary<string, object>
                {
                    ["Parameters"] = new Object[] { _targetLimits.AlarmPerGroup }
                }
            };
        }

        private readonly IValidationContext _validationContext;
        private readonly ITargetLimits _targetLimits;
        /// <summary>
        /// The object type is set once in the constructor and fixes which check ValidateCountAsync
        /// runs for the lifetime of this instance.
        /// </summary>
        private readonly ObjectType _objectType;
    }
}
