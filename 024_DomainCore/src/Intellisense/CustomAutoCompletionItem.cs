/*
 * Auto completion item that can hold nested child items. Unlike the base constructor, which makes
 * them optional, its constructor requires type, kind and display text arguments.
 */
using System.Collections.Generic;

namespace Domain.Core.Intellisense
{
	/// <summary>
	/// Represents a customisable return type for implementors.
	/// </summary>
	public class CustomAutoCompletionItem : AutoCompletionItem
	{
        public IList<CustomAutoCompletionItem> Children { get; set; }

        public CustomAutoCompletionItem(string value, string type, Kind kind, string displayText, string description = null, string group = null, AutoCompleteActionType autoCompleteActionType = AutoCompleteActionType.Append)
			: base(value, type, kind, displayText, description, group, autoCompleteActionType)
		{

		}
	}
}
