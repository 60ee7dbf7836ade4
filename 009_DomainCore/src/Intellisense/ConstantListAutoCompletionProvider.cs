/*
 * Offers a fixed list holding the single constant word All. Dotted identifiers are walked through
 * CustomAutoCompletionItem children so that matches appear at the typed depth. Its store, screen
 * and binding-type checks all answer false, so the service uses it only when a request names
 * "ConstantList" as its ProviderName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

// ReSharper disable once CheckNamespace
namespace Domain.Core.Intellisense
{
	public class ConstantListAutoCompletionProvider : IAutoCompletionProvider
	{
		/// <summary>
		/// A shared read-only list that is handed to callers directly; adding to it throws
		/// NotSupportedException.
		/// </summary>
		private static readonly IList<AutoCompletionItem> Items = new ReadOnlyCollection<AutoCompletionItem>(new AutoCompletionItem[]
		                                                                                  {
			                                                                                  CreateItem("All", "All")
		                                                                                  });

		public string ProviderName => "ConstantList";

		public Task<ICollection<AutoCompletionItem>> GetAutoCompletionListAsync(AutoCompletionInfo autoCompletionInfo,
		                                                                        AutoCompletionRequest autoCompletionRequest,
		                                                                        CancellationToken cancellationToken = default)
		{
			if (autoCompletionInfo == null)
				throw new ArgumentNullException("autoCompletionInfo");
			if (autoCompletionRequest == null)
				throw new ArgumentNullException("autoCompletionRequest");
			// Method calls and literals get no constants.
			if (AutoCompletionHelper.IsMethodInvocation(autoCompletionInfo.NormalizedIdentifier))
				return Task.FromResult<ICollection<AutoCompletionItem>>(null);

			if (AutoCompletionHelper.IsStringOrNumericLiteral(autoCompletionInfo.NormalizedIdentifier))
				return Task.FromResult<ICollection<AutoCompletionItem>>(null);
			return GetAutoCompletionListImpl(autoCompletionInfo);
		}

		private static Task<ICollection<AutoCompletionItem>> GetAutoCompletionListImpl(AutoCompletionInfo autoCompletionInfo)
		{
			// An empty identifier returns the whole list.
			if (string.IsNullOrEmpty(autoCompletionInfo.NormalizedIdentifier))
				return Task.FromResult((ICollection<AutoCompletionItem>)Items);
			// Every part but the last must match an item's DisplayText exactly (ordinal) and that
			// item must have children. For example, "Al" skips the loop, while "All.x" finds All
			// without children and yields null.
			var parts = autoCompletionInfo.NormalizedIdentifier.Split('.');
			IEnumerable<AutoCompletionItem> scope = Items;
			var idx = 0;
			while (idx < parts.Length - 1)
			{
				if (string.IsNullOrEmpty(parts[idx]) && idx == parts.Length - 1)
					break;
				var customItem = scope.FirstOrDefault(i => i.DisplayText.Equals(parts[idx], StringComparison.Ordinal)) as CustomAutoCompletionItem;
				idx++;
				if (customItem?.Children?.Count > 0)
				{
					scope = customItem.Children;
				}
				else
				{
					scope = null;
					break;
				}
			}

			ICollection<AutoCompletionItem> result = null;
			if (scope != null)
				result = scope.Where(i => AutoCompletionHelper.IsMatching(i.DisplayText, parts[parts.Length - 1])).ToList();
			return Task.FromResult(result);
		}

		public bool CanUseInStore(StoreType storeType)
		{
			return false;
		}

		public bool RequireScreenContext()
		{
			return false;
		}


		public bool CanUseWithBindingType(BindingType bindingType)
		{
			return false;
		}
		
		private static CustomAutoCompletionItem CreateItem(string text,
		                                                   string value = null,
		                                                   string group = null,
		                                                   AutoCompleteActionType autoCompleteActionType =
			                                                   AutoCompleteActionType.InsertText)
		{
			// When no value is given, the text also fills the first constructor argument.
			return new CustomAutoCompletionItem(value ?? text,
			                                    null,
			                                    Kind.Text,
			                                    text,
			                                    null,
			                                    group,
			                                    autoCompleteActionType);
		}
	}
}
