/*
 * Hosts one of three views in a single content control (the device explorer, device binding and
 * variable binding views) and moves between them in response to static EventsManager events. The
 * constructor builds one CommonObjectHolder that is shared by every view it creates, subscribes to
 * the load, button-state and button-click events, and shows the explorer first. Toolbar buttons
 * pass their commands back out through EventsManager, tagged with the current view name. Back or
 * close steps up one level. The window closes only from the explorer, and that is where the static
 * subscriptions are removed. _currentViewName is written only by SetControlsProperties, and both
 * back navigation and the close check depend on it.
 */
using MELSALIO.Swf.CommonControls;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MELSALIO.Swf.VariableBindingManagementUI.View
{
    /// <summary>
    /// Interaction logic for BindingContentPresenter.xaml
    /// </summary>
    public partial class BindingContentPresenter : Window
    {
        /// <summary>
        /// Built once in the constructor and passed to every view created here, so all views work
        /// against the same project references and services.
        /// </summary>
        private readonly CommonObjectHolder _commonObjectHolder;
        /// <summary>
        /// Stays null until the first view loads. The constructor loads the explorer, so the field
        /// is set before the window can be closed.
        /// </summary>
        private string _currentViewName;
        /// <summary>
        /// The views are cached so that stepping back can show the previous level again without
        /// rebuilding it. Each one is cleared when its level is left.
        /// </summary>
        private DeviceExplorerView _deviceExplorerView;
        private DeviceBindingView _deviceBindingView;
        private VariableBindingView _variableBindingView;

        public BindingContentPresenter(IParticipantProjectReference projectReference, Spm.ValreDexProject selectedSystemProject,
                                       Spm.IParticipantProjectService participantProjectService,
                                       MELSALIO.Swf.DataExchangeBrick.IDataExchangeService dataExchangeService,
                                       MELSALIO.Swf.DataBinding.IDataBindingService dataBindingService,
                                       IMessageDialogService messageDialogService, bool useBrandIdentity)
        {
            InitializeComponent();
            // Applies the thread's UI culture before any view is built or any title is read
            // through BindingTranslationSource. A null culture leaves the locale unchanged.
            SetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture);
            _commonObjectHolder = new CommonObjectHolder
            {
                ParticipantProjectReference = projectReference,
                SelectedSystemProject = selectedSystemProject,
                ParticipantProjectService = participantProjectService,
                DataExchangeService = dataExchangeService,
                DataBindingService = dataBindingService,
                MessageDialogService = messageDialogService
            };

            // These are static events, so they hold this window until ControlPresenter_Closing
            // removes the handlers.
            EventsManager.LoadControlEvent += ControlPresenter_loadControl;
            EventsManager.ButtonStateEvent += EventsManager_ButtonStateEvent;
            EventsManager.ButtonClickEvent += EventsManager_ButtonClickEvent;
            Closing += ControlPresenter_Closing;

            // Shows the explorer first. This also sets _currentViewName, the title and the toolbar
            // state.
            ControlPresenter_loadControl(Enums.Views.DeviceExplorer.ToString(), null);

            if (useBrandIdentity == true)
            {
                Helper.LoadBrandIdentityResources(Resources);
                Style = Resources["WindowStyle"] as Style;
            }
            else
            {
                // Without brand identity the window falls back to a plain, non-transparent tool
                // window instead of the branded style.
                AllowsTransparency = false;
                WindowStyle = WindowStyle.ToolWindow;
            }

        }

        public void SetLanguage(CultureInfo cultureInfo)
        {
            if (cultureInfo != null)
            {
                BindingTranslationSource.Instance.SetLocale(cultureInfo);
            }
        }

        /// <summary>
        /// Only "Back" is handled here, and viewName is not checked. A Back from any view therefore
        /// steps up one level from whatever view is current, and other commands on this event are
        /// ignored.
        /// </summary>
        private void EventsManager_ButtonClickEvent(string viewName, string command)
        {
            if (command.Equals("Back", System.StringComparison.InvariantCultureIgnoreCase))
            {
                BtnClose_OnClick(null, null);
            }
        }

        private void EventsManager_ButtonStateEvent(string name, bool isEnable)
        {
            // Names other than Create, Delete and Resolve leave every button unchanged.
            switch (name)
            {
                case "Create":
                    BtnCreate.IsEnabled = isEnable;
                    break;
                case "Delete":
                    BtnDelete.IsEnabled = isEnable;
                    break;
                case "Resolve":
                    BtnResolve.IsEnabled = isEnable;
                    break;
            }
        }

        private void ControlPresenter_Closing(object sender, CancelEventArgs e)
        {
            // Closing is allowed only from the explorer. Anywhere else the close is cancelled and
            // turned into one step back, so clicking the window's close button in the variable
            // binding view returns to the device binding view.
            if (_currentViewName.Equals(Enums.Views.DeviceExplorer.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
            {
                // The static subscriptions are removed only on a close that actually goes ahead.
                EventsManager.LoadControlEvent -= ControlPresenter_loadControl;
                EventsManager.ButtonStateEvent -= EventsManager_ButtonStateEvent;
                EventsManager.ButtonClickEvent -= EventsManager_ButtonClickEvent;
                return;
            }

            e.Cancel = true;
            BtnClose_OnClick(null, null);
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {

            // The literal case labels match the nameof values stored by SetControlsProperties,
            // because nameof yields "DeviceBindingView" and "VariableBindingView".
            switch (_currentViewName)
            {
                case nameof(Enums.Views.DeviceExplorer):
                    _deviceExplorerView = null;
                    _deviceBindingView = null;
                    _variableBindingView = null;
                    // Close raises Closing again. Because _currentViewName is still the explorer,
                    // that handler unsubscribes and lets the close go ahead.
                    Close();
                    break;

                case "DeviceBindingView":
                    BindingContentControl.Content = null;
                    //Back to Explorer Another Diagram
                    BindingContentControl.Content = _deviceExplorerView;
                    _deviceBindingView.UnsubscribeEvents();
                    _deviceBindingView = null;
                    _variableBindingView = null;
                    SetControlsProperties(nameof(Enums.Views.DeviceExplorer));
                    break;

                case "VariableBindingView":
                    BindingContentControl.Content = null;
                    //Reload data if back to current diagram
                    _deviceBindingView.ReloadData();
                    BindingContentControl.Content = _deviceBindingView;
                    _variableBindingView.UnsubscribeEvents();
                    _variableBindingView = null;
                    SetControlsProperties(nameof(Enums.Views.DeviceBindingView));
                    break;

            }
        }

        private void ControlPresenter_loadControl(string controlName, VariableBindingModel variableBindingModel)
        {
            // Each request builds a new view, replacing any cached one for that level. The binding
            // model goes to the two binding views, and the explorer ignores it. Unknown names
            // leave the current content in place.
            switch (controlName)
            {
                case nameof(Enums.Views.DeviceExplorer):
                    _deviceExplorerView = new DeviceExplorerView(_commonObjectHolder);
                    BindingContentControl.Content = null;
                    BindingContentControl.Content = _deviceExplorerView;
                    SetControlsProperties(controlName);
                    break;

                case nameof(Enums.Views.DeviceBindingView):
                    _deviceBindingView = new DeviceBindingView(_commonObjectHolder, variableBindingModel);
                    BindingContentControl.Content = null;
                    BindingContentControl.Content = _deviceBindingView;
                    SetControlsProperties(controlName);
                    break;

                case nameof(Enums.Views.VariableBindingView):
                    _variableBindingView = new VariableBindingView(_commonObjectHolder, variableBindingModel);
                    BindingContentControl.Content = null;
                    BindingContentControl.Content = _variableBindingView;
                    SetControlsProperties(controlName);
                    break;
            }
        }

        /// <summary>
        /// Set initial properties
        /// </summary>
        /// <param name="currentView"></param>
        private void SetControlsProperties(string currentView)
        {
            // This is the only place that changes _currentViewName. An unknown name leaves the
            // title, the toolbar and the current view as they were.
            switch (currentView)
            {
                case nameof(Enums.Views.DeviceExplorer):
                    {
                        Title = BindingTranslationSource.Instance[nameof(Enums.Views.DeviceExplorer)];
                        TxtAutoManaged.Visibility = Visibility.Hidden;
                        ChkGroupByProject.Visibility = Visibility.Hidden;
                        // The explorer hides all action buttons, and its last button reads Close
                        // instead of Back.
                        BtnCreate.Visibility = Visibility.Hidden;
                        BtnDelete.Visibility = Visibility.Hidden;
                        BtnResolve.Visibility = Visibility.Hidden;
                        BtnBackOrClose.Content = BindingTranslationSource.Instance["Close"];
                        _currentViewName = nameof(Enums.Views.DeviceExplorer);
                        break;
                    }

                case nameof(Enums.Views.DeviceBindingView):
                    {
                        Title = BindingTranslationSource.Instance["DeviceBinding"];
                        TxtAutoManaged.Visibility = Visibility.Hidden;
                        // Group-by-project is shown only in the device binding view.
                        ChkGroupByProject.Visibility = Visibility.Visible;
                        BtnCreate.Visibility = Visibility.Visible;
                        BtnDelete.Visibility = Visibility.Visible;
                        BtnResolve.Visibility = Visibility.Visible;
                        BtnBackOrClose.Content = BindingTranslationSource.Instance["Back"];
                        _currentViewName = nameof(Enums.Views.DeviceBindingView);
                        break;
                    }

                case nameof(Enums.Views.VariableBindingView):
                    {
                        Title = BindingTranslationSource.Instance["VariableBinding"];
                        // The auto-managed text is shown only in the variable binding view.
                        TxtAutoManaged.Visibility = Visibility.Visible;
                        ChkGroupByProject.Visibility = Visibility.Hidden;
                        BtnCreate.Visibility = Visibility.Visible;
                        BtnDelete.Visibility = Visibility.Visible;
                        BtnResolve.Visibility = Visibility.Visible;
                        BtnBackOrClose.Content = BindingTranslationSource.Instance["Back"];
                        _currentViewName = nameof(Enums.Views.VariableBindingView);
                        break;
                    }
            }
        }

        private void BtnCreate_OnClick(object sender, RoutedEventArgs e)
        {
            // Tagged with the current view name so listeners can tell which view the command is
            // meant for.
            EventsManager.InvokeButtonClickEvent(_currentViewName, "Create");
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            EventsManager.InvokeButtonClickEvent(_currentViewName, "Delete");
        }

        private void BtnResolve_OnClick(object sender, RoutedEventArgs e)
        {
            EventsManager.InvokeButtonClickEvent(_currentViewName, "Resolve");
        }

        private void ChkGroupByProject_OnChecked(object sender, RoutedEventArgs e)
        {
            // The checkbox state is forwarded as a bool to whoever listens for grouping changes.
            EventsManager.InvokeGroupByProjectEvent(true);
        }

        private void ChkGroupByProject_OnUnchecked(object sender, RoutedEventArgs e)
        {
            EventsManager.InvokeGroupByProjectEvent(false);
        }
    }
}
