/*
 * Groups validation results for one screen's text scripts: errors to remove and re-add, errors to
 * add, and the script indices involved.
 */
using System;
using System.Collections.Generic;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Common
{
    public class TextScriptValidationInfo
    {
        public Guid ScreenId { get; set; }

        public ICollection<ErrorInfo> ErrorsToRemoveAndAdd { get; set; }

        public ICollection<TextScriptValidationItemInfo> ErrorsToAdd { get; set; }

        public ICollection<int> ScriptIndices { get; set; }
    }
}
