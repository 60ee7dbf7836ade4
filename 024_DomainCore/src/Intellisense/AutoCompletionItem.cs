using System;

namespace Domain.Core.Intellisense
{
	/// <summary>
	/// Represents an item in an auto complete dropdown. <see cref="EmbeddedBindingType"/> should be used in order to
	/// create an embedded expression when the item is selected. <see cref="Value"/> should hold the value representing
	/// the corresponding binding type's identifier.
	/// </summary>
	public class AutoCompletionItem
	{
		#region Fields

		private readonly string _displayText;
		private string _primaryOrderKey;

        #endregion

        #region Constructors

        /// <summary>
        /// Value is required and is the fallback for both DisplayText and PrimaryOrderKey; the
        /// other text arguments may be null.
        /// </summary>
        public AutoCompletionItem(string value, string type = null, Kind kind = Kind.None, string displayText = null, string description = null, string group = null, AutoCompleteActionType autoCompleteActionType = AutoCompleteActionType.Append)
		{
			Value = value ?? throw new ArgumentNullException(nameof(value));
			Type = type;
			Kind = kind;
			_displayText = displayText;
			Description = description;
			Group = group;
			AutoCompleteActionType = autoCompleteActionType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the identifier.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        public string DisplayText => _displayText ?? Value;

        /// <summary>
        /// Gets or sets the name of the identifier used when ordering, if different to the <see cref="DisplayText"/>.
        /// </summary>
        /// <value>
        /// The primary order key.
        /// </value>
        public string PrimaryOrderKey
		{
			// The fallback chain is PrimaryOrderKey, then DisplayText, then Value. Setting the key
			// to null brings the fallback back.
			get { return _primaryOrderKey ?? DisplayText; }
			set { _primaryOrderKey = value; }
		}

        /// <summary>
        /// Gets or sets a value that can be used in conjunction with <see cref="DisplayText"/> during ordering
        /// to provide tertiary order control. For example, if this item represents a local symbol, it can be its global ID.
        /// </summary>
        /// <value>
        /// The secondary order.
        /// </value>
        public long SecondaryOrder { get; set; }

        /// <summary>
        /// Gets the item's description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; }

        /// <summary>
        /// Gets the item's value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; }

        /// <summary>
        /// Gets the item's type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; }

        /// <summary>
        /// Gets the item's type's group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        public string Group { get; }

        /// <summary>
        /// Gets a value representing how the auto complete provider should handle the invocation of
        /// this item in an auto complete window.
        /// </summary>
        /// <value>
        /// The auto complete action performed when the item is invoked.
        /// </value>
        public AutoCompleteActionType AutoCompleteActionType { get; }

        /// <summary>
        /// Gets the item's kind.
        /// </summary>
        /// <value>
        /// The kind.
        /// </value>
        public Kind Kind { get; }

        #endregion
    }
}
