/*
 * Internal query contract over stored bindings. Besides direct lookups by target, screen, binding
 * id, source name, converter or target kind, the filter methods take expression trees over the
 * binding, its target or its sources, and the generic overloads add a selector projecting each
 * match to T.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

internal interface IBindingQueryProvider
{
    /// <summary>
    /// Returns every binding of a target in a collection keyed by target property name; the
    /// overload below returns one binding for a named property.
    /// </summary>
    BindingCollection GetByTargetId(Guid targetId);
    Binding GetByTargetId(Guid targetId, string propertyName);
    IBindingFilter GetByTargetIdInternal(Guid targetId, string propertyName);
    IList<Binding> GetByTargetIds(IEnumerable<Guid> targetIds);
    IList<Binding> GetByTargetScreenId(Guid screenId);
    IList<Binding> GetByIds(IEnumerable<Guid> bindingIds);

    IList<Binding> GetByFilter(Expression<Func<IBindingFilter, bool>> predicate);
    IList<T> GetByFilter<T>(Expression<Func<IBindingFilter, bool>> predicate, Expression<Func<IBindingFilter, T>> selector);
    /// <summary>
    /// Target and source variants combine a predicate on that end with one on the whole binding.
    /// </summary>
    IList<Binding> GetByTargetFilter(Expression<Func<IBindingTargetFilter, bool>> targetPredicate, Expression<Func<IBindingFilter, bool>> bindingPredicate);
    IList<T> GetByTargetFilter<T>(Expression<Func<IBindingTargetFilter, bool>> targetPredicate, Expression<Func<IBindingFilter, bool>> bindingPredicate, Expression<Func<IBindingFilter, T>> selector);
    IList<Binding> GetBySourceFilter(Expression<Func<IBindingSourceFilter, bool>> sourcePredicate, Expression<Func<IBindingFilter, bool>> bindingPredicate);
    IList<T> GetBySourceFilter<T>(Expression<Func<IBindingSourceFilter, bool>> sourcePredicate, Expression<Func<IBindingFilter, bool>> bindingPredicate, Expression<Func<IBindingFilter, T>> selector);

    IList<Binding> GetBySourceNames(IEnumerable<ObjectName> sourceNames);
    IList<Binding> GetByConverterIds(IEnumerable<Guid> converterIds);
    IList<Binding> GetByConverterNames(IEnumerable<string> converterNames);
    IList<Binding> GetByTargetType(ObjectType targetType);

    /// <summary>
    /// Replaces the values of the object's bound properties with binding values.
    /// </summary>
    void SetBindings(PropertySystem.PropertyObject propertyObject);
}
