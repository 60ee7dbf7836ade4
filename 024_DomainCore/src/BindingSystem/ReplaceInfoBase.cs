/*
 * Base data for replace requests: replacement text and store info, with the binding variant adding
 * the binding ids involved and per-target reference items.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.CrossReferenceManagement;

namespace Domain.Core.BindingSystem
{
    public abstract class ReplaceInfoBase
    {
        public string ReplaceText { get; set; }

        public StoreInfo StoreInfo { get; set; }
    }

    public abstract class BindingReplaceInfoBase : ReplaceInfoBase
    {
        public ICollection<Guid> BindingIds { get; set; }

        public IList<BindingReferenceItem> TargetInfo { get; set; }
    }
}
