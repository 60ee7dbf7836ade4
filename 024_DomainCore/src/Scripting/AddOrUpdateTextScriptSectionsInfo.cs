/*
 * Carries a list of string-keyed dictionaries and a flag. Both are set once in the constructor,
 * and the list reference is stored as given.
 */
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
    public class AddOrUpdateTextScriptSectionsInfo
    {
        public AddOrUpdateTextScriptSectionsInfo(
            IList<Dictionary<string, object>> data,
            bool isReplace)
        {
            Data = data;
            IsReplace = isReplace;
        }

        public bool IsReplace { get; }

        public IList<Dictionary<string, object>> Data { get; }
    }
}
