/*
 * Base data for search requests: search text, scope parameters and store info, all freely
 * settable.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    public abstract class SearchInfoBase
    {
        public string SearchText { get; set; }

        public ICollection<ScopeParameterItem> ScopeParameters { get; set; }

        public StoreInfo StoreInfo { get; set; }
    }
}
