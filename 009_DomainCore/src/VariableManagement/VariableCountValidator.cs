/*
 * Validates global variable and variable-folder counts and per-variable array element counts,
 * returning ErrorInfo entries whose ErrorLevel marks pass or fail. The object type fixed at
 * construction picks the path: Variable runs the variable check, VariableFolder runs the folder
 * check and then the variable check, and any other type returns an empty collection. The variable
 * check puts the array-element entries before the total-count entry. Limits come from the injected
 * ITargetLimits, except that user-defined application limits take precedence for the variable
 * total, and the array element cap comes from IApplicationLimits.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    class VariableCountValidator : IObjectCountValidator
    {
        private readonly IValidationContext _validationContext;
        private readonly ITargetLimits _targetLimits;
        private readonly ObjectType _objectType;
        private readonly IApplicationLimits _applicationLimits;

        public VariableCountValidator(ObjectType objectType, IValidationContext validationContext, ITargetLimits targetLimits)
        {
            _targetLimits = targetLimits ?? throw Exceptions.ArgumentNull(nameof(targetLimits));
            _objectType = objectType;
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            // Resolved once here, so every later call reads limits from this same instance.
            _applicationLimits = validationContext.ServiceFactory.GetService<IApplicationLimits>();
        }

        public Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            // parentIds is not consulted; every count covers the whole cache or variable service.
            return _objectType switch
            {
                ObjectType.Variable => ValidateVariableCountAsync(),
                ObjectType.VariableFolder => ValidateVariableAndFolderCount(),
                _ => Task.FromResult(Array.Empty<ErrorInfo>() as ICollection<ErrorInfo>)
            };
        }

        private async Task<ICollection<ErrorInfo>> ValidateVariableAndFolderCount()
        {
            var errorsList = new List<ErrorInfo>();
            // The order fixes the output: the folder entry comes first, then the array entries,
            // then the variable total.
            errorsList.AddRange(await ValidateVariableFolderCountAsync().ConfigureAwait(false));
            errorsList.AddRange(await ValidateVariableCountAsync().ConfigureAwait(false));
            return errorsList;
        }

        private async Task<ICollection<ErrorInfo>> ValidateVariableFolderCountAsync()
        {
            // Compared only against the injected folder limit with strict greater-than; a count
            // equal to the limit is Success.
            var folderCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.VariableFolder).ConfigureAwait(false);
            var folderCountError = new ErrorInfo
            {
                ErrorLevel = folderCount > _targetLimits.VariableFolder ? ErrorLevel.Error : ErrorLevel.Success,
                ErrorMessageKey = "APPLICATION_LIMIT_FOLDER",
                ObjectType = ObjectType.VariableFolder,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new List<object> {_targetLimits.VariableFolder}}
                }
            };
            return new[] {folderCountError};
        }

        private async Task<ICollection<ErrorInfo>> ValidateVariableCountAsync()
        {
            var errorsList = new List<ErrorInfo>();
            var totalVariablesCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.Variable).ConfigureAwait(false);

            // When user-defined limits exist, their Variables value wins. For example, a
            // user-defined 5000 overrides a target of 10000. If UserDefinedLimits is null, the
            // target limit is used.
            var variableTargetLimit = _applicationLimits.UserDefinedLimits?.Variables ?? _targetLimits.Variables;

            var totalDataCountError = new ErrorInfo
            {
                ErrorLevel = totalVariablesCount > variableTargetLimit ? ErrorLevel.Error : ErrorLevel.Success,
                ErrorMessageKey = "ERROR_MAX_VARIABLECOUNT",
                ObjectType = ObjectType.Variable,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new List<object> {variableTargetLimit}}
                }
            };

            // The array check queries the variable service rather than the validation cache.
            var arrayElementCountErrors = await ValidateArrayElementCountAsync().ConfigureAwait(false);
            errorsList.AddRange(arrayElementCountErrors);
            errorsList.Add(totalDataCountError);

            return errorsList;
        }

        private async Task<ICollection<ErrorInfo>> ValidateArrayElementCountAsync()
        {
            // Only variables whose NoOfElements is strictly above the cap match. With
            // MaxArrayElements 1000, a variable with 1001 elements is reported and one with 1000
            // is not.
            var limitExceededArrayVariables = await _validationContext.ServiceFactory.GetService<IVariableService>()
                .GetByFilterAsync<Variable>(v => v.NoOfElements > _applicationLimits.MaxArrayElements).ToListAsync().ConfigureAwait(false);
            // One Error per offending variable, carrying its full name and id and pointing at
            // NoOfElements, so the caller can locate the property.
            var errorsList = limitExceededArrayVariables.Select(variable => new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MAX_VARIABLECHILDCOUNT",
                ObjectType = ObjectType.Variable,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new object[] {_applicationLimits.MaxArrayElements}}
                },
                ObjectFullName = variable.FullName,
                ObjectUniqueId = variable.UniqueId,
                PropertyFullName = nameof(Variable.NoOfElements)
            }).ToList();

            if (errorsList.Any())
            {
                return errorsList;
            }

            // When nothing exceeds the cap, one Success entry without object identity is returned,
            // so this message key always yields at least one entry.
            var zeroErrorInfo = new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Success,
                ErrorMessageKey = "ERROR_MAX_VARIABLECHILDCOUNT",
                ObjectType = ObjectType.Variable,
                Metadata = new Dictionary<string, object>
                {
                    {"Parameters", new object[] {_applicationLimits.MaxArrayElements}}
                },
                PropertyFullName = nameof(Variable.NoOfElements)
            };
            errorsList.Add(zeroErrorInfo);
            return errorsList;
        }
    }
}
