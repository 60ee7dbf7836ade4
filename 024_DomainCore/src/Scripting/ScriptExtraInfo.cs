/*
 * Mutable holder whose binding list is created empty per instance, plus a text and an error flag.
 */
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002
    public class ScriptExtraInfo
    {
        public IList<ScriptBindingInfo> Bindings { get; } = new List<ScriptBindingInfo>();

        public string TextScript { get; set; }

        public bool HasError { get; set; }
    }
#pragma warning restore CA1002
}
