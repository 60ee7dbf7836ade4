/*
 * Runs a dialog for choosing a binding source, mode and converter. The constructor resolves the
 * target property definition, the text parser and the converter service. It then picks a starting
 * source type, restores any initial binding value and starts loading converters in the background.
 * Each source type maps to a composed view. That view's view model is created once, cached, and
 * subscribed to this object's handlers. For expression bindings, clicked or selected items become
 * text inserted at the caret; for other types the source view model owns the text. Converter and
 * mode choices are cross-validated before OK builds the dialog result.
 */
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.Core.PropertyInspector;
using Bellero.Core.TabManagement;
using Bellero.Core.ViewManagement;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.LanguageManagement;
using Domain.Core.PropertySystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Domain.Core.BindingSystem;
using Prism.Commands;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Behaviors;

namespace Bellero.Core.BindingManagement
{
    public class BindingSelectorViewModel : DialogViewModelBase, IStoreAssociated, IScreenAssociated, INotifyDataErrorInfo
    {
        private readonly BindingSelectorDialogOptions _options;
        /// <summary>
        /// Maps each source type to the view composition key used to build its selector view; the
        /// BindingSourceType setter throws when a type has no entry.
        /// </summary>
        private readonly IDictionary<BindingType, ViewCompositionKey> _bindingTypeToSelectorMap;
        /// <summary>
        /// Cache of views built so far, keyed by source type, so switching back to a type reuses
        /// its view and state instead of rebuilding and re-initializing it.
        /// </summary>
        private readonly Dictionary<BindingType, ViewInfo> _loadedViews = new Dictionary<BindingType, ViewInfo>();
        private readonly IUIServiceProvider _uiServiceProvider;
        /// <summary>
        /// Result exposed through DialogContext; it is replaced when OK succeeds.
        /// </summary>
        private BindingDialogResult _bindingDialogResult;
        private string _searchText;
        private BindingMode _bindingMode;
        private readonly IConverterService _converterService;
        private ConverterInfo _selectedConverter;
        private IEnumerable<ConverterInfo> _converters;
        private bool _isConverterEnabled;
        private string _selectedConverterType;
        private readonly IBindingTextParser _bindingTextParser;
        private string _bindingText;
        private ViewInfo _currentView;
        /// <summary>
        /// This view model carries event subscriptions from this object, so it must be unsubscribed
        /// when replaced or when the dialog closes.
        /// </summary>
        private BindingSourceSelectorViewModelBase _currentViewModel;
        private BindingType _bindingSourceType;
        private int _caretPosition;
        private Guid? _screenId;
        /// <summary>
        /// Stays null when the options give no target property name; the IsTargetSupports helpers
        /// and CanBindToProperty treat null as allowing everything.
        /// </summary>
        private readonly PropertyDefinition _targetDefinition;

        public BindingSelectorViewModel(BindingSelectorDialogOptions options, IDictionary<BindingType, ViewCompositionKey> bindingTypeToSelectorMap, IUIServiceProvider uiServiceProvider)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _bindingTypeToSelectorMap = bindingTypeToSelectorMap ?? throw new ArgumentNullException(nameof(bindingTypeToSelectorMap));
            _uiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
            _bindingDialogResult = new BindingDialogResult();
            // Only the binding type from the options is offered.
            SupportedBindingTypes = new BindingTypeCollection { options.BindingType };

            StoreInfo = options.StoreInfo;
            ScreenUniqueId = options.ScreenId ?? Guid.Empty;
            IDomainServiceProvider domainServiceProvider = uiServiceProvider.Resolve<IDomainServiceProvider>();

            if (!string.IsNullOrEmpty(options.TargetPropertyFullName))
            {
                _targetDefinition = domainServiceProvider.GetService<IPropertyDefinitionStore>()
                    .GetPropertyDefinition(options.TargetType, options.TargetSubType, options.TargetPropertyFullName, options.StoreInfo);
            }

            _bindingTextParser = domainServiceProvider.GetService<IBindingTextParser>();
            _converterService = uiServiceProvider.Resolve<IServiceClientFactory>().GetInstance<IConverterService>(StoreInfo);
            ItemClickCommand = new DelegateCommand<ItemClickedEventArgs>(OnItemClicked);

            // Expression bindings start on the Project source; other types use their own type.
            // Setting this builds and initializes the first view, so CurrentViewModel is available
            // to ShowBindingMode on the next line.
            BindingSourceType = _options.BindingType == BindingType.Binding ? BindingType.Project : _options.BindingType;
            // Defaults to TwoWay only when the mode selector is shown; otherwise OneWay.
            _bindingMode = ShowBindingMode ? BindingMode.TwoWay : BindingMode.OneWay;

            // Initial values override the defaults above. BindingText is assigned after the view
            // exists, so for non-expression types it reaches the source view model.
            if (options.InitialBindingValue != null)
            {
                SetInitialValues(options.InitialBindingValue);
            }

            // Runs asynchronously; the constructor returns before converters are loaded, and the
            // busy state keeps OK disabled meanwhile.
            Initialize();
        }

        /// <summary>
        /// Source types offered for selection, in display order.
        /// </summary>
        public static IReadOnlyList<BindingType> SupportedBindingSourceTypes { get; } = new[]
        {
           BindingType.Project,
           BindingType.Screen,
           BindingType.Kernel,
           BindingType.Framework,
           BindingType.Resource,
           BindingType.Filesystem
        };

        public ICommand ItemClickCommand { get; }

        public BindingType BindingSourceType
        {
            get => _bindingSourceType;
            set
            {
                // None is ignored so a source type is always selected once one has been set.
                if (value == BindingType.None) { return; }
                // SetProperty returns false for an unchanged value, so reselecting the current
                // type does nothing.
                if (!SetProperty(ref _bindingSourceType, value)) { return; }

                if (!_bindingTypeToSelectorMap.TryGetValue(_bindingSourceType, out var viewCompositionKey))
                {
                    throw new NotSupportedException($"BindingSelector not registered for '{_options.BindingType}.");
                }

                // True when no cached view exists for this type, meaning one is built and cached
                // now.
                var isViewCreated = !_loadedViews.TryGetValue(value, out var viewInfo);
                if (isViewCreated)
                {
                    viewInfo = ScreenControllerBase.CreateViewInfo(viewCompositionKey, _uiServiceProvider);
                    _loadedViews.Add(value, viewInfo);
                }

                CurrentView = viewInfo;
                // The view is already cached and shown when this check runs, so a wrong view model
                // type throws after those steps.
                CurrentViewModel = viewInfo.ViewModel as BindingSourceSelectorViewModelBase ??
                                   throw new NotSupportedException("Binding source view model has to be of type 'BindingSourceSelectorViewModelBase'.");

                // Only freshly built views are initialized; cached ones keep their earlier state.
                if (isViewCreated)
                {
                    InitializeCurrentView();
                }
            }
        }

        public ViewInfo CurrentView
        {
            get => _currentView;
            private set
            {
                if (value == null) { return; }
                SetProperty(ref _currentView, value);
            }
        }

        public BindingSourceSelectorViewModelBase CurrentViewModel
        {
            get => _currentViewModel;
            private set
            {
                if (value == null) { return; }

                // Detach from the previous source view model so its events no longer update this
                // dialog.
                if (_currentViewModel != null)
                {
                    _currentViewModel.CanCanCreateBindingChanged -= OnCanCanCreateBindingChanged;
                    _currentViewModel.RequestedClearSearchText -= OnRequestedClearSearchText;
                    _currentViewModel.PropertyChanged -= OnCurrentViewBindingTextChanged;
                    _currentViewModel.SelectedItemChanged -= OnSelectedItemsChanged;
                }

                _ = SetProperty(ref _currentViewModel, value);
                // A multi-screen selector receives the screen option and id from the options
                // before any handlers are attached.
                if (_currentViewModel is IMultipleScreenBindingSelector screenBindingSelector)
                {
                    screenBindingSelector.SelectedScreenOption = _options.SelectedScreenOption;
                    screenBindingSelector.ScreenOrContentId = _options.ScreenOrContentId;
                }
                _currentViewModel.CanCanCreateBindingChanged += OnCanCanCreateBindingChanged;
                _currentViewModel.RequestedClearSearchText += OnRequestedClearSearchText;
                _currentViewModel.SelectedItemChanged += OnSelectedItemsChanged;
                // Text changes are mirrored only for non-expression types; for expression bindings
                // the text is built here from clicked items.
                if (_options.BindingType != BindingType.Binding)
                {
                    _currentViewModel.PropertyChanged += OnCurrentViewBindingTextChanged;
                }

                // These properties depend on the capabilities of the current source view model, so
                // they are refreshed whenever it changes.
                OnPropertyChanged(nameof(ShowSourceSearch));
                OnPropertyChanged(nameof(ShowBindingMode));
                OnPropertyChanged(nameof(CanChangeBindingMode));
                OnPropertyChanged(nameof(ShowConverter));
                OnPropertyChanged(nameof(IsConverterEnabled));
                OnPropertyChanged(nameof(SearchWatermark));
                OnPropertyChanged(nameof(ExcludeProperties));
            }
        }

        /// <summary>
        /// ExecuteOkAsync reads this, not BindingText, as the text of a single-selection result.
        /// </summary>
        internal string BindingTextInternal { get; set; }

        public string BindingText
        {
            get => _bindingText;
            set
            {
                if (!SetProperty(ref _bindingText, value)) { return; }

                // For non-expression types the source view model receives the text and decides
                // readiness through its own events. For expression bindings OK is re-evaluated
                // here, since CanCreateBinding checks the text directly.
                if (CurrentViewModel != null && _options.BindingType != BindingType.Binding)
                {
                    CurrentViewModel.BindingText = _bindingText;
                }
                else
                {
                    OkCommand.InvalidateCanExecute();
                }
            }
        }

        public bool IsExpressionBinding => _options.BindingType == BindingType.Binding;

        public event EventHandler Closing;

        public BindingType BindingType => _options.BindingType;

        public BindingTypeCollection SupportedBindingTypes { get; }

        private static readonly List<BindingMode> BindingModesList = new List<BindingMode>
        {BindingMode.OneTime, BindingMode.OneWay, BindingMode.TwoWay};
        public IReadOnlyList<BindingMode> BindingModes => BindingModesList;

        public static IReadOnlyList<string> ConverterTypes { get; } = new[]
        {
            ConverterTypeManager.FormatConverterId,
            ConverterTypeManager.UnitConverterId
        };

        /// <summary>
        /// Hidden when the target binds to an object rather than a property.
        /// </summary>
        public bool ShowBindingText => _options.ShowBindingText && CanBindToProperty();

        public bool ShowSourceSearch => _options.ShowSourceSearch && (CurrentViewModel?.IsSearchSupported ?? false);

        /// <summary>
        /// Needs all three: a target that allows two-way, the option enabled, and support from the
        /// current source view model.
        /// </summary>
        public bool ShowBindingMode => IsTargetSupportsTwoWay() && _options.ShowBindingMode && (CurrentViewModel?.IsBindingModeSupported ?? false);

        public bool ExcludeProperties => !CanBindToProperty();

        public string BindingModeText => BindingMode.ToString();

        public BindingMode BindingMode
        {
            get => _bindingMode;
            set
            {
                if (!SetProperty(ref _bindingMode, value)) { return; }

                ValidateBindingMode();
                OkCommand.InvalidateCanExecute();
            }
        }

        private string _error;
        public IEnumerable GetErrors(string propertyName)
        {
            // Errors are reported only for BindingMode, as at most one localized message.
            return propertyName == nameof(BindingMode) && !string.IsNullOrEmpty(_error) ? new[] { _error } : Enumerable.Empty<string>();
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
       
        public bool HasErrors => !string.IsNullOrEmpty(_error);

        public bool CanChangeBindingMode
        {
            get
            {
                // With no converter, or while an error is shown, the mode stays changeable
                // whenever it is visible so the user can correct it.
                if (SelectedConverter == null || HasErrors) { return ShowBindingMode; }

                // Format converters keep the mode free. Unit converters keep it free only when
                // two-way is valid for them. Any other converter type locks it.
                return ShowBindingMode && (SelectedConverter.Type == ConverterType.Format || (SelectedConverter.Type == ConverterType.Unit && IsTwoWayValidForUnitConverter(SelectedConverter)));
                
            }
        }

        private bool IsTwoWayValidForUnitConverter(ConverterInfo converter)
        {
            // Invalid only when the converter uses unit display and the target property type is
            // "String". Example: UnitDisplay true, target "String", target type neither item
            // property kind gives false.
            var result = !converter.UnitDisplay || _targetDefinition?.PropertyType != "String";
            if (!result)
            {
                result = _options.TargetType == ObjectType.ObjectItemProperty ||
                            _options.TargetType == ObjectType.ObjectItemSubProperty;

            }
            return result;
        }
        /// <summary>
        /// Set during converter loading when the initial converter was found, was unknown, or
        /// differs, so the converter section opens.
        /// </summary>
        public bool IsConverterExpanded { get; private set; }

        public bool ShowConverter => IsTargetSupportsConverter() && _options.ShowConverter && (CurrentViewModel?.IsConverterSupported ?? false);

        public bool IsConverterEnabled
        {
            get => _isConverterEnabled;
            set
            {
                if (!SetProperty(ref _isConverterEnabled, value)) { return; }
                // Toggling the converter can make the current mode invalid, so it is forced to
                // OneWay rather than flagged.
                ValidateBindingMode(switchToOneWayIfError: true);
                OnPropertyChanged(nameof(SelectedConverterType));
                OnPropertyChanged(nameof(SelectedConverter));
                OnPropertyChanged(nameof(BindingMode));
                OnPropertyChanged(nameof(CanChangeBindingMode));
                OnPropertyChanged(nameof(SelectedConverterName));
                OkCommand.InvalidateCanExecute();
            }
        }

        public string SelectedConverterType
        {
            // Null while converters are disabled; when enabled with nothing chosen, falls back to
            // the first entry of ConverterTypes.
            get => !IsConverterEnabled ? null : (string.IsNullOrEmpty(_selectedConverterType) ? ConverterTypes[0] : _selectedConverterType);
            set
            {
                if (!SetProperty(ref _selectedConverterType, value)) { return; }

                OnPropertyChanged(nameof(SelectedConverter));
                OnPropertyChanged(nameof(BindingMode));
                OnPropertyChanged(nameof(CanChangeBindingMode));
            }
        }

        /// <summary>
        /// Equality compares Name, IsUndefined and Type; UnitDisplay is not part of it.
        /// </summary>
        public sealed class ConverterInfo : IEquatable<ConverterInfo>
        {
            public string Name { get; set; }

            public bool IsUndefined { get; set; }

            public ConverterType Type { get; set; }

            public bool UnitDisplay { get; set; }

            public bool Equals(ConverterInfo other)
            {
                if (other == null) { return false; }

                return ReferenceEquals(this, other) ||
                       (Name == other.Name && IsUndefined == other.IsUndefined && Type == other.Type);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ConverterInfo);
            }

            public override int GetHashCode()
            {
                return Name?.GetHashCode() ?? 0 ^ Type.GetHashCode() ^ IsUndefined.GetHashCode();
            }
        }
        /// <summary>
        /// Orders nulls first, then by name using ordinal comparison.
        /// </summary>
        private sealed class ConverterInfoComparer : IComparer<ConverterInfo>
        {
            public int Compare(ConverterInfo x, ConverterInfo y)
            {
                if (ReferenceEquals(x, y)) { return 0; }
                if (y == null) { return 1; }
                if (x == null) { return -1; }

                return String.Compare(x.Name, y.Name, StringComparison.Ordinal);
            }
        }

        public IEnumerable<ConverterInfo> Converters
        {
            get => _converters;
            private set => SetProperty(ref _converters, value);
        }

        /// <summary>
        /// Getter and setters for converter by name.
        /// This is for workaround on WPF Combobox since it raises an exception if selected converter is not in list.
        /// </summary>
        public string SelectedConverterName
        {
            get => SelectedConverter?.Name;
            // An empty name clears the selection, and a name not in Converters also yields null.
            set => SelectedConverter = string.IsNullOrEmpty(value)
                    ? null
                    : Converters?.FirstOrDefault(c => c.Name == value);
        }

        /// <summary>
        /// Getter and setters for converter info.
        /// </summary>
        public ConverterInfo SelectedConverter
        {
            // Returns null while converters are disabled, but the backing field is kept, so
            // re-enabling restores the earlier choice.
            get => !IsConverterEnabled ? null : _selectedConverter;
            private set
            {
                if (!SetProperty(ref _selectedConverter, value)) { return; }

                ValidateBindingMode(switchToOneWayIfError: true);

                OnPropertyChanged(nameof(SelectedConverter));
                OnPropertyChanged(nameof(BindingMode));
                OnPropertyChanged(nameof(CanChangeBindingMode));
                OnPropertyChanged(nameof(SelectedConverterName));
                OkCommand.InvalidateCanExecute();
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    // Searches are forwarded only when the text actually changes.
                    CurrentViewModel?.Search(value);
                }
            }
        }

        public StoreInfo StoreInfo { get; }

        public Guid ScreenUniqueId
        {
            // A missing id is reported as Guid.Empty.
            get => _screenId ?? Guid.Empty;
            set => SetProperty(ref _screenId, value);
        }

        public string SearchWatermark => CurrentViewModel?.SearchWatermark;

        public override DialogContext DialogContext
        {
            get => _bindingDialogResult;
            // Casting throws if a context of another type is assigned.
            protected set => _bindingDialogResult = (BindingDialogResult)value;
        }

        public int CaretPosition
        {
            get => _caretPosition;
            set => SetProperty(ref _caretPosition, value);
        }

        private async void Initialize()
        {
            // EnterBusy holds the busy state until loading finishes; OnIsBusyChanged then
            // re-evaluates OK.
            using (EnterBusy())
            {
                await InitializeConvertersAsync();
            }
        }

        private async void InitializeCurrentView()
        {
            using (EnterBusy())
            {
                await CurrentViewModel.InitializeAsync(_options, _targetDefinition, _bindingTextParser);
            }
        }

        private bool IsTargetSupportsTwoWay()
        {
            // Without a definition two-way is allowed. Otherwise the target must support TwoWay
            // and must not bind to an object.
            return _targetDefinition == null || (_targetDefinition.SupportedBindingMode == BindingMode.TwoWay && !_targetDefinition.BindingMetadata.BindToObject);
        }

        private bool IsTargetSupportsConverter()
        {
            return _targetDefinition == null || (_targetDefinition.BindingMetadata.AllowConverter && !_targetDefinition.BindingMetadata.BindToObject);

        }

        private bool CanBindToProperty()
        {
            return _targetDefinition == null || !_targetDefinition.BindingMetadata.BindToObject;
        }

        private async Task InitializeConvertersAsync()
        {
            // With the converter section hidden nothing is loaded, and Converters stays null.
            if (!_options.ShowConverter) { return; }

            var resultConverters = new List<ConverterInfo>();
            var currentConverterName = _options.InitialBindingValue?.ConverterName;

            ConverterInfo selectedConverter = null;

            // ConfigureAwait(true) resumes on the captured context, which the property
            // notifications below rely on.
            await foreach (var converter in _converterService.GetByFilterAsync<Converter>()
                .ConfigureAwait(true))
            {
                var converterInfo = new ConverterInfo
                {
                    Name = converter.Name,
                    Type = converter.ConverterType,
                    UnitDisplay = converter.GetValueOrDefault("UnitDisplay", false)
                };

                // The first converter whose name matches the initial value is selected and expands
                // the section.
                if (selectedConverter == null && converterInfo.Name == currentConverterName)
                {
                    selectedConverter = converterInfo;
                    IsConverterExpanded = true;
                }

                resultConverters.Add(converterInfo);
            }

            bool areAllConvertersSelected = false;

            // No match: an initial converter name missing from the list gets a placeholder marked
            // undefined with Unit type, so it stays selectable. With no initial name, the first
            // loaded converter is used, or null if none loaded.
            if (selectedConverter == null)
            {
                if (!string.IsNullOrEmpty(currentConverterName))
                {
                    selectedConverter = new ConverterInfo
                    {
                        IsUndefined = true,
                        Name = currentConverterName,
                        Type = ConverterType.Unit
                    };
                    resultConverters.Add(selectedConverter);
                    IsConverterExpanded = true;
                }
                else
                {
                    selectedConverter = resultConverters.FirstOrDefault();
                }
            }
            else
            {
                // Set only when the initial converter name matched a loaded converter.
                areAllConvertersSelected = true;
            }

            // When the initial value has differing converters, nothing is preselected and the
            // section is expanded.
            if (PropertyEditorBuilder.HasDifferentConverter(_options.InitialBindingValue))
            {
                selectedConverter = null;
                IsConverterExpanded = true;
            }

            // Sorting happens after the default is chosen, so that default is first in service
            // order, not alphabetical order.
            resultConverters.Sort(new ConverterInfoComparer());
            Converters = resultConverters;
            // Assigns the field directly, skipping the setter's forced switch to OneWay; the
            // notifications follow manually.
            _selectedConverter = selectedConverter;

            // Validates without switching, so an incompatible saved combination shows an error
            // instead of silently changing mode.
            if (areAllConvertersSelected)
            {
                ValidateBindingMode();
            }

            OnPropertyChanged(nameof(BindingMode));
            OnPropertyChanged(nameof(IsConverterExpanded));
            OnPropertyChanged(nameof(CanChangeBindingMode));
            OnPropertyChanged(nameof(SelectedConverter));
            OnPropertyChanged(nameof(SelectedConverterName));
            OkCommand.InvalidateCanExecute();
        }

        private void OnItemClicked(ItemClickedEventArgs e)
        {
            // Clicks only build text for expression bindings.
            if (_options.BindingType != BindingType.Binding) { return; }

            var textToAppend = CurrentViewModel.CreateBindingText(e.ClickedItem);
            AppendTextToBindingText(textToAppend);
        }

        private void AppendTextToBindingText(string textToAppend)
        {
            if (string.IsNullOrEmpty(textToAppend)) { return; }

            // The first fragment becomes the whole text, and the caret is left unchanged.
            if (BindingText == null)
            {
                BindingText = textToAppend;
                return;
            }

            // A fragment the text already ends with is not added again. Otherwise it is inserted
            // at the caret, clamped to the text. Example: text "a.b", caret 10 clamps to 3,
            // inserting "x" gives "a.bx" and caret 4.
            if (!BindingText.EndsWith(textToAppend))
            {
                var caretPosition = Math.Max(0, Math.Min(CaretPosition, BindingText.Length));
                BindingText = BindingText.Insert(caretPosition, textToAppend);
                CaretPosition = caretPosition + textToAppend.Length;
            }

        }

        private void OnSelectedItemsChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // For binding value changed by clicing views and selecting items
            if (_options.BindingType != BindingType.Binding || e.SelectedItem == null) { return; }

            var textToAppend = CurrentViewModel.CreateBindingText(e.SelectedItem);
            AppendTextToBindingText(textToAppend);
        }

        private void OnRequestedClearSearchText(object sender, EventArgs e)
        {
            // Clears the field directly, so no search is forwarded to the source view model.
            _searchText = null;
            OnPropertyChanged(SearchText);
        }

        private void SetInitialValues(BindingValue bindingValue)
        {
            // Converters start enabled when the initial value names one or has differing
            // converters.
            IsConverterEnabled = !string.IsNullOrEmpty(bindingValue.ConverterName) || PropertyEditorBuilder.HasDifferentConverter(bindingValue);
            // A stored None becomes OneWay, which keeps OK possible since it rejects None.
            BindingMode = bindingValue.BindingMode == BindingMode.None ? BindingMode.OneWay : bindingValue.BindingMode;
            BindingText = bindingValue.BindingText;
            // Placing the caret at the end makes later inserts append.
            CaretPosition = !string.IsNullOrEmpty(BindingText) ? BindingText.Length : 0;
        }

        private void OnCurrentViewBindingTextChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BindingSourceSelectorViewModelBase.BindingText))
            {
                // Mirrors text edited in the source view model into this dialog.
                BindingText = CurrentViewModel.BindingText;
            }
            if (e.PropertyName == nameof(BindingSourceSelectorViewModelBase.ScreenId))
            {
                ScreenUniqueId = CurrentViewModel.ScreenId ?? Guid.Empty;
            }
        }

        protected override void OnIsBusyChanged()
        {
            OkCommand.InvalidateCanExecute();
        }

        protected override bool CanExecuteOkCommand(object obj)
        {
            // OK needs no error, no busy state, a mode, a ready source, and a chosen converter
            // when converters are enabled.
            return !HasErrors && !IsBusy && BindingMode != BindingMode.None && CanCreateBinding() &&
                   (!IsConverterEnabled || SelectedConverter != null);
        }

        private bool CanCreateBinding()
        {
            if (_options.BindingType == BindingType.Binding)
            {
                return !string.IsNullOrWhiteSpace(BindingText);
            }

            // Non-expression types defer readiness to the source view model; with none shown, OK
            // stays disabled.
            return (CurrentViewModel?.CanExecuteOk() ?? false) && BindingMode != BindingMode.None;
        }

        // Validation of Unit Converter base on two-way binding
        private void ValidateBindingMode(bool switchToOneWayIfError = false)
        {
            // The error is cleared on each run, and ErrorsChanged is raised at the end either way.
            _error = null;

            // When the converter locks the mode, OneWay is forced. The BindingMode setter re-runs
            // this method without switching.
            if (switchToOneWayIfError && !CanChangeBindingMode)
            {
                BindingMode = BindingMode.OneWay;
                OnPropertyChanged(nameof(CanChangeBindingMode));
            }

            // User cannot choose two way if unit converter is selected and uses string inputsources
            if (_isConverterEnabled && // converter is enabled
                _bindingMode == BindingMode.TwoWay && // two-way is selected
                _selectedConverter != null && // unit converter is selected
                _selectedConverter.Type == ConverterType.Unit && // converter is unit
                !IsTwoWayValidForUnitConverter(_selectedConverter) // invalid target or input source type
               )
            {
                // Either the mode is forced to OneWay or a localized error is recorded, which
                // blocks OK through HasErrors.
                if (switchToOneWayIfError)
                {
                    BindingMode = BindingMode.OneWay;
                    OnPropertyChanged(nameof(CanChangeBindingMode));
                }
                else
                {
                    _error = LocalizationTextProvider.Default.GetLocalizedText("Bellero.FeedbackZone.Localization", "ERROR_TWOWAY_UNSUPPORTED");
                }
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(BindingMode)));
        }

        private void OnCanCanCreateBindingChanged(object sender, EventArgs e)
        {
            OkCommand.InvalidateCanExecute();
        }

        public override bool OnClosing()
        {
            // Listeners are told first; then the current source view model is detached so it no
            // longer updates this dialog.
            Closing?.Invoke(this, EventArgs.Empty);
            if (_currentViewModel == null) { return base.OnClosing(); }
            _currentViewModel.CanCanCreateBindingChanged -= OnCanCanCreateBindingChanged;
            _currentViewModel.RequestedClearSearchText -= OnRequestedClearSearchText;
            _currentViewModel.PropertyChanged -= OnCurrentViewBindingTextChanged;
            _currentViewModel.SelectedItemChanged -= OnSelectedItemsChanged;
            return base.OnClosing();
        }

        protected override async Task<bool> ExecuteOkAsync(object obj)
        {
            // Repeats the OK guard, since this can run without the command checking it.
            if (!CanExecuteOkCommand(obj)) { return false; }

            // Multi-selection stamps each selected value with this dialog's type, converter and
            // mode; an empty selection fails.
            if (_options.AllowMultiSelection)
            {
                var results = await CurrentViewModel.GetSelectedBindingValuesAsync().ConfigureAwait(true);
                if (results.Count == 0) { return false; }

                results.ForEach(b =>
                {
                    b.BindingType = _options.BindingType;
                    b.ConverterName = SelectedConverter?.Name;
                    b.BindingMode = BindingMode;
                });
                // A view model that is not the multi-selection base yields null here, and the null
                // check below makes OK fail.
                _bindingDialogResult = (CurrentViewModel as MultiSelectionBindingSourceSelectorViewModelBase)?.GetBindingResult(results);
            }

            else
            {
                // Single selection builds one value whose text comes from BindingTextInternal.
                var bindingValue = new BindingValue
                {
                    BindingType = _options.BindingType,
                    BindingText = BindingTextInternal,
                    ConverterName = SelectedConverter?.Name,
                    BindingMode = BindingMode
                };

                _bindingDialogResult = new BindingDialogResult(bindingValue);
                // Screen choices made in a multi-screen selector are carried into the result.
                if (CurrentViewModel is IMultipleScreenBindingSelector screenBindingSelector)
                {
                    _bindingDialogResult.ScreenOrContentId = screenBindingSelector.ScreenOrContentId;
                    _bindingDialogResult.SelectedScreenOption = screenBindingSelector.SelectedScreenOption;
                }
            }

            if (_bindingDialogResult == null) { return false; }
            // The screen id comes from the options and may be null.
            _bindingDialogResult.ScreenUniqueId = _options.ScreenId;
            return true;
        }
    }
}
