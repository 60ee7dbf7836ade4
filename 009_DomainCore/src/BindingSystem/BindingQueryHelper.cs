/*
 * Builds LINQ expression predicates over IBindingFilter from a search request.
 * BuildSearchPredicate switches on the runtime type of SearchInfoBase. Language searches match
 * text ids, and converter searches test ConverterName. Binding searches take a wildcard or an
 * exact branch, depending on whether the search text contains '*'. Each binding branch widens the
 * accepted binding types for the search kind and may restrict results to one screen. It then tests
 * sources whose type appears in GetSupportedSourceObjectTypes through IsBindingSourceMatches. The
 * helper holds no state: every predicate captures the search object and text in its closure.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    internal static class BindingQueryHelper
    {
        /// <summary>
        /// Entry point. It throws for a null request, and for any SearchInfoBase subtype not listed
        /// in the switch below.
        /// </summary>
        public static Expression<Func<IBindingFilter, bool>> BuildSearchPredicate(SearchInfoBase searchInfo)
        {
            if (searchInfo == null)
            {
                throw Exceptions.ArgumentNull("searchInfo");
            }

            // A null SearchText is treated as empty, so it never contains '*' and takes the exact
            // branches. An empty text then fails every source comparison in
            // IsBindingSourceMatches.
            string searchText = searchInfo.SearchText ?? string.Empty;
            // An asterisk anywhere in the text switches the whole search to Like pattern matching,
            // for example 'Cust*' or '*.Name'.
            bool wildChar = searchText.Contains('*');

            // Language searches ignore both the text and the wildcard flag and match only by their
            // TextIds.
            return searchInfo switch
            {
                LanguageTextSearchInfo languageSearch => BuildLanguageSearchPredicate(languageSearch),
                BindingSearchInfo bindingSearch => BuildSearchPredicate(bindingSearch, searchText, wildChar),
                BindingConverterSearchInfo converterSearch => BuildSearchPredicate(converterSearch, searchText, wildChar),
                _ => throw Exceptions.ArgumentInvalid("searchInfo", "Value provided for 'searchInfo' not supported.")
            };
        }

        /// <summary>
        /// Matches only bindings that have a converter. The null check keeps Like and Equals from
        /// being called on a missing name.
        /// </summary>
        private static Expression<Func<IBindingFilter, bool>> BuildSearchPredicate(BindingConverterSearchInfo converterSearchInfo, string searchText, bool wildChar)
        {
            if (wildChar)
            {
                return binding => binding.ConverterName != null && binding.ConverterName.Like(searchText, converterSearchInfo.IsCaseSensitive);
            }

            // Case sensitivity picks ordinal or ordinal-ignore-case comparison, the same choice
            // the other exact paths make.
            StringComparison comparison = converterSearchInfo.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return binding => binding.ConverterName != null && binding.ConverterName.Equals(searchText, comparison);
        }

        /// <summary>
        /// Routes a binding search to the pattern builder or the exact builder. Both draw on the
        /// same source object type table.
        /// </summary>
        private static Expression<Func<IBindingFilter, bool>> BuildSearchPredicate(BindingSearchInfo bindingSearch, string searchText, bool wildChar)
        {
            if (!wildChar)
            {
                return BuildSearchPredicate(bindingSearch, searchText);
            }

            return BuildSearchPredicateWithWildChar(bindingSearch, searchText);
        }

        /// <summary>
        /// A binding matches if it is a LanguageTableText binding and at least one of its
        /// LanguageText sources has a full name listed in TextIds.
        /// </summary>
        private static Expression<Func<IBindingFilter, bool>> BuildLanguageSearchPredicate(LanguageTextSearchInfo languageTextSearch)
        {
            return
                binding =>
                binding.Type == BindingType.LanguageTableText &&
                binding.BindingSources.Any(
                    source =>
                    source.ObjectType == ObjectType.LanguageText &&
                    languageTextSearch.TextIds.Contains(source.ObjectFullName));
        }

        private static Expression<Func<IBindingFilter, bool>> BuildSearchPredicateWithWildChar(BindingSearchInfo bindingSearch, string searchText)
        {
            // Computed once outside the lambda, so the predicate captures this array. A binding
            // type with no mapping yields an empty array, and then no source can match.
            var objectTypes = GetSupportedSourceObjectTypes(bindingSearch.BindingType);

            // Kinds other than ControlAction and ScreenLink ignore ScreenId and also accept
            // LinkValue bindings, plus ActionParameterValue for Action searches. The wildcard
            // paths never compare BindingText and test only sources.
            if (bindingSearch.BindingType != BindingType.ControlAction &&
                bindingSearch.BindingType != BindingType.ScreenLink)
            {
                return binding =>
                       (binding.Type == bindingSearch.BindingType ||
                        binding.Type == BindingType.LinkValue ||
                        (bindingSearch.BindingType == BindingType.Action && binding.Type == BindingType.ActionParameterValue)) &&
                       binding.BindingSources.Any(
                           source =>
                           objectTypes.Contains(source.ObjectType) &&
                           IsBindingSourceMatches(
                               source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                               searchText, bindingSearch.IsCaseSensitive, true));
            }

            // For the screen-scoped kinds, a ControlAction search also accepts Action and
            // ScreenLink bindings, and a ScreenLink search also accepts NavigateToScreen and
            // Action bindings. Without a ScreenId, bindings on any screen qualify.
            if (!bindingSearch.ScreenId.HasValue)
            {
                return
                    binding =>
                    (binding.Type == bindingSearch.BindingType ||
                     (bindingSearch.BindingType == BindingType.ControlAction &&
                      (binding.Type == BindingType.Action || binding.Type == BindingType.ScreenLink)) ||
                     (bindingSearch.BindingType == BindingType.ScreenLink &&
                      (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.Action))) &&
                    binding.BindingSources.Any(
                        source =>
                        objectTypes.Contains(source.ObjectType) &&
                        IsBindingSourceMatches(
                            source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                            searchText, bindingSearch.IsCaseSensitive, true));
            }

            // Same type and source tests as above, limited to bindings whose target lies on the
            // requested screen.
            return
                binding =>
                binding.BindingTarget.ScreenId == bindingSearch.ScreenId &&
                (binding.Type == bindingSearch.BindingType ||
                 (bindingSearch.BindingType == BindingType.ControlAction &&
                  (binding.Type == BindingType.Action || binding.Type == BindingType.ScreenLink)) ||
                 (bindingSearch.BindingType == BindingType.ScreenLink &&
                  (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.Action))) &&
                    binding.BindingSources.Any(
                        source =>
                        objectTypes.Contains(source.ObjectType) && 
                        IsBindingSourceMatches(
                            source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                            searchText, bindingSearch.IsCaseSensitive, true));
        }

        /// <summary>
        /// Exact-match counterpart of the wildcard builder, split the same way on whether the kind
        /// is ControlAction or ScreenLink.
        /// </summary>
        private static Expression<Func<IBindingFilter, bool>> BuildSearchPredicate(BindingSearchInfo bindingSearch, string searchText)
        {
            if (bindingSearch.BindingType != BindingType.ControlAction &&
                bindingSearch.BindingType != BindingType.ScreenLink)
            {
                return BuildNonScreenObjectSearchPredicate(bindingSearch, searchText);
            }

            return BuildScreenObjectSearchPredicate(bindingSearch, searchText);
        }

        private static Expression<Func<IBindingFilter, bool>> BuildNonScreenObjectSearchPredicate(
            BindingSearchInfo bindingSearch, string searchText)
        {
            var objectTypes = GetSupportedSourceObjectTypes(bindingSearch.BindingType);
            StringComparison comparison = bindingSearch.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // ScreenLink bindings are included for every kind here, unlike the wildcard path, and a
            // Variable search also takes Expression bindings. A binding matches if its whole
            // BindingText equals the search text, or if one of its sources matches exactly.
            return
                binding =>
                (binding.Type == bindingSearch.BindingType ||
                 binding.Type == BindingType.LinkValue ||
                 (bindingSearch.BindingType == BindingType.Action && binding.Type == BindingType.ActionParameterValue) ||
                 (bindingSearch.BindingType == BindingType.Variable && binding.Type == BindingType.Expression) ||
                 binding.Type == BindingType.ScreenLink) &&
                (binding.BindingText.Equals(searchText, comparison) ||
                    binding.BindingSources.Any(
                        source =>
                        objectTypes.Contains(source.ObjectType) &&
                         IsBindingSourceMatches(
                            source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                            searchText, bindingSearch.IsCaseSensitive, false)));
        }

        /// <summary>
        /// BindingText equality counts only when the search is ScreenLink and the binding is a
        /// NavigateToScreen or ScreenLink binding. Every other case must match through a source.
        /// Example: a ScreenLink search for 'Orders' hits a NavigateToScreen binding whose text is
        /// 'Orders' even if none of its sources is a ContextMenuItem.
        /// </summary>
        private static Expression<Func<IBindingFilter, bool>> BuildScreenObjectSearchPredicate(
            BindingSearchInfo bindingSearch, string searchText)
        {
            var objectTypes = GetSupportedSourceObjectTypes(bindingSearch.BindingType);
            StringComparison comparison = bindingSearch.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (!bindingSearch.ScreenId.HasValue)
            {
                return
                    binding =>
                    (binding.Type == bindingSearch.BindingType ||
                    (bindingSearch.BindingType == BindingType.ScreenLink &&
                    (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.Action)) ||
                    (bindingSearch.BindingType == BindingType.ControlAction &&
                    (binding.Type == BindingType.ScreenLink || binding.Type == BindingType.Action))) &&
                    ((bindingSearch.BindingType == BindingType.ScreenLink &&
                    (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.ScreenLink) &&
                      binding.BindingText.Equals(searchText, comparison)) || 
                         binding.BindingSources.Any(
                        source =>
                        objectTypes.Contains(source.ObjectType) &&
                         IsBindingSourceMatches(
                            source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                            searchText, bindingSearch.IsCaseSensitive, false)));
            }

            // When a ScreenId is given, the binding's target screen must equal it before any type
            // or text test applies.
            return
                binding =>
                binding.BindingTarget.ScreenId == bindingSearch.ScreenId &&
                (binding.Type == bindingSearch.BindingType ||
                 (bindingSearch.BindingType == BindingType.ScreenLink &&
                  (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.Action)) ||
                 (bindingSearch.BindingType == BindingType.ControlAction &&
                  (binding.Type == BindingType.ScreenLink || binding.Type == BindingType.Action))) &&
                ((bindingSearch.BindingType == BindingType.ScreenLink &&
                    (binding.Type == BindingType.NavigateToScreen || binding.Type == BindingType.ScreenLink) &&
                      binding.BindingText.Equals(searchText, comparison)) ||
                         binding.BindingSources.Any(
                        source =>
                        objectTypes.Contains(source.ObjectType) &&
                         IsBindingSourceMatches(
                            source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                            searchText, bindingSearch.IsCaseSensitive, false)));
        }

        /// <summary>
        /// Maps the search kind, not the binding's own type, to the source object types worth
        /// comparing. Example: a PropertyValue search checks four property-like types. A Variable
        /// search that accepts an Expression binding still checks only Variable sources. Kinds with
        /// no case, such as Expression or LinkValue, get an empty array.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<ObjectType> GetSupportedSourceObjectTypes(BindingType searchBindingType)
        {
            switch (searchBindingType)
            {
                case BindingType.Variable:
                    return new[] { ObjectType.Variable };
                case BindingType.PropertyValue:
                    return new[] {ObjectType.ScreenProperty, ObjectType.NavigationScreenProperty, ObjectType.SchemaStatement, ObjectType.ScreenParameterProperty};
                case BindingType.Action:
                    return new[] {ObjectType.Action };
                case BindingType.ActionParameterValue:
                    return new[] {ObjectType.Action};
                case BindingType.ScreenLink:
                    return new[] { ObjectType.ContextMenuItem };
                case BindingType.NavigateToScreen:
                    return new[] { ObjectType.ContextMenuItem };
                case BindingType.ApiParameterValue:
                    return new[] { ObjectType.ProxyCommandParameterInputValue };
                case BindingType.ExternalData:
                    return new[] {ObjectType.ApplicationExternalDataProperty, ObjectType.ApplicationExternalDataObject, ObjectType.ScreenExternalDataProperty, ObjectType.AssociationExternalDataProperty, ObjectType.GlobalExternalDataProperty};
                case BindingType.Navigation:
                    return new[] { ObjectType.ControlAction, ObjectType.ApplicationArea};
                case BindingType.ControlAction:
                    return new[] { ObjectType.ApplicationMethod, ObjectType.ScreenMethod, ObjectType.ProcedureMethod, ObjectType.PreviousScreenTransition, ObjectType.ControlMethod };
                case BindingType.LanguageTableText:
                    return new[] {ObjectType.LanguageText};
                case BindingType.GlobalValue:
                    return new[] { ObjectType.NavigationScreenProperty, ObjectType.ApplicationParameterProperty };
                case BindingType.ConstantValue:
                    return new[] {ObjectType.ConfigurationSetting};
                case BindingType.ApiParameterOutputValue:
                    return new[] { ObjectType.OutputFilterContainerProperty };
                default:
                    return Array.Empty<ObjectType>();
            }
        }

        /// <summary>
        /// Source test called from inside the predicates. A missing object name or an empty search
        /// text never matches, whatever the mode.
        /// </summary>
        private static bool IsBindingSourceMatches(
            ObjectType objectType, string objectName, string propertyName, 
            string searchText, bool isCaseSensitive, bool wildChar)
        {
            if(string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            if (!wildChar)
            {
                return EqualsBindingSourceCore(objectType, objectName, propertyName, searchText, isCaseSensitive);
            }

            return LikeBindingSourceCore(objectType, objectName, propertyName, searchText, isCaseSensitive);
        }

        /// <summary>
        /// Qualifies the object name with the identifier from GetObjectIdentifier when one exists.
        /// It tries the pattern on the object name alone and then, if the source has a property, on
        /// object.property. Example: with object Customer, property Name and no identifier, the
        /// pattern '*.Name' is tried on 'Customer' and then on 'Customer.Name'.
        /// </summary>
        private static bool LikeBindingSourceCore(
            ObjectType objectType, string objectName, string propertyName, 
            string searchText, bool isCaseSensitive)
        {
            string objectIdentifier = PropertyObjectExtensions.GetObjectIdentifier(objectType);
            if (objectIdentifier != null)
            {
                objectName = objectIdentifier + "." + objectName;
            }

            if (objectName.Like(searchText, isCaseSensitive))
            {
                return true;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                return false;
            }

            return (objectName + "." + propertyName).Like(searchText, isCaseSensitive);
        }

        /// <summary>
        /// Uses the same qualification as LikeBindingSourceCore but requires full-string equality.
        /// For object Customer, property Name and no identifier, the text must be 'Customer' or
        /// 'Customer.Name'; a partial 'Cust' matches neither.
        /// </summary>
        private static bool EqualsBindingSourceCore(
            ObjectType objectType, string objectName, string propertyName, string searchText, bool isCaseSensitive)
        {
            string objectIdentifier = PropertyObjectExtensions.GetObjectIdentifier(objectType);
            if (objectIdentifier != null)
            {
                // With an identifier I, the candidates become 'I.Customer' and 'I.Customer.Name',
                // so text without that prefix cannot match such sources.
                objectName = objectIdentifier + "." + objectName;
            }

            StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (string.Equals(objectName, searchText, comparison))
            {
                return true;
            }

            return !string.IsNullOrEmpty(propertyName) && string.Equals(objectName + "." + propertyName, searchText, comparison);
        }
    }
}
