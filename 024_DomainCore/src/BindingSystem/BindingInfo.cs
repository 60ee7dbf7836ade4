/*
 * Plain settable data for one binding: target object and property, the target's parent ids, screen
 * and object kind, the mode, type and text, an optional converter and a fallback value; nothing
 * here checks or freezes it.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

public class BindingInfo
{
    public Guid TargetId { get; set; }
    public IList<Guid> TargetParentIds { get; set; }
    public Guid? ScreenId { get; set; }
    public string TargetObjectFullName { get; set; }
    public string TargetPropertyFullName { get; set; }
    public ObjectType ObjectType { get; set; }
    public string SubType { get; set; }
    public BindingMode Mode { get; set; }
    public BindingType Type { get; set; }
    public string BindingText { get; set; }
    public Guid? ConverterId { get; set; }
    public string ConverterName { get; set; }
    public object FallbackValue { get; set; }
}
