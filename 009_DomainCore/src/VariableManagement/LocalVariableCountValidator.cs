/*
 * Checks one screen's count of non-array local variables against the per-screen limit and returns
 * the outcome as a single ErrorInfo. The constructor fixes the validation context and the screen
 * id. Each call to ValidateCountAsync resolves the limits and a screen-scoped local variable
 * service through the context's service factory, then counts. The parentIds argument is not read,
 * and the result always names the constructor's screen as its only parent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;
using System.Linq.Expressions;
using Domain.Core.VariableManagement;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement
{
    class LocalVariableCountValidator : IObjectCountValidator
    {
        private readonly Guid _screenUniqueId;
        private readonly IValidationContext _validationContext;

        public LocalVariableCountValidator(IValidationContext validationContext, Guid? screenUniqueId)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            // The screen id is taken as nullable but is required: null throws, so the non-nullable
            // field always holds a real value.
            _screenUniqueId = screenUniqueId ?? throw new ArgumentNullException(nameof(screenUniqueId));
        }

        public async Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            var errorsList = new List<ErrorInfo>();
            var applicationLimits = _validationContext.ServiceFactory.GetService<IApplicationLimits>();
            // User-defined limits replace the defaults as a whole object when present; no
            // per-field fallback happens here.
            var targetLimits = applicationLimits.UserDefinedLimits ?? applicationLimits.DefaultLimits;
            var localVariableService = _validationContext.ServiceFactory.GetService<ILocalVariableService>(_validationContext.StoreInfo, _screenUniqueId);
            // The predicate leaves array locals out of the count.
            var count = await localVariableService.GetCountAsync<LocalVariable>(x => !x.IsArray).ConfigureAwait(false);
            // An entry is added whether or not the limit is exceeded, using strict greater-than:
            // with a limit of 50, a count of 50 gives Success and 51 gives Error.
            errorsList.Add(new ErrorInfo
            {
                ErrorLevel = count > targetLimits.LocalVariablesPerScreen ? ErrorLevel.Error : ErrorLevel.Success,
                ErrorMessageKey = "MSG_LOCAL_VAR_LIMIT_EXCEEDED_MESSAGE",
                ObjectType = ObjectType.LocalVariable,
                ParentIds = new[] { _screenUniqueId },
                Metadata = new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        targetLimits.LocalVariablesPerScreen
                    }
                }
            });
            return errorsList;
        }
    }
}
