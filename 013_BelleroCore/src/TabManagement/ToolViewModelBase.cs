/*
 * Base view model for dockable tool panes. It holds a default size and dock location and exposes a
 * close command that hides the pane. It reports visibility to the application context and runs
 * one-time initialization the first time IsActive is set to true. Activation raises DisplayName
 * again when the application language differs from the one seen at the previous activation.
 */
using Bellero.Core.ViewManagement;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;

namespace Bellero.Core.TabManagement
{
    public abstract class ToolViewModelBase : ViewModelBase, ITool, IApplicationLanguageChangeImpacted
    {
        private const int InitialHeight = 500;
        private const int InitialWidth = 250;

        protected readonly IUIServiceProvider UiServiceProvider;
        protected readonly IEventManager EventManager;
        private readonly IApplicationContext _applicationContext;

        private bool _isActive;
        private bool _isSelected;
        private bool _isVisible;
        private double _preferredHeight;
        private ToolPaneLocation _preferredLocation;
        private double _preferredWidth;
        private string _currentSelectedLanguage;

        protected ToolViewModelBase(IUIServiceProvider uiServiceProvider)
        {
            UiServiceProvider = uiServiceProvider;
            _preferredHeight = InitialHeight;
            _preferredWidth = InitialWidth;
            _preferredLocation = ToolPaneLocation.Left;
            _isVisible = true;
            // Set on the field, so the IsActive setter and its initialization do not run here; the
            // first IsActive = true assignment still initializes because IsInitialized starts
            // false.
            _isActive = true;

            CloseCommand = new DelegateCommand(OnClose, CanClose);

            // The IsVisible and IsActive setters use the resolved application context, so they
            // need a provider that resolves IApplicationContext.
            EventManager = UiServiceProvider?.Resolve<IEventManager>();
            _applicationContext = UiServiceProvider?.Resolve<IApplicationContext>();
        }

        public DelegateCommand CloseCommand { get; protected set; }

        public abstract string Id { get; }
        public abstract string DisplayName { get; }
        public virtual bool IsInitialized { get; protected set; }

        public virtual void OnApplicationLanguageChanged()
        {
            // Raises DisplayName so bindings read the text again in the new language.
            OnPropertyChanged(nameof(DisplayName));
        }

        public virtual double PreferredHeight
        {
            get => _preferredHeight;
            set => SetProperty(ref _preferredHeight, value);
        }

        public virtual double PreferredWidth
        {
            get => _preferredWidth;
            set => SetProperty(ref _preferredWidth, value);
        }

        public virtual ToolPaneLocation PreferredLocation
        {
            get => _preferredLocation;
            set => SetProperty(ref _preferredLocation, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
                // The application context is told on every assignment, even when the value is
                // unchanged and SetProperty raised nothing.
                _applicationContext.SetToolVisibility(Id, value);
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                SetProperty(ref _isActive, value);

                // Deactivation and any activation after the first only update the flag, so
                // initialization runs once.
                if (!value || IsInitialized) 
                    return;

                // IsInitialized is set before OnInitialize, so a nested IsActive = true during
                // initialization does not run it a second time.
                IsInitialized = true;
                OnInitialize();
                // Visibility is reported only after initialization.
                _applicationContext.SetToolVisibility(Id, IsVisible);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        protected virtual void OnClose(object context)
        {
            // Closing only hides the pane through IsVisible, which also informs the application
            // context; the view model itself stays.
            IsVisible = false;
        }

        protected virtual bool CanClose(object context)
        {
            return true;
        }

        protected virtual void InitializeCommands()
        {
        }

        protected virtual void SubscribeEvents()
        {
        }

        protected virtual void OnInitialize()
        {
            // Commands are created before events are subscribed, so an event that arrives right
            // away already finds them.
            InitializeCommands();
            SubscribeEvents();
        }

        protected virtual void OnActivate()
        {
            // When the language matches the one seen at the last activation, nothing happens; the
            // first activation differs from the initial null unless ApplicationLanguage is itself
            // null.
            if (Equals(_currentSelectedLanguage, ResourceHelper.ApplicationLanguage))
                return;

            _currentSelectedLanguage = ResourceHelper.ApplicationLanguage;
            OnApplicationLanguageChanged();
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        public void Deactivate(bool close) => OnDeactivate(close);

        public void Activate() => OnActivate();
    }
}
