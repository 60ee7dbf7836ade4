/*
 * Mutable description of one validation error: its level, message key, the property and object it
 * concerns, parent ids, script index and free-form metadata. ToValidationModel copies these into a
 * new ValidationModel that is marked as inline validation. DeleteBeforeAdd is the one value that
 * stays on the ErrorInfo and is not copied.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public sealed class ErrorInfo
    {
        public ErrorLevel ErrorLevel { get; set; }

        /// <summary>
        /// Key in the 'ErrorMessages'.
        /// </summary>
        public string ErrorMessageKey { get; set; }

        public string PropertyFullName { get; set; }

        public Guid? ObjectUniqueId { get; set; }

        public string ObjectFullName { get; set; }

        public IList<Guid> ParentIds { get; set; }

        public ObjectType? ObjectType { get; set; }

        public string Subtype { get; set; }

        public int? ScriptIndex { get; set; }

        public bool DeleteBeforeAdd { get; set; }

        /// <summary>
        /// Other key/value pairs. When returning from the the functions, use the key 'Parameters' for parameters of the formatting message.
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Each call creates a new UniqueId, so converting the same ErrorInfo twice gives two
        /// models with different ids. Metadata and ParentIds are assigned by reference, so this
        /// instance and the model share one dictionary and one list.
        /// </summary>
        public ValidationModel ToValidationModel()
        {
            return new ValidationModel
            {
                ErrorLevel = ErrorLevel,
                ErrorMessageKey = ErrorMessageKey,
                IsInlineValidation = true,
                Metadata = Metadata,
                PropertyFullName = PropertyFullName,
                UniqueId = Guid.NewGuid(),
                ObjectType = ObjectType,
                Subtype = Subtype,
                ObjectUniqueId = ObjectUniqueId,
                ObjectFullName = ObjectFullName,
                ParentIds = ParentIds,
                ScriptIndex = ScriptIndex
            };
        }
    }
}
