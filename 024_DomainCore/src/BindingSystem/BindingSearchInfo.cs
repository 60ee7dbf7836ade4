/*
 * Search request for bindings, narrowed by binding type, an optional screen and case sensitivity.
 */
using System;

namespace Domain.Core.BindingSystem;

public class BindingSearchInfo : SearchInfoBase
{
    public BindingType BindingType { get; set; }
    public Guid? ScreenId { get; set; }
    public bool IsCaseSensitive { get; set; }
}
