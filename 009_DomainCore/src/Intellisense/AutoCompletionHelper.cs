/*
 * Static helpers shared by the auto-completion providers. They classify the identifier under the
 * caret as a method call, a literal or an object name, and match prefixes without regard to case.
 * They also turn property definitions, property status maps and keyword lists into
 * AutoCompletionItem lists, offering only definitions that are a binding source themselves or have
 * a leaf descendant that is. A dotted search text is resolved segment by segment, so only names at
 * the typed depth are suggested. CanIncludeItems and IsKeywordAllowed let a provider decide, per
 * request, whether its items may appear at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

// ReSharper disable once CheckNamespace
namespace Domain.Core.Intellisense
{
	public static class AutoCompletionHelper
	{
		/// <summary>
		/// True only for a non-empty identifier that contains an opening parenthesis anywhere; null
		/// and empty give false.
		/// </summary>
		public static bool IsMethodInvocation(string identifier)
		{
			return identifier?.Length > 0 && identifier.Contains("(");
		}

		/// <summary>
		/// A double quote anywhere, or an ASCII digit as the first character, counts as a literal,
		/// so 12ab qualifies while a1 does not; null and empty give false.
		/// </summary>
		public static bool IsStringOrNumericLiteral(string identifier)
		{
			return identifier?.Length > 0 && (identifier.Contains('"') || (identifier[0] >= '0' && identifier[0] <= '9'));
		}

		public static bool IsMatching(string source, string text)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (text == null)
				throw new ArgumentNullException("text");
			// Parentheses are stripped from both ends of the typed text only, so "(Al" and "Al()"
			// both match "All" ignoring case.
			text = text.Trim('(', ')');
			return source.StartsWith(text, StringComparison.OrdinalIgnoreCase);
		}

		public static IEnumerable<PropertyDefinition> FilterProperties(this IPropertyDefinitionStore store,
		                                                               ObjectType objectType,
		                                                               string subType,
		                                                               string propertyName)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			// The unfiltered list is kept because the dotted path below looks up the parent by its
			// full name in it.
			var allProperties = store.GetPropertyDefinitions(objectType, subType, null);
			var propertyCollection = allProperties.Where(CanUseAsSelfOrChildAsBindingSource);

			// A null or empty name returns every usable definition; all filtering here stays a
			// deferred LINQ query until the caller enumerates it.
			if (string.IsNullOrEmpty(propertyName))
				return propertyCollection;
			// Only the last dot splits the text: for "Motor.Drive.Sp" the parent full name is
			// "Motor.Drive" and "Sp" is the prefix matched against that parent's direct children.
			var lastIndexOfDot = propertyName.LastIndexOf('.');
			if (lastIndexOfDot < 0)
				return propertyCollection.Where(x => x.PropertyName.StartsWith(propertyName, StringComparison.OrdinalIgnoreCase));
			// A leading dot leaves no parent name, so nothing is offered.
			if (lastIndexOfDot == 0)
				return Enumerable.Empty<PropertyDefinition>();
			var parentPropertyFullName = propertyName.Substring(0, lastIndexOfDot);
			propertyName = propertyName.Substring(lastIndexOfDot + 1);
			var propertyDefinition = allProperties[parentPropertyFullName];
			// A parent that is not found, or that is a list, offers no children.
			if (propertyDefinition == null || propertyDefinition.IsList)
				return Enumerable.Empty<PropertyDefinition>();
			// Here a child qualifies if it or any descendant allows binding, not only leaf
			// descendants as in CanUseAsSelfOrChildAsBindingSource.
			return propertyDefinition.Children.Where(x => x.AllowAsBindingSource ||
			                                              x.Children.Count > 0 && x.Children.EnumerateHierarchy(c => c.Children).Any(c => c.AllowAsBindingSource))
			                         .Where(x => x.PropertyName.StartsWith(propertyName, StringComparison.OrdinalIgnoreCase));
		}

		public static ICollection<AutoCompletionItem> FilterAndCreatePropertyItems(this IPropertyDefinitionStore store,
		                                                                           ObjectType objectType,
		                                                                           string subType,
		                                                                           string propertyName)
		{
			var result = FilterProperties(store, objectType, subType, propertyName);
			// The item type name is always the object type's name, even when subType is given,
			// whereas the other overload prefers subType.
			var typeName = objectType.ToString();
			return result.Select(p => new AutoCompletionItem(p.PropertyName, typeName, Kind.Property)).ToList();
		}

		public static ICollection<AutoCompletionItem> FilterAndCreatePropertyItems(this IPropertyDefinitionStore store,
		                                                                           ObjectType objectType,
		                                                                           string subType,
		                                                                           string searchText,
		                                                                           IDictionary<string, PropertyStatusInfo> availableProperties)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			if (searchText == null)
				throw new ArgumentNullException("searchText");
			if (availableProperties == null)
				throw new ArgumentNullException("availableProperties");
			// Shared across all entries, so each segment name is offered once, compared
			// case-sensitively.
			var uniqueSet = new HashSet<string>(StringComparer.Ordinal);
			var typeName = string.IsNullOrEmpty(subType) ? objectType.ToString() : subType;
			// Entries with status None are skipped, and GetBindablePropertyName returns null for
			// every entry that does not fit the search; those nulls are dropped.
			return availableProperties.Where(p => p.Value.PropertyStatus != PropertyStatus.None)
			                          .Select(p => GetBindablePropertyName(p.Value.PropertyDefinition, searchText, p.Key, uniqueSet))
			                          .Where(propertyName => propertyName != null)
			                          .Select(propertyName => new AutoCompletionItem(propertyName, typeName, Kind.Property))
			                          .ToList();
		}

		private static string GetBindablePropertyName(PropertyDefinition definition,
		                                              string searchText,
		                                              string propertyFullName,
		                                              ISet<string> uniqueSet)
		{
			// Members whose parent is a list are never offered.
			if (definition.Parent?.IsList ?? false)
				return null;
			var bindablePropertyNames = propertyFullName.SplitPropertyNames();
			var splittedSearchText = searchText.SplitPropertyNames();
			// Only names with as many segments as the search text qualify, e.g. ["Motor","Speed"]
			// against ["Motor","Sp"] as SplitPropertyNames returns them; a shallower or deeper
			// property returns null.
			if (splittedSearchText.Length != bindablePropertyNames.Length)
				return null;
			// The last typed segment only needs to be a case-insensitive prefix of the property
			// segment at the same position.
			if (!bindablePropertyNames[splittedSearchText.Length - 1].StartsWith(splittedSearchText.Last(), StringComparison.OrdinalIgnoreCase))
				return null;
			var prefixChecked = true;
			// Every earlier segment must equal the property's segment exactly, case included, and
			// the first mismatch rejects the entry.
			for (var i = 0; i < splittedSearchText.Length - 1; i++)
			{
				prefixChecked = bindablePropertyNames[i].Equals(splittedSearchText[i]);
				if (!prefixChecked)
					break;
			}
			if (!prefixChecked)
				return null;
			var propertyName = bindablePropertyNames[splittedSearchText.Length - 1];
			// The name enters uniqueSet before the binding-source check, so a later entry with the
			// same segment name is skipped even if this one is rejected below.
			if (!uniqueSet.Add(propertyName))
				return null;
			if (!CanUseAsSelfOrChildAsBindingSource(definition))
				return null;
			return propertyName;
		}

		private static bool CanUseAsSelfOrChildAsBindingSource(PropertyDefinition definition)
		{
			// A leaf answers by its own flag; a parent ignores its own flag and qualifies only if
			// some leaf among the descendants yielded by EnumerateHierarchy allows binding.
			if (definition.Children.Count == 0)
				return definition.AllowAsBindingSource;
			return definition.Children.EnumerateHierarchy(c => c.Children).Where(c => c.Children.Count == 0).Any(c => c.AllowAsBindingSource);
		}

		public static ICollection<AutoCompletionItem> CreateItemsFromKeywords(ICollection<string> keywords,
		                                                                      string searchText,
		                                                                      ICollection<string> keywordsToInclude)
		{
			if (keywords == null)
				throw new ArgumentNullException("keywords");
			IEnumerable<string> result = keywords;
			// A null searchText keeps every keyword, and so does an empty one, since every string
			// starts with the empty string.
			if (searchText != null)
				result = keywords.Where(k => k.StartsWith(searchText, StringComparison.OrdinalIgnoreCase));
			// A non-empty include list filters the full keywords collection, so it replaces the
			// prefix filter instead of narrowing it.
			if (keywordsToInclude != null && keywordsToInclude.Count > 0)
				result = keywords.Where(keywordsToInclude.Contains);
			return result.Select(k => new AutoCompletionItem(k, k, Kind.Text))
			             .ToList(keywords.Count);
		}

		public static bool IsKeywordAllowed(ICollection<string> supportedKeywords, string keyword, AutoCompletionRequest autoCompletionRequest)
		{
			if (supportedKeywords == null)
				throw new ArgumentNullException("supportedKeywords");
			if (keyword == null)
				throw new ArgumentNullException("keyword");
			if (autoCompletionRequest == null)
				throw new ArgumentNullException("autoCompletionRequest");
			if (!supportedKeywords.Contains(keyword))
				return false;
			// With no include list every supported keyword is allowed; otherwise the keyword must
			// also be listed there.
			if (autoCompletionRequest.IdentifiersToInclude == null || autoCompletionRequest.IdentifiersToInclude.Count == 0)
				return true;
			return autoCompletionRequest.IdentifiersToInclude.Contains(keyword);
		}

		public static bool IsValidObjectName(string identifier)
		{
			if (identifier == null)
				throw new ArgumentNullException("identifier");
			// The identifier must be non-empty, because indexing an empty string throws; only a
			// leading ASCII digit makes the name invalid.
			var firstChar = identifier[0];
			return firstChar < '0' || firstChar > '9';
		}

		public static bool CanIncludeItems(AutoCompletionRequest autoCompletionRequest, BindingType providerType)
		{
			if (autoCompletionRequest == null)
				throw new ArgumentNullException("autoCompletionRequest");
			// Items are restricted only when the request asks for exactly one binding type other
			// than Dynamic or Bit, targets a Block with sub type Value.Variable or
			// Value.LocalVariable, and the provider's type differs; every other case includes
			// them.
			if (autoCompletionRequest.SupportedBindingTypes.Count != 1)
				return true;
			var requestedType = autoCompletionRequest.SupportedBindingTypes.First();
			if (requestedType == BindingType.Dynamic || requestedType == BindingType.Bit)
				return true;
			if (autoCompletionRequest.TargetObjectType != ObjectType.Block)
				return true;
			if (autoCompletionRequest.TargetSubType != "Value.Variable" &&
			    autoCompletionRequest.TargetSubType != "Value.LocalVariable")
				return true;
			if (providerType == requestedType)
				return true;
			// In the restricted case the items still appear once a '[' occurs before the caret.
			if (autoCompletionRequest.CaretPosition == 0)
				return false;

			if (string.IsNullOrEmpty(autoCompletionRequest.Text))
				return false;

			// Capping at the text length keeps IndexOf in range when the caret lies past the end.
			// For example, text "Arr[" with caret 4 finds '[' at 3 and returns true, while caret 2
			// searches only "Ar" and returns false.
			var maxCharacters = Math.Min(autoCompletionRequest.CaretPosition, autoCompletionRequest.Text.Length);
			return autoCompletionRequest.Text.IndexOf('[', 0, maxCharacters) >= 0;
		}
	}
}
