/*
 * Holds one binding: its type, mode and text, the target entry and property it writes, an optional
 * converter given by id or name, and the source entries it reads. Sources starts empty and is
 * filled after construction. The filter interface exposes this same live list and the target
 * itself, not copies.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem.Internal
{
    [DebuggerDisplay("{BindingText}, Type: {Type}, TargetProperty: {TargetProperty}")]
    internal sealed class BindingEntry : IBindingFilter
    {
        public List<SourceEntry> Sources { get; } = new List<SourceEntry>();

        public Guid Id { get; }
        public BindingType Type { get; }
        public BindingMode Mode { get; }
        public string BindingText { get; }
        public string TargetProperty { get; }
        public Guid? ConverterId { get; set; }
        public string? ConverterName { get; set; }

        public TargetEntry Target { get; }

        IBindingTargetFilter IBindingFilter.BindingTarget => Target;

        IReadOnlyList<IBindingSourceFilter> IBindingFilter.BindingSources => Sources;

        public BindingEntry(Guid id, BindingType type, BindingMode mode, string bindingText, string targetProperty, TargetEntry target)
        {
            Id = id;
            Type = type;
            Mode = mode;
            BindingText = bindingText;
            TargetProperty = targetProperty;
            Target = target;
        }
    }
}
