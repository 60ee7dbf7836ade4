/*
 * Read-only view of a binding that query predicates are written against: identity, type, mode,
 * text, target property, converter, and target and source views.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

public interface IBindingFilter
{
    Guid Id { get; }

    BindingType Type { get; }

    BindingMode Mode { get; }

    string BindingText { get; }

    string TargetProperty { get; }

    Guid? ConverterId { get; }

    string ConverterName { get; }

    IBindingTargetFilter BindingTarget { get; }

    IReadOnlyList<IBindingSourceFilter> BindingSources { get; }
}
