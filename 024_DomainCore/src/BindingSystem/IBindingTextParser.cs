/*
 * Parses and rewrites binding text for a BindingType. The public members return a
 * BindingTextParseResult, either directly or through a Task, with ignoreBindingTypeValidation
 * false by default. The internal members are reachable only where this assembly's internals are
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.BindingSystem
{
    public interface IBindingTextParser
    {
        BindingTextParseResult TryParseBindingText(BindingType bindingType, string bindingText, Guid? screenId, bool ignoreBindingTypeValidation = false);
        Task<BindingTextParseResult> TryParseBindingTextWithReduceAsync(BindingType bindingType, string bindingText, Guid? screenId, bool ignoreBindingTypeValidation = false);
        internal ICollection<BindingSourceInfo> ParseBindingExpression(BindingType bindingType, string bindingText);
        /// <summary>
        /// Strings are immutable, so the rewritten text comes back as the return value and
        /// bindingText stays unchanged.
        /// </summary>
        internal string ReplaceBindingSource(BindingSourceReplaceInfo replaceInfo, string bindingText, BindingType bindingType);
    }
}
