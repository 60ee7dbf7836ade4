/*
 * Mutable bag of int-keyed inputs: included indexes, a named data map and multi-valued feedback
 * items. IsTextScriptTransform alone defaults to true.
 */
using Domain.Core.Common;
using Domain.Core.TextScripting;
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
    public class ScriptSectionAdditionalData
    {
        public ICollection<int> SectionsToInclude { get; set; }

        public string AdditionalDataName { get; set; }

        public IDictionary<int, object> AdditionalData { get; set; }

        public IMultiValueDictionary<int, TextScriptValidationItemInfo> FeedbackInfo { get; set; }

        public bool IsTextScriptTransform { get; set; } = true;
    }
}
