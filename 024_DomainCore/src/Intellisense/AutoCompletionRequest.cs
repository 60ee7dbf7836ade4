using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.Intellisense
{
	/// <summary>
	/// Input for one completion query: the expression text, the caret position, the binding types
	/// the caller allows and the project store the expression belongs to.
	/// </summary>
	public class AutoCompletionRequest
	{
		#region Constants

		private readonly BindingType _activeBindingType;
		/// <summary>
		/// Language table binding types are treated as a group. When one of them is active, it is
		/// the only type offered; otherwise all of them are removed from the supported types.
		/// </summary>
		private static readonly ICollection<BindingType> LanguageBindingTypes = new HashSet<BindingType>
		{
			BindingType.LanguageTableId,
			BindingType.LanguageTableLocalId,
			BindingType.LanguageTableText,
		};

		#endregion

		#region Constructors

		public AutoCompletionRequest(string text, int caretPosition, BindingTypeCollection supportedBindingTypes, BindingType activeBindingType, bool isTextEditor, StoreInfo storeInfo, Guid? screenId = null, ObjectType? targetObjectType = null)
		{
			Text = text;
			CaretPosition = caretPosition;
			// StoreInfo is the only required reference; a null storeInfo throws here, while text
			// and supportedBindingTypes are stored without checks.
			StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
			ScreenId = screenId;
			TargetObjectType = targetObjectType;
			SupportedBindingTypes = supportedBindingTypes;
			_activeBindingType = activeBindingType;
			IsTextEditor = isTextEditor;
		}

        #endregion

        #region Properties

		/// <summary>
		/// Gets a value indicating whether the textbox that text assigned is a text editor.
		/// Text editors are able to show bindingspecific properties on their right side and
		/// does not have their active binding type.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is text editor; otherwise, <c>false</c>.
		/// </value>
		public bool IsTextEditor { get; }

        /// <summary>
        /// The full text of the expression. May or may not include the '>' character at the beginning.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; }

        /// <summary>
        /// Gets the position of the cursor within the expression.
        /// </summary>
        /// <value>
        /// The caret position.
        /// </value>
        public int CaretPosition { get; }

        /// <summary>
        /// Defaults to true, so callers must switch it off if they want results for empty text.
        /// </summary>
        public bool IgnoreEmptyText { get; set; } = true;

        /// <summary>
        /// Gets the supported language types.
        /// </summary>
        /// <value>
        /// The supported language types.
        /// </value>
        public BindingTypeCollection SupportedBindingTypes { get; }

		/// <summary>
		/// Gets the preferred list of languages.
		/// </summary>
		/// <value>
		/// The supported language types.
		/// </value>
		public BindingTypeCollection FilteredBindingTypes
		{
			// A new collection is built on every read, so callers should keep the result rather
			// than read the property repeatedly.
			get { return GetFilteredBindingTypes(); }
		}

		/// <summary>
		/// Gets a <see cref="StoreInfo"/> object specifying the version of project
		/// expected at runtime. This is important to know as properties may be added,
		/// removed or altered later on in the project's life-cycle.
		/// </summary>
		/// <value>
		/// The store info.
		/// </value>
		public StoreInfo StoreInfo { get; }

		public Guid? ScreenId { get; }

		public ObjectType? TargetObjectType { get; }

        public string TargetSubType { get; set; }

        public string ProviderName { get; set; }

		public IList<string> IdentifiersToInclude { get; set; }

		public bool ExcludeProperties { get; set; }

		public string DefaultPrefix { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Example: active type LanguageTableText gives just { LanguageTableText }. Any other
        /// active type gives SupportedBindingTypes without the three language types. That branch
        /// reads SupportedBindingTypes, so it throws if that value is null.
        /// </summary>
        private BindingTypeCollection GetFilteredBindingTypes()
        {
            if (LanguageBindingTypes.Contains(_activeBindingType))
            {
                return new BindingTypeCollection { _activeBindingType };
            }
            else
            {
                return new BindingTypeCollection(SupportedBindingTypes.Where(b => !LanguageBindingTypes.Contains(b)));
            }
        }

        #endregion
    }
}
