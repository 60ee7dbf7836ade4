/*
 * Provides the base view model for the binding source selector. It owns the binding text, decides
 * whether OK is allowed by parsing that text, and raises events for selection, search clearing and
 * OK-state changes. InitializeAsync must run first: it sets Options and the parser, runs the
 * subclass setup, then applies any initial binding text. Derived classes supply search, setup and
 * click-to-text conversion.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.Annotations;
    using Bellero.Core.ApplicationServices;
    using Bellero.Core.Controls;
    using Bellero.Core.TabManagement;

    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class BindingSourceSelectorViewModelBase : ViewModelBase
    {
        private IBindingTextParser _bindingTextParser;

        private string _bindingText;

        private Guid? _screenId;

        private bool _showNoItemFoundMessage;

        protected PropertyDefinition TargetPropertyDefinition { get; private set; }

        /// <summary>
        /// Stays null until InitializeAsync runs. The members that read it use null checks, except
        /// the BindingText setter.
        /// </summary>
        protected BindingSelectorDialogOptions Options { get; private set; }

        public bool ShowAddOption => this.Options?.ShowAddOption ?? false;

        public virtual bool AllowMultiSelect => this.Options?.AllowMultiSelection ?? false;

        public ObjectType TargetType => this.Options?.TargetType ?? 0;

        public ICollection<PageFilterItem> Filters => this.Options?.Filters;

        public virtual bool IsBindingModeSupported => true;

        public virtual bool IsConverterSupported => true;

        public virtual bool IsSearchSupported => true;

        public string BindingText
        {
            get => _bindingText;
            set
            {
                // Options must already be set here. The text is never stored for the None binding
                // type, and no OK-state change is raised for it.
                if (this.Options.BindingType == BindingType.None)
                {
                    // Ignore change.  Binding text for Undefined binding type is internal
                    return;
                }

                SetProperty(ref _bindingText, value);
                // Raised after every accepted assignment, even when the value did not change, so
                // the dialog re-evaluates CanExecuteOk.
                this.OnCanCreateBindingChanged();
            }
        }

        public bool ShowNoItemFoundMessage
        {
            get => _showNoItemFoundMessage;
            protected set => SetProperty(ref _showNoItemFoundMessage, value);
        }

        public virtual string SearchWatermark => string.Empty;

        public event EventHandler CanCanCreateBindingChanged;

        public abstract void Search(string searchText);

        public event EventHandler RequestedClearSearchText;

        public Guid? ScreenId
        {
            get => _screenId;
            set => SetProperty(ref _screenId, value);
        }

        public virtual Task<IList<BindingValue>> GetSelectedBindingValuesAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("MultiSelection not supported.");
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        protected void ClearSearchText()
        {
            RequestedClearSearchText?.Invoke(this, EventArgs.Empty);
        }

        public abstract Task InitializeAsyncOverride();

        public abstract string CreateBindingText(object clickedItem);

        public virtual bool CanExecuteOk()
        {
            // OK stays disabled until initialization has supplied both the options and a parser,
            // and while the binding text is empty.
            if (this.Options == null || _bindingTextParser == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.BindingText))
            {
                return false;
            }

            // A cross-reference graphic object binding without a screen is parsed with a fresh
            // random screen id, so the parser always receives some screen.
            var screenId = this.Options.ShowCrossReferenceSelector &&
                           this.Options.BindingType == BindingType.GraphicObject &&
                           !this.Options.ScreenId.HasValue
                               ? (Guid?)Guid.NewGuid()
                               : this.Options.ScreenId;
            var parseResult = _bindingTextParser
                .TryParseBindingText(this.Options.BindingType, this.BindingText, screenId, false);

            return this.IsBindingValid(parseResult);
        }

        protected virtual bool IsBindingValid(BindingTextParseResult parseResult)
        {
            if (parseResult == null)
            {
                return false;
            }

            // When the target binds to an object, or the binding type is LocalVariable or
            // LanguageTableLocalId, the parser's own validity decides. Otherwise the first parsed
            // source only needs a property name, whether or not the parse reports it as valid.
            var isBindingToPropertyOrEnumerator = !this.IsBindingToProperty() || this.Options.BindingType == BindingType.LocalVariable || this.Options.BindingType == BindingType.LanguageTableLocalId;
            if (isBindingToPropertyOrEnumerator)
            {
                return parseResult.IsValid;
            }

            var bindingSource = parseResult.BindingSources?.FirstOrDefault();
            return !string.IsNullOrEmpty(bindingSource?.PropertyFullName);
        }

        protected void OnCanCreateBindingChanged()
        {
            CanCanCreateBindingChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnSelectedItemChanged([NotNull] SelectedItemChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.SelectedItemChanged?.Invoke(this, e);
        }
        
        public async Task InitializeAsync(BindingSelectorDialogOptions options, PropertyDefinition targetPropertyDefinition, IBindingTextParser bindingTextParser)
        {
            this.Options = options ?? throw new ArgumentNullException(nameof(options));
            _bindingTextParser = bindingTextParser ?? throw new ArgumentNullException(nameof(bindingTextParser));
            this.TargetPropertyDefinition = targetPropertyDefinition;

            // An empty property name notifies that every property changed, so bindings that depend
            // on Options refresh at once.
            this.OnPropertyChanged(string.Empty);

            await this.InitializeAsyncOverride()
                      .ConfigureAwait(true);

            // The initial text is applied after the subclass setup, so it overrides any text the
            // setup produced.
            if (options.InitialBindingValue != null)
            {
                this.BindingText = options.InitialBindingValue.BindingText;
            }
        }

        /// <summary>
        /// True unless the target property's binding metadata sets BindToObject. A missing
        /// definition or missing metadata counts as binding to a property.
        /// </summary>
        protected bool IsBindingToProperty() => !(this.TargetPropertyDefinition?.BindingMetadata?.BindToObject ?? false);
    }
}
