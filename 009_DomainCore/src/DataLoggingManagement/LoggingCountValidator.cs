using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static Bellero.Shared.Exceptions;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;


namespace Domain.Core.DataLoggingManagement
{
    /// <summary>
    /// Checks object counts against configured limits and picks the check from the object type
    /// given at construction. Each result is an ErrorInfo whose level says whether a limit was
    /// exceeded, with the limit value stored under the "Parameters" metadata key.
    /// </summary>
    internal class LoggingCountValidator : IObjectCountValidator
    {
        private readonly IValidationContext _validationContext;
        private readonly ITargetLimits _targetLimits;
        private readonly ObjectType _objectType;

        /// <summary>
        /// Both dependencies are required, so a null one fails at construction instead of during
        /// the first validation.
        /// </summary>
        public LoggingCountValidator(ObjectType objectType, IValidationContext validationContext, ITargetLimits targetLimits)
        {
            _targetLimits = targetLimits ?? throw ArgumentNull(nameof(targetLimits));
            _objectType = objectType;
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        }


        /// <summary>
        /// The group count check ignores parentIds, while the record check uses them to find the
        /// groups to inspect. Any other object type yields an empty collection, so callers get no
        /// entries at all rather than a NoError entry.
        /// </summary>
        public Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            switch (_objectType)
            {
                case ObjectType.LoggingGroup:
                    return ValidateLoggingGroupCountAsync();
                case ObjectType.LoggingRecord:
                    return ValidateLoggingRecordCountPerGroupAsync(parentIds);
                default:
                    return Task.FromResult<ICollection<ErrorInfo>>(Array.Empty<ErrorInfo>());
            }
        }


        private async Task<ICollection<ErrorInfo>> ValidateLoggingGroupCountAsync()
        {
            // The total number of logging groups comes from the validation cache, not from the
            // logging service.
            var defectsCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.LoggingGroup).ConfigureAwait(false);

            // An entry is returned even when the count is under the limit, with level NoError.
            // Error applies only when the count strictly exceeds the limit, so a limit of 10 still
            // allows exactly 10 groups.
            var errorInfo = new ErrorInfo
            {
                ErrorLevel = defectsCount > _targetLimits.LoggingGroup ? ErrorLevel.Error : ErrorLevel.NoError,
                ErrorMessageKey = "ERROR_MAX_LOGGINGCOUNT",
                ObjectType = ObjectType.DecisionTable,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new List<object> {_targetLimits.LoggingGroup}}
                }
            };

            return new[] {errorInfo};
        }

        /// <summary>
        /// The result starts with one store-wide record count entry and then adds one entry per
        /// group found for parentIds. If the metadata lookup returns no groups, only that first
        /// entry comes back.
        /// </summary>
        private async Task<ICollection<ErrorInfo>> ValidateLoggingRecordCountPerGroupAsync(ICollection<Guid> parentIds)
        {
            var errorInfos = new List<ErrorInfo>();

            var errorInfo = await ValidateTargetLoggingRecordCountAsync().ConfigureAwait(false);
            errorInfos.Add(errorInfo);


#pragma warning disable 4014
            var loggingService = _validationContext.ServiceFactory.GetService<ILoggingService>(_validationContext.StoreInfo);
#pragma warning restore 4014


            // The group metadata supplies the unique id, full name and parent ids that are copied
            // into each group's result entry.
            var objectMetadatas = await loggingService.GetSourceMetadataAsync<LoggingGroup>(parentIds).ConfigureAwait(false);
            foreach (var loggingGroupInfo in objectMetadatas.Values)
            {
                errorInfo = await ValidateLoggingRecordCountAsync(loggingGroupInfo, loggingService).ConfigureAwait(false);
                errorInfos.Add(errorInfo);
            }

            return errorInfos;
        }

        private async Task<ErrorInfo> ValidateLoggingRecordCountAsync(ObjectMetadata loggingGroupInfo, ILoggingService loggingService)
        {
            // Only records whose LoggingGroupId matches this group are counted. With a limit of 5,
            // a group holding 6 records gets Error.
            var defectsCount = await loggingService.GetCountAsync<LoggingRecord>(x => x.LoggingGroupId.Equals(loggingGroupInfo.UniqueId)).ConfigureAwait(false);

            var errorInfo = new ErrorInfo
            {
                ErrorMessageKey = "ERROR_MAX_LOGGINGRECORDCOUNT",
                ErrorLevel = defectsCount > _targetLimits.NoOfLoggingRecords ? ErrorLevel.Error : ErrorLevel.NoError,

                ObjectType = ObjectType.LoggingGroup,
                ObjectUniqueId = loggingGroupInfo.UniqueId,
                ObjectFullName = loggingGroupInfo.ObjectFullName,
                ParentIds = loggingGroupInfo.ParentIds,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new object[] {_targetLimits.NoOfLoggingRecords}}
                }
            };

            return errorInfo;
        }

        private async Task<ErrorInfo> ValidateTargetLoggingRecordCountAsync()
        {
            var defectsCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.LoggingRecord).ConfigureAwait(false);
            // A limit of zero turns this check off, so it yields NoError. Otherwise, exceeding the
            // limit raises only a Warning: with a limit of 1000, 1001 records gives Warning and
            // 1000 gives NoError.
            var errorLevel = _targetLimits.NoOfTargetLoggingRecords == 0 ? ErrorLevel.NoError :
                defectsCount > _targetLimits.NoOfTargetLoggingRecords ? ErrorLevel.Warning : ErrorLevel.NoError;

            var errorInfo = new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ErrorMessageKey = "WARNING_MAX_TARGETLOGGINGRECORDCOUNT",
                ObjectType = ObjectType.DecisionTable,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new List<object> {_targetLimits.NoOfTargetLoggingRecords}}
                }
            };

            return errorInfo;
        }
    }
}
