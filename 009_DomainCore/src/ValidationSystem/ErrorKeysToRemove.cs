/*
 * Gathers error message keys whose errors are to be removed and sorts each request into one of
 * four groups by how narrowly it is scoped: a single object id, a set of parent ids, an object
 * type, or no scope at all. Both Add overloads run the same checks in the same order and stop at
 * the first match, so each request lands in exactly one group. The getters return the internal
 * collections themselves, so a caller holding one sees every later Add.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.ValidationSystem
{
    public class ErrorKeysToRemove
    {
        private readonly MultiValueDictionary<string, Guid> _errorKeysToRemoveWithId = new MultiValueDictionary<string, Guid>(() => new HashSet<Guid>());
        private readonly MultiValueDictionary<string, Guid> _errorKeysToRemoveWithParentId = new MultiValueDictionary<string, Guid>(() => new HashSet<Guid>());
        private readonly HashSet<string> _errorKeysToRemove = new HashSet<string>();
        private readonly MultiValueDictionary<ObjectType, string> _errorKeysToRemoveWithObjectType = new MultiValueDictionary<ObjectType, string>(() => new HashSet<string>(StringComparer.Ordinal));
        public void Add(ErrorInfo errorInfo)
        {
            if (errorInfo == null)
            {
                throw new ArgumentNullException(nameof(errorInfo));
            }

            if (errorInfo.ObjectUniqueId != null)
            {
                _errorKeysToRemoveWithId.Add(errorInfo.ErrorMessageKey, errorInfo.ObjectUniqueId.Value);
                return;
            }

            // A null ParentIds makes this comparison false, so null and empty lists both fall
            // through to the type check. When parent ids are present, any ObjectType on the same
            // request is ignored: parents {A, B} plus a type yield two ids under the key in the
            // parent group and nothing in the type group.
            if (errorInfo.ParentIds?.Count > 0)
            {
                _errorKeysToRemoveWithParentId.AddRange(errorInfo.ErrorMessageKey, errorInfo.ParentIds);
                return;
            }

            if (errorInfo.ObjectType != null)
            {
                _errorKeysToRemoveWithObjectType.Add(errorInfo.ObjectType.Value, errorInfo.ErrorMessageKey);
                return;
            }

            // Reached only when there is no object id, no parent id and no type, so the key
            // applies with no scope.
            _errorKeysToRemove.Add(errorInfo.ErrorMessageKey);
        }
        public void Add(ValidationModel errorInfo)
        {
            if (errorInfo == null)
            {
                throw new ArgumentNullException(nameof(errorInfo));
            }

            if (errorInfo.ObjectUniqueId != null)
            {
                _errorKeysToRemoveWithId.Add(errorInfo.ErrorMessageKey, errorInfo.ObjectUniqueId.Value);
                return;
            }

            if (errorInfo.ParentIds?.Count > 0)
            {
                _errorKeysToRemoveWithParentId.AddRange(errorInfo.ErrorMessageKey, errorInfo.ParentIds);
                return;
            }

            if (errorInfo.ObjectType != null)
            {
                _errorKeysToRemoveWithObjectType.Add(errorInfo.ObjectType.Value, errorInfo.ErrorMessageKey);
                return;
            }

            _errorKeysToRemove.Add(errorInfo.ErrorMessageKey);
        }
        public IReadOnlyCollection<string> GetErrorKeysToRemove() => _errorKeysToRemove;

        public MultiValueDictionary<string, Guid> GetObjectErrorsToRemove() => _errorKeysToRemoveWithId;

        public MultiValueDictionary<string, Guid> GetObjectErrorsToRemoveWithParentId() => _errorKeysToRemoveWithParentId;

        public MultiValueDictionary<ObjectType, string> GetObjectErrorsToRemoveWithType() => _errorKeysToRemoveWithObjectType;
    }
}
