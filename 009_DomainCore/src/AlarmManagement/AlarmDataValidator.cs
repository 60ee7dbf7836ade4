/*
 * Checks all alarms in the current store for two problems that span records: a variable assigned
 * more than once, and analog alarm limits whose values are out of order for their alarm types.
 * ValidateCoreAsync streams every alarm from the alarm service, registers each one in a duplicate
 * map and groups it by the part of its name before the last dot. Once the stream ends, the
 * non-digital records in each group are compared in pairs. The HasValueError flag on each
 * AlarmInfo stops a record from being reported more than once. Duplicate warnings come first in
 * the returned list, followed by value warnings.
 */
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmDataValidator : ICrossDataValidator
    {
        private readonly IValidationContext _validationContext;

        public AlarmDataValidator(IValidationContext validationContext)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        }

        /// <summary>
        /// The changes sequence is only checked for null and never enumerated, so every stored
        /// alarm is validated, whichever ones changed.
        /// </summary>
        public Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes)
        {
            if (changes == null) throw new ArgumentNullException(nameof(changes));

            return ValidateCoreAsync();
        }

        private async Task<ICollection<ErrorInfo>> ValidateCoreAsync()
        {
            var alarmService = _validationContext.ServiceFactory.GetService<IAlarmService>(_validationContext.StoreInfo);
            List<ErrorInfo> errors = new List<ErrorInfo>();
            Dictionary<string, ErrorInfo> duplicates = new Dictionary<string, ErrorInfo>(StringComparer.Ordinal);
            AlarmRecordGroupCollection alarmRecordGroups = new AlarmRecordGroupCollection();
            // A null filter asks for all alarms, and the projection copies only the fields the
            // checks read.
            await foreach (AlarmInfo alarmInfo in alarmService.GetByFilterAsync<AlarmObject, AlarmInfo>(null, a => new AlarmInfo()
                 {
                     UniqueId = a.UniqueId,
                     AlarmGroupId = a.AlarmGroupId,
                     Name = a.Name,
                     SubType = a.AlarmRecordType,
                     AlarmGroupName = a.AlarmGroupName,
                     AlarmType = a.AlarmType,
                     Value = a.Value
                 }).ConfigureAwait(false))
            {
                string variableName = GetVariableName(alarmInfo);
                // An empty name, or one with no dot, has no variable part, so that alarm is left
                // out of both checks.
                if (string.IsNullOrEmpty(variableName)) continue;
                AddDuplicateError(alarmInfo, duplicates, errors);
                if (!alarmRecordGroups.TryGetValue(variableName, out var alarmGroup))
                {
                    alarmGroup = new List<AlarmInfo>();
                    alarmRecordGroups.Add(variableName, alarmGroup);
                }

                alarmGroup.Add(alarmInfo);
            }
            // ValidateValues is lazy, so the HasValueError flags are set only while AddRange
            // enumerates it here.
            errors.AddRange(ValidateValues(alarmRecordGroups));
            return errors;
        }

        private static IEnumerable<ErrorInfo> ValidateValues(AlarmRecordGroupCollection alarms)
        {
            return alarms.Values.SelectMany(ValidateRecordGroup);
        }

        private static IEnumerable<ErrorInfo> ValidateRecordGroup(IList<AlarmInfo> alarmRecordGroup)
        {
            // Each unordered pair is visited once, because j starts after i.
            for (int i = 0; i < alarmRecordGroup.Count; i++)
            {
                AlarmInfo record1 = alarmRecordGroup[i];
                // Digital records take no part in limit ordering.
                if (record1.SubType == AlarmRecordType.Digital) continue;
                for (int j = i + 1; j < alarmRecordGroup.Count; j++)
                {
                    AlarmInfo record2 = alarmRecordGroup[j];
                    if (record2.SubType == AlarmRecordType.Digital) continue;
                    if (!IsSameVariableSource(record1, record2)) continue;

                    // Errors are yielded right after the flag is set, so later pairs in the same
                    // group see that the record is already reported.
                    var (error1, error2) = ValidateValue(record1, record2);
                    if (error1 != null)
                    {
                        record1.HasValueError = true;
                        yield return error1;
                    }
                    if (error2 != null)
                    {
                        record2.HasValueError = true;
                        yield return error2;
                    }
                }
            }
        }

        private static bool IsSameVariableSource(AlarmInfo r1, AlarmInfo r2)
        {
            // Both names must contain a dot, which holds because only records that passed
            // GetVariableName reach the groups.
            return r1.Name.Substring(0, r1.Name.LastIndexOf('.')).Equals(r2.Name.Substring(0, r2.Name.LastIndexOf('.')), StringComparison.Ordinal);
        }

        private static (ErrorInfo firstError, ErrorInfo secondError) ValidateValue(AlarmInfo r1, AlarmInfo r2)
        {
            // The sign of this enum difference tells which record has the higher alarm type, and
            // zero means both have the same type and are not compared.
            var compareResult = r2.AlarmType - r1.AlarmType;
            if (compareResult == 0) return (null, null);

            var firstValue = PrimitiveValueConverter.TryConvertToNumber<double>(r1.Value).GetValueOrDefault();
            var secondValue = PrimitiveValueConverter.TryConvertToNumber<double>(r2.Value).GetValueOrDefault();
            // Example: r1 has type 1 and value "10", r2 has type 2 and value "5", so compareResult
            // is 1 and 10 > 5 passes. If r2's value were "20" or "10", both records would be
            // flagged. Values that cannot be converted count as 0.
            if ((compareResult > 0 && firstValue > secondValue) || (compareResult < 0 && secondValue > firstValue))
            {
                return (null, null);
            }            
            // A record already flagged in an earlier pair gets no new error.
            var firstError = !r1.HasValueError ? CreateValueError(r1, ErrorLevel.Warning) : null;
            var secondError = !r2.HasValueError ? CreateValueError(r2, ErrorLevel.Warning) : null;
            return (firstError, secondError);
        }

        /// <summary>
        /// The first alarm seen for a key gets an Info-level error that stays in the map and is not
        /// reported. It is reported only if a second alarm with the same key appears.
        /// </summary>
        private static void AddDuplicateError(AlarmInfo alarmInfo, Dictionary<string, ErrorInfo> duplicates, List<ErrorInfo> errors)
        {
            string name = alarmInfo.Name;
            // Digital records use their variable part as the key, so two digital alarms on one
            // variable collide even if their suffixes differ. Analog records use their full name.
            if (alarmInfo.SubType == AlarmRecordType.Digital)
            {
                name = GetVariableName(alarmInfo);
            }

            if (!duplicates.TryGetValue(name, out var error))
            {
                duplicates.Add(name, CreateDuplicateError(alarmInfo, ErrorLevel.Info));
            }
            else
            {
                // The Info level marks a first holder that has not been reported yet. Raising it
                // to Warning adds it to errors exactly once, so a third duplicate adds only its
                // own warning.
                if (error.ErrorLevel == ErrorLevel.Info)
                {
                    error.ErrorLevel = ErrorLevel.Warning;
                    errors.Add(error);
                }

                errors.Add(CreateDuplicateError(alarmInfo, ErrorLevel.Warning));
            }
        }

        private static string GetVariableName(AlarmInfo alarmInfo)
        {
            // Returning null here makes the caller skip the alarm.
            if (string.IsNullOrEmpty(alarmInfo.Name))
            {
                return null;
            }

            var lastIndex = alarmInfo.Name.LastIndexOf(".", StringComparison.Ordinal);
            if (lastIndex == -1)
            {
                return null;
            }

            return alarmInfo.Name.Substring(0, lastIndex);
        }

        /// <summary>
        /// AnalogLevel1 records get the level message key, and every other subtype, digital
        /// included, gets the bool key.
        /// </summary>
        private static ErrorInfo CreateDuplicateError(AlarmInfo info, ErrorLevel errorLevel) =>
            new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ErrorMessageKey = info.SubType == AlarmRecordType.AnalogLevel1
                    ? "ERROR_ALARM_ALREADY_ASSIGN_LEVEL"
                    : "ERROR_ALARM_ALREADY_ASSIGN_BOOL",
                ObjectFullName = info.AlarmGroupName + "." + info.Name,
                ObjectUniqueId = info.UniqueId,
                ObjectType = ObjectType.Alarm,
                Subtype = info.SubType.ToString(),
                ParentIds = new[] { info.AlarmGroupId },
                PropertyFullName = nameof(AlarmObject.VariableName)
            };

        /// <summary>
        /// Both records in a bad pair get this same message key, pointing at their Value property.
        /// </summary>
        private static ErrorInfo CreateValueError(AlarmInfo info, ErrorLevel errorLevel) =>
            new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ErrorMessageKey = "ERROR_ALARM_LEVEL_SEQUENCES",
                ObjectFullName = info.AlarmGroupName + "." + info.Name,
                ObjectUniqueId = info.UniqueId,
                ObjectType = ObjectType.Alarm,
                Subtype = info.SubType.ToString(),
                ParentIds = new[] { info.AlarmGroupId },
                PropertyFullName = nameof(AlarmObject.Value)
            };

        /// <summary>
        /// Keys are variable-name prefixes and compare case-sensitively.
        /// </summary>
        private sealed class AlarmRecordGroupCollection : Dictionary<string, List<AlarmInfo>>
        {
            public AlarmRecordGroupCollection() : base(StringComparer.Ordinal)
            {
            }
        }

        private sealed class AlarmInfo
        {
            public Guid UniqueId { get; set; }

            public Guid AlarmGroupId { get; set; }

            public string Name { get; set; }

            public AlarmRecordType SubType { get; set; }

            public string AlarmGroupName { get; set; }

            public AlarmType AlarmType { get; set; }

            public string Value { get; set; }

            /// <summary>
            /// This is the only field not filled from the store. It is set during pair comparison.
            /// </summary>
            public bool HasValueError { get; set; }
        }
    }
}
