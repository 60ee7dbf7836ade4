/*
 * Validates logging-record changes by finding records in the affected groups whose variable
 * bindings share the same text. The first binding seen for each (group, text) pair is kept
 * silently as Info. A repeat turns it and every later duplicate into Warning errors. Group ids
 * come from the first entry of each ParentIds list.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.DataLoggingManagement;

internal class LoggingRecordValidator : ICrossDataValidator
{
    private readonly IValidationContext _validationContext;

    public LoggingRecordValidator(IValidationContext validationContext)
    {
        _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
    }
    /// <summary>
    /// The null check runs here, not in the async part, so a null argument throws at the call
    /// instead of inside the returned task.
    /// </summary>
    public Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes)
    {
        if (changes is null)
        {
            throw new ArgumentNullException(nameof(changes));
        }
        return ValidateCoreAsync(changes);
    }

    async Task<ICollection<ErrorInfo>> ValidateCoreAsync(IEnumerable<ChangeInfo> changes)
    {
        var bindingService = _validationContext.ServiceFactory.GetService<IBindingServiceInternal>(_validationContext.StoreInfo);
        var result = new List<ErrorInfo>();

        // Throws through GetGroupId if any change has null ParentIds; the set serves the binding
        // filter below.
        var groupIdsSet = changes.Select(GetGroupId).ToHashedSet();
        var groupIds = groupIdsSet.ToList();
        // This first entry carries only the message key and the affected group ids, with no object
        // or level set.
        result.Add(new ErrorInfo()
        {
            ErrorMessageKey = "ERROR_MESSAGE_VARIABLENAMEMATCH",
            ParentIds = groupIds
        });

        // A binding matches if any of its parent ids is an affected group, but it is grouped below
        // by its first parent id only.
        var bindings = await bindingService.GetByTargetFilterAsync<Binding>(t => t.ObjectType == ObjectType.LoggingRecord && t.ParentIds.Any(groupIdsSet.Contains)).ConfigureAwait(false);
        var errorDict = new Dictionary<(Guid groupId, string source), ErrorInfo>();

        // Example: three bindings in group G with text "A". The first is stored as Info and not
        // returned. The second promotes it to Warning and adds both. The third adds only itself,
        // giving the header entry plus three warnings.
        foreach (var item in bindings)
        {
            var groupId = GetGroupId(item.BindingTarget.ParentIds);
            var key = (groupId, item.BindingText);

            if (!errorDict.TryGetValue(key, out var existedError))
            {
                errorDict.Add(key, CreateError(item, ErrorLevel.Info));
                continue;
            }
            else
            {
                //如果是新的第一个error，将已记录的那个改为warning，因为之前的已经是default(info)类型
                if (existedError.ErrorLevel == ErrorLevel.Info)
                {
                    existedError.ErrorLevel = ErrorLevel.Warning;
                    result.Add(existedError);
                }
                result.Add(CreateError(item, ErrorLevel.Warning));
            }
        }
        return result;
    }

    private static ErrorInfo CreateError(Binding binding, ErrorLevel errorLevel)
    {
        return new ErrorInfo()
        {
            ErrorLevel = errorLevel,
            ErrorMessageKey = "ERROR_MESSAGE_VARIABLENAMEMATCH",
            ObjectFullName = binding.BindingTarget.ObjectFullName,
            ObjectUniqueId = binding.BindingTarget.ObjectId,
            ObjectType = ObjectType.LoggingRecord,
            ParentIds = binding.BindingTarget.ParentIds,
            PropertyFullName = binding.BindingTarget.PropertyFullName,
        };
    }

    private static Guid GetGroupId(ChangeInfo change)
    {
        return GetGroupId(change.ParentIds);
    }

    private static Guid GetGroupId(IList<Guid> parentIds)
    {
        // Only a null list gives null here; an empty list yields Guid.Empty and no exception.
        var groupId = parentIds?.FirstOrDefault();
        if (groupId is null)
        {
            throw ArgumentInvalid(nameof(parentIds), "Group Id not found in parentIds");
        }
        return groupId.Value;
    }
}
