using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides metadata for snippets.
    /// </summary>
    public class SupportedSnippet : FreezableBase
    {
        /// <summary>
        /// Metadata for a code snippet; a snippet can hold nested snippets in SubItems.
        /// </summary>
        private string _name;

        private string _code;

        private string _localizationKey;

        private string _action;

        private string _function;

        /// <summary>
        /// Gets or sets the name of the snippet.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Gets or sets the localization key of the snippet.
        /// </summary>
        public string LocalizationKey
        {
            get => _localizationKey;
            set => SetProperty(ref _localizationKey, value);
        }

        /// <summary>
        /// Gets or sets the code of the snippet.
        /// </summary>
        public string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        /// <summary>
        /// Gets or sets the actions covered by the snippet.
        /// </summary>
        public string Action
        {
            get => _action;
            set => SetProperty(ref _action, value);
        }

        /// <summary>
        /// Gets or sets the functions covered by the snippet.
        /// </summary>
        public string Function
        {
            get => _function;
            set => SetProperty(ref _function, value);
        }

        /// <summary>
        /// Gets the subitems.
        /// </summary>
        public SupportedSnippetCollection SubItems { get; } = new SupportedSnippetCollection();

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride() => SubItems.Freeze();
    }
}
