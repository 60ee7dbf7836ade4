using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;
using Domain.Core.PropertySystem;

namespace Bellero.Core.BindingManagement;

/// <summary>
///     Provides utility methods to ease the composition of a language based binding.
/// </summary>
public static class LanguageBindingUpdateHelper
{
    /// <summary>
    ///     Updates the language texts associated with the specified language bindings.
    /// </summary>
    /// <param name="propertyObject">
    ///     The property object.
    /// </param>
    /// <param name="serviceClientFactory">
    ///     The service client factory.
    /// </param>
    /// <param name="storeInfo">
    ///     The <see cref="StoreInfo" /> instance.
    /// </param>
    /// <returns>
    ///     The updated bindings.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if <paramref name="propertyObject" /> is <c>null</c> or the <paramref name="storeInfo" /> is <c>null</c>.
    /// </exception>
    public static Task<IList<Binding>> UpdateBindingLanguageTextsAsync(PropertyObject propertyObject, IServiceClientFactory serviceClientFactory, StoreInfo storeInfo)
    {
        if (propertyObject == null)
        {
            throw new ArgumentNullException(nameof(propertyObject));
        }
        if (storeInfo == null)
        {
            throw new ArgumentNullException(nameof(storeInfo));
        }
        // The predicate and the lookup both key on the object's unique id, so only bindings
        // targeting this one object are updated.
        return UpdateBindingLanguageTextsCoreAsync(t => t.ObjectId == propertyObject.UniqueId, id => propertyObject.UniqueId == id ? propertyObject : null, serviceClientFactory, storeInfo);
    }

    /// <summary>
    ///     Updates the language texts associated with the specified language bindings.
    /// </summary>
    /// <param name="targetPredicate">
    ///     A boolean expression to filter the binding targets by.
    /// </param>
    /// <param name="elementLookupCallback">
    ///     A callback that is used to lookup the element from its unique id.
    /// </param>
    /// <param name="serviceClientFactory">
    ///     The service client factory.
    /// </param>
    /// <param name="storeInfo">
    ///     The <see cref="StoreInfo" /> instance.
    /// </param>
    /// <returns>
    ///     The updated bindings.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if <paramref name="targetPredicate" /> is <c>null</c> or the
    ///     <paramref name="elementLookupCallback" /> is <c>null</c> or the <paramref name="serviceClientFactory" /> is
    ///     <c>null</c> or the <paramref name="storeInfo" /> is <c>null</c>.
    /// </exception>
    public static Task<IList<Binding>> UpdateBindingLanguageTextsAsync(Expression<Func<IBindingTargetFilter, bool>> targetPredicate,
        Func<Guid, PropertyObject> elementLookupCallback,
        IServiceClientFactory serviceClientFactory, StoreInfo storeInfo)
    {
        if (targetPredicate == null)
        {
            throw new ArgumentNullException(nameof(targetPredicate));
        }
        if (elementLookupCallback == null)
        {
            throw new ArgumentNullException(nameof(elementLookupCallback));
        }
        if (serviceClientFactory == null)
        {
            throw new ArgumentNullException(nameof(serviceClientFactory));
        }
        if (storeInfo == null)
        {
            throw new ArgumentNullException(nameof(storeInfo));
        }

        return UpdateBindingLanguageTextsCoreAsync(targetPredicate, elementLookupCallback, serviceClientFactory, storeInfo);
    }

    private static async Task<IList<Binding>> UpdateBindingLanguageTextsCoreAsync(Expression<Func<IBindingTargetFilter, bool>> targetPredicate,
        Func<Guid, PropertyObject> elementLookupCallback,
        IServiceClientFactory serviceClientFactory, StoreInfo storeInfo)
    {
        // ConfigureAwait(true) resumes on the caller's context, which matters when callers touch
        // UI-bound property objects after the await.
        var bindings = await serviceClientFactory.GetInstance<IBindingService>(storeInfo).GetByTargetFilterAsync<Binding>(targetPredicate, b => b.Type == BindingType.Language).ConfigureAwait(true);
        // With no bindings there are no texts to look up, so the store is not queried a second
        // time.
        if (bindings.Count == 0)
        {
            return bindings;
        }

        // Each language binding is assumed to have at least one binding source, and its first
        // source holds the text id. Duplicate ids collapse in the set, so each text is queried
        // once.
        var textIds = bindings.Select(b => b.BindingSources[0].ObjectId).ToHashedSet();
        // One store round trip fetches every referenced text, keyed by unique id for constant-time
        // lookup in the loop below.
        var library = await serviceClientFactory.GetInstance<ILanguageService>(storeInfo).GetLanguageTextsForTableAsync(t => textIds.Contains(t.UniqueId)).ToDictionaryAsync(t => t.UniqueId).ConfigureAwait(true);

        foreach (var b in bindings)
        {
            var id = b.BindingSources[0].ObjectId;
            // Bindings whose source id is null, or whose text no longer exists in the store, are
            // left unchanged but are still returned.
            if (id.HasValue && library.TryGetValue(id.Value, out var info))
            {
                // The callback may return null for targets it does not know; the single-object
                // overload returns null for every id except its own.
                var propertyObject = elementLookupCallback(b.BindingTarget.ObjectId);
                if (propertyObject != null)
                {
                    // No element is passed here, so nothing is invalidated; only the property
                    // value and the binding text change.
                    UpdateLangBinding(null, propertyObject, b, info);
                }
            }
        }
        // The returned list holds every language binding found, not only those that were updated.
        return bindings;
    }

    /// <summary>
    ///     Updates the language text of a binding with the language returned by the language service.
    /// </summary>
    /// <param name="targetPredicate">
    ///     A boolean expression to filter the binding targets by.
    /// </param>
    /// <param name="elements">
    ///     A collection of all the associated <see cref="IElement" />'s.
    /// </param>
    /// <param name="serviceClientFactory">
    ///     The service client factory.
    /// </param>
    /// <param name="storeInfo">
    ///     The <see cref="StoreInfo" /> instance.
    /// </param>
    /// <returns>
    ///     A <see cref="Task" /> that is completed when the bindings, if any, are updated.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if <paramref name="targetPredicate" /> is <c>null</c> or the <paramref name="elements" /> is <c>null</c> or the
    ///     <paramref name="serviceClientFactory" /> is <c>null</c> or the <paramref name="storeInfo" /> is <c>null</c>.
    /// </exception>
    public static Task UpdateLanguageBindingTextForContentDisplayAsync(Expression<Func<IBindingTargetFilter, bool>> targetPredicate, IEnumerable<IElement> elements,
        IServiceClientFactory serviceClientFactory, StoreInfo storeInfo)
    {
        if (targetPredicate == null)
        {
            throw new ArgumentNullException(nameof(targetPredicate));
        }
        if (elements == null)
        {
            throw new ArgumentNullException(nameof(elements));
        }
        if (serviceClientFactory == null)
        {
            throw new ArgumentNullException(nameof(serviceClientFactory));
        }
        if (storeInfo == null)
        {
            throw new ArgumentNullException(nameof(storeInfo));
        }

        return UpdateLanguageBindingTextForContentDisplayCoreAsync(targetPredicate, elements, serviceClientFactory, storeInfo);
    }

    private static async Task UpdateLanguageBindingTextForContentDisplayCoreAsync(Expression<Func<IBindingTargetFilter, bool>> targetPredicate, IEnumerable<IElement> elements,
        IServiceClientFactory serviceClientFactory, StoreInfo storeInfo)
    {
        var bindings = await serviceClientFactory.GetInstance<IBindingService>(storeInfo).GetByTargetFilterAsync<Binding>(targetPredicate, b => b.Type == BindingType.Language)
            .ConfigureAwait(true);
        // Bindings are grouped by the target's full object name, because elements below are
        // matched by model name rather than by id.
        var bindingMap = bindings.ToMultiValueDictionary(b => b.BindingTarget.ObjectFullName);
        if (bindingMap.Count == 0)
        {
            return;
        }

        var textIds = bindingMap.SelectMany(b => b.Value).Select(b => b.BindingSources[0].ObjectId).ToHashedSet();
        var library = await serviceClientFactory.GetInstance<ILanguageService>(storeInfo).GetLanguageTextsForTableAsync(t => textIds.Contains(t.UniqueId)).ToDictionaryAsync(t => t.UniqueId)
            .ConfigureAwait(true);
        foreach (var element in elements)
        {
            // Every element is assumed to be a graphic visual; an element of another type makes
            // the cast fail.
            var model = element.Cast<BRASANO.Core.GraphicObjects.GraphicVisualBase>().Model;
            // Elements without any language binding are skipped.
            if (bindingMap.TryGetValue(model.Name, out var bindingList))
            {
                foreach (var b in bindingList)
                {
                    var id = b.BindingSources[0].ObjectId;
                    if (id.HasValue && library.TryGetValue(id.Value, out var info))
                    {
                        // The element is passed so that it can be redrawn once its property value
                        // changes.
                        UpdateLangBinding(element, model, b, info);
                    }
                }
            }
        }
    }

    private static void UpdateLangBinding(IElement element, PropertyObject propertyObject, Binding langBinding, LanguageTextInfo text)
    {
        // If the property already holds a binding value, its fallback is reused. This keeps
        // repeated refreshes from nesting binding values inside one another.
        var value = propertyObject.GetValue(langBinding.BindingTarget.PropertyFullName);
        var fallBackValue = value is BindingValue bindingValue ? bindingValue.FallbackValue : value;
        var bv = langBinding.ToBindingValue(fallBackValue);
        // The text is shown as "id:text", and the same string is written to both the binding and
        // the property value. For example, id 12 with text "Start" gives "12:Start".
        bv.BindingText = langBinding.BindingText = text.Id + ":" + text.LanguageText;
        // Redrawing happens only when SetValue reports that the value was stored.
        if (propertyObject.SetValue(langBinding.BindingTarget.PropertyFullName, bv))
        {
            element?.Invalidate();
        }
    }
}
