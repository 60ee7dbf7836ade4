/*
 * Checks each user group found for the given parent ids against the per-group user limit from the
 * target limits. Group metadata is fetched once. Each group's users are then counted one at a time
 * through the same user management service. Every group yields an ErrorInfo, including groups
 * within the limit, which get ErrorLevel Ok. Callers must therefore filter on the level, not on
 * whether an entry exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.UserManagement
{
	internal class UserCountValidator : IObjectCountValidator
	{
		private readonly IValidationContext _validationContext;
		private readonly ITargetLimits _targetLimits;

		internal UserCountValidator(IValidationContext validationContext, ITargetLimits targetLimits)
		{
			_validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
			_targetLimits = targetLimits ?? throw Exceptions.ArgumentNull(nameof(targetLimits));
		}

		public async Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
		{
			var userManagementService = _validationContext.ServiceFactory.GetService<IUserManagementService>(_validationContext.StoreInfo);
			var groupInfoCollection = (await userManagementService.GetSourceMetadataAsync<UserGroup>(parentIds).ConfigureAwait(false)).Values;
			var errorCollection = new List<ErrorInfo>(groupInfoCollection.Count + 1);
			foreach (var groupInfo in groupInfoCollection)
			{
				// Awaited in the loop, so the count queries run one after another.
				var error = await ValidateUserCountAsync(groupInfo, userManagementService).ConfigureAwait(false);
				errorCollection.Add(error);
			}
			return errorCollection;
		}

		private async Task<ErrorInfo> ValidateUserCountAsync(ObjectMetadata groupInfo, IUserManagementService userManagementService)
		{
			// Counts only the users whose GroupId matches this group's UniqueId.
			var currentCount = await userManagementService.GetCountAsync<User>(x => x.GroupId == groupInfo.UniqueId).ConfigureAwait(false);
			// Only a count strictly above the limit is an Error: with a limit of 50, 50 users is
			// Ok and 51 is Error. The limit goes into Metadata as the message parameter.
			return new ErrorInfo
			{
				ErrorMessageKey = "ERROR_MAX_USERCOUNT",
				ObjectType = ObjectType.UserGroup,
				ErrorLevel = currentCount > _targetLimits.UserPerGroup ? ErrorLevel.Error : ErrorLevel.Ok,
				ObjectUniqueId = groupInfo.UniqueId,
				ObjectFullName = groupInfo.ObjectFullName,
				ParentIds = groupInfo.ParentIds,
				Metadata = new Dictionary<string, object> { { "Parameters", new object[] { _targetLimits.UserPerGroup } } },
			};
		}
	}
}
