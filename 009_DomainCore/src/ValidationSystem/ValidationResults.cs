/*
 * Holds the output of one validation pass: ids of deleted and validated objects, validated
 * property names per object, the collected errors, name changes and the keys of errors to remove.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    internal class ValidationResults
    {
        public ValidationResults() { }

        /// <summary>
        /// Lets a caller supply an existing ErrorCollection, which replaces the one from the
        /// property initializer; the parameterless constructor keeps that fresh, empty collection.
        /// </summary>
        public ValidationResults(ErrorCollection errors)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
        }

        public HashSet<Guid> DeletedObjectIds { get; } = new HashSet<Guid>();

        public HashSet<Guid> ValidatedObjectIds { get; } = new HashSet<Guid>();

        public MultiValueDictionary<Guid, string> ValidatedProperties { get; } = new MultiValueDictionary<Guid, string>(() => new HashSet<string>());

        public ErrorCollection Errors { get; } = new ErrorCollection();

        public bool DeleteNonInlineValidations { get; set; }

        public IReadOnlyCollection<ChangeInfo> NameChanges { get; set; }

        public ErrorKeysToRemove ErrorKeysToRemove { get; } = new ErrorKeysToRemove();
    }
}
