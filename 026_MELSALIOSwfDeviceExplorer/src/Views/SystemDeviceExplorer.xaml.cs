using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using MELSALIO.Swf.DataExchangeBrick;
using MELSALIO.Swf.CommonControls.Localization;
using MELSALIO.Swf.CommonControls.Tree;
using MELSALIO.Swf.DeviceExplorer.Localization;
using MELSALIO.Swf.DeviceExplorer.Models;
using MELSALIO.Swf.DeviceExplorer.ViewModels;
using MELSALIO.Swf.Spm;
using MELSALIO.Swf.DeviceExplorerUI;
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.UI;
using ParticipantProjectReference = MELSALIO.Swf.ParticipantProjectReference;

namespace MELSALIO.Swf.DeviceExplorer.Views
{
    /// <summary>
    /// Interaction logic for SystemDeviceExplorer.xaml
    /// </summary>
    [Export(typeof(ValreDexDeviceExplorerUserControl))]
    public partial class SystemDeviceExplorer : ValreDexDeviceExplorerUserControl
    {
        #region Fields

        /// <summary>
        /// Created in Initialize. SelectedDevice and the row-color setters dereference it, so they
        /// need Initialize to have run.
        /// </summary>
        private SystemDeviceExplorerViewModel _viewModel;
        private readonly IParticipantProjectService _participantProjectService;
        private readonly MELSALIO.Swf.DataExchangeBrick.IDataExchangeService _dataExchangeService;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor will load the layout and keep the injected services.
        /// </summary>
        [ImportingConstructor]
        public SystemDeviceExplorer(IParticipantProjectService participantProjectService, 
                                    IDataExchangeService dataExchangeService)
        {
            // InitializeComponent must run first because it creates the named grid columns that
            // the width setters write to.
            this.InitializeComponent();
            this._participantProjectService = participantProjectService;
            this._dataExchangeService = dataExchangeService;
        }

        public void Initialize(IParticipantProjectReference participantProjectReference, Func<string, string, bool> deviceFilter )
        {
            // Each call builds a fresh view model and DataContext from the given project reference
            // and filter.
            _viewModel =
                new SystemDeviceExplorerViewModel(participantProjectReference, 
                    _participantProjectService, _dataExchangeService, deviceFilter);
            // Subscribed before DataContext is set, so every selection coming through the two-way
            // SelectedItem binding is relayed.
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            this.DataContext = _viewModel;
            // Hands the tree to the view model, which fills it with the projects' devices.
            _viewModel.LoadProject.Execute(Tree);
            // Sets the locale of the shared translation source that the DeviceLoc column headers
            // read from.
            this.SetLanguage(Thread.CurrentThread.CurrentUICulture);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised with null arguments whenever the view model reports a SelectedTreeNode change.
        /// </summary>
        public event EventHandler OnSelectedDeviceChangedEvent;

        #endregion

        /// <summary>
        /// This action will close the dialog.
        /// </summary>
        public event Action<bool> RequestCancelDialog = d => { };

        #region Public Properties

        /// <summary>
        /// This property will return the selected device with its symbol path.
        /// </summary>
        /// <value>
        /// The selected device.
        /// </value>
        public ValreDexDevice SelectedDevice
        {
            // Builds a new SystemDevice on each read and checks the symbol file at that moment.
            // Returns null when nothing is selected or a project row (no Device) is selected.
            get
            {
                // Initialization
                var systemDevice = _viewModel.SelectedTreeNode?.Tag as SystemDevice;
                SystemDevice deviceInfo = null;
                if (systemDevice?.Device != null)
                {
                    deviceInfo = new SystemDevice()
                    {
                        Device = systemDevice.Device,
                        ParticipantProjectReference = systemDevice.ParticipantProjectReference,
                        SymbolPath = _viewModel.GetSymbolPath(systemDevice)
                    };
                }
                return deviceInfo;
            }
        }

        /// <summary>
        /// This property will set the Description Header Column Width.
        /// </summary>
        /// <value>
        /// The description header column width.
        /// </value>
        public int DescriptionHeaderColumnWidth
        {
            set { GridDeviceDescriptionHeader.Width = value; }
        }

        /// <summary>
        /// This property will set the Device name Header Column Width.
        /// </summary>
        /// <value>
        /// The device name header column width.
        /// </value>
        public int DeviceNameHeaderColumnWidth
        {
            set { GridDeviceNameHeader.Width = value; }
        }

        /// <summary>
        /// This property will set the Device type Header Column Width.
        /// </summary>
        /// <value>
        /// The device type header column width.
        /// </value>
        public int DeviceTypeHeaderColumnWidth
        {
            set { GridDeviceTypeHeader.Width = value; }
        }

        /// <summary>
        /// Set language depending on CultureInfo
        /// </summary>
        /// <param name="cultureInfo"></param>
        public void SetLanguage(CultureInfo cultureInfo)
        {
            // A null culture leaves the current locale unchanged.
            if (cultureInfo != null)
            {
                DeviceTranslationSource.Instance.SetLocale(cultureInfo);
            }
        }

        void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only selection changes are relayed; color property notifications from the view model
            // are ignored.
            if (e.PropertyName == nameof(_viewModel.SelectedTreeNode))
                OnSelectedDeviceChangedEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Writes straight to the view model, so Initialize must have run.
        /// </summary>
        public bool DisableParentRowColor
        {
            set { _viewModel.DisableParentRowColor = value; }
        }

        public Color ParentRowBackgroundColor
        {
            set { _viewModel.ParentRowBackGroundColor = value; }
        }

        #endregion

        /// <summary>
        /// The dialog result is the same fresh copy as SelectedDevice and may be null.
        /// </summary>
        public ValreDexDevice Result => this.SelectedDevice;
    }
}
