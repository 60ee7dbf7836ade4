/*
 * Drives a device-to-device binding screen for one target device. It gathers candidate source
 * devices from other participant projects and from the current project, marks those that already
 * have a device-level binding to the target, and lays them out in a tree, either grouped by
 * project or as a flat list. Create, Delete and Resolve requests arrive through
 * EventsManager.ButtonClickEvent and run against the data binding service through BindingUtility;
 * a completed run is followed by a reload of the device list and the tree. The list _devices is
 * the shared state: LoadProjectsData rebuilds it, the tree builders and button-state logic read
 * its flags, and the command handlers act on rows that are visible and selected. The tree is only
 * drawn after the LoadProject command has handed over a TreeList, and UnsubscribeEvents detaches
 * the handlers the constructor attaches to EventsManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELSALIO.Swf.CommonControls.Tree;
using MELSALIO.Swf.SharedKernel;
using MELSALIO.Swf.Spm;
using MELSALIO.Swf.DataExchangeBrick;
using MELSALIO.Swf.DataBinding;
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// Holds the selectable source devices for the device in SourceDevice and turns the user's
    /// selection into device-level bindings whose destination is that device; despite its name,
    /// SourceDevice is the binding target throughout.
    /// </summary>
    public class DeviceBindingViewModel : BaseViewModel
    {
        /// <summary>
        /// Binding type name passed to GetBindings in LoadProjectsData, so only bindings of this
        /// kind are read back as existing bindings to the target.
        /// </summary>
        private const string DeviceBindingStrategyName = "BindingStrategyEntityCollection";

        /// <summary>
        /// One entry per strategy the target device supports, built once in the constructor; the
        /// default-strategy logic and the placeholder rows for deleted devices pick from it.
        /// </summary>
        private List<CommunicationStrategyModel> _communicationStrategies;

        /// <summary>
        /// Starts as the localized label text and is replaced by the chosen strategy's name
        /// whenever SelectedCommunicationStrategy changes.
        /// </summary>
        private string _communicationStrategyText = BindingTranslationSource.Instance["CommunicationStrategy"];

        /// <summary>
        /// Row data for every candidate source device plus any placeholder rows for bindings whose
        /// source device no longer appears; LoadProjectsData replaces the list, and every tree
        /// builder, command and button-state check reads it.
        /// </summary>
        private List<DeviceBindingVariables> _devices = new List<DeviceBindingVariables>();

        private RelayCommand _enableDeviceButtonCommand;

        /// <summary>
        /// Set after the first attempt at a default strategy, even when no match was found, so
        /// SelectDefaultCommunicationStrategy does its work at most once per instance.
        /// </summary>
        private bool _isCommunicationStrategySelected;

        /// <summary>
        /// Grouped view is the default; false switches LoadProjectsAndDevices to one top node per
        /// device.
        /// </summary>
        private bool _isGroupByProject = true;

        private RelayCommand _loadProject;

        /// <summary>
        /// Mirrors the select-all checkbox for devices with inconsistent bindings; its setter
        /// pushes the value into the rows.
        /// </summary>
        private bool _selectAllResolveInconsistencyCheckbox;

        private CommunicationStrategy _selectedCommunicationStrategy;

        private TreeNode _selectedTreeNode;

        /// <summary>
        /// True while the list view is shown; a new strategy choice hides it again.
        /// </summary>
        private bool _showListView;

        private RelayCommand _showListViewCommand;

        private Device _sourceDevice;

        /// <summary>
        /// TreeList handed in through the LoadProject command; until it arrives both tree builders
        /// do nothing.
        /// </summary>
        private TreeList _tempTree;

        private RelayCommand _variableBindingUiHyperLinkClick;

        /// <summary>
        /// True only while SelectDefaultCommunicationStrategy sets the property, which stops the
        /// setter from calling LoadProjectsData again while LoadProjectsData is still walking the
        /// bindings.
        /// </summary>
        private bool _isAutoSelectCommunicationStrategy;

        /// <summary>
        /// Order matters: SourceDevice must be set before InitializeCommunicationStrategies reads
        /// its strategies and before LoadProjectsData filters on its Id. A null model throws
        /// ArgumentNullException.
        /// </summary>
        public DeviceBindingViewModel(CommonObjectHolder objectHolder, VariableBindingModel variableBindingModel)
        {
            if (variableBindingModel == null)
            {
                throw new ArgumentNullException("variableBindingModel");
            }

            ObjectHolder = objectHolder;
            SourceDevice = variableBindingModel.TargetDevice;
            InitializeCommunicationStrategies();
            LoadProjectsData();
            // These handlers stay attached to the shared EventsManager until UnsubscribeEvents is
            // called.
            EventsManager.ButtonClickEvent += EventsManager_ButtonClickEvent;
            EventsManager.GroupByProjectEvent += EventsManager_GroupByProjectEvent;
        }

        #region Public Properties

        public List<CommunicationStrategyModel> CommunicationStrategies
        {
            get => _communicationStrategies;
            set
            {
                _communicationStrategies = value;
                OnPropertyChanged("CommunicationStrategies");
            }
        }

        public string CommunicationStrategyText
        {
            get => _communicationStrategyText;
            set
            {
                _communicationStrategyText = value;
                OnPropertyChanged("CommunicationStrategyText");
            }
        }

        /// <summary>
        /// Created lazily on first access, like the other commands here; running it only
        /// re-evaluates the Create, Resolve and Delete button states.
        /// </summary>
        public RelayCommand EnableDeviceButtonCommand =>
            _enableDeviceButtonCommand ?? (_enableDeviceButtonCommand = new RelayCommand(EnableButtonCommandEvent));

        public bool IsGroupByProject
        {
            get => _isGroupByProject;
            set
            {
                _isGroupByProject = value;
                // The tree is rebuilt in the new layout before the change is announced.
                LoadProjectsAndDevices();
                OnPropertyChanged("IsGroupByProject");
            }
        }

        /// <summary>
        /// The view passes its TreeList as the command parameter; see GetLoadProject.
        /// </summary>
        public RelayCommand LoadProject => _loadProject ?? (_loadProject = new RelayCommand(GetLoadProject));

        public bool SelectAllResolveInconsistencyCheckbox
        {
            get => _selectAllResolveInconsistencyCheckbox;
            set
            {
                _selectAllResolveInconsistencyCheckbox = value;
                OnPropertyChanged("SelectAllResolveInconsistencyCheckbox");
                // Applied after notification, so every row is updated from the new value.
                SelectAllResolveInconsistencyCheckboxEvent();
            }
        }

        public CommunicationStrategy SelectedCommunicationStrategy
        {
            get => _selectedCommunicationStrategy;
            set
            {
                // Re-selecting the same strategy does nothing, so no reload happens.
                if (!(_selectedCommunicationStrategy == value))
                {
                    _selectedCommunicationStrategy = value;
                    OnPropertyChanged("SelectedCommunicationStrategy");
                    // The steps below read the strategy's name, so a null value ends in
                    // ArgumentNullException.
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }

                    CommunicationStrategyText = value.StrategyName;
                    ShowListView = false;
                    // During automatic selection the caller is LoadProjectsData itself, so
                    // reloading is skipped; a user choice rebuilds the rows, since
                    // UpdateDeviceBindingStatus fills binding state only for a selected strategy,
                    // and then redraws the tree filtered by the new strategy.
                    if (_isAutoSelectCommunicationStrategy == false)
                    {
                        LoadProjectsData();
                        LoadProjectsAndDevices();
                    }
                }
            }
        }

        public TreeNode SelectedTreeNode
        {
            get => _selectedTreeNode;
            set
            {
                _selectedTreeNode = value;
                OnPropertyChanged("SelectedTreeNode");
            }
        }

        public bool ShowListView
        {
            get => _showListView;
            set
            {
                _showListView = value;
                OnPropertyChanged("ShowListView");
            }
        }

        public RelayCommand ShowListViewCommand =>
            _showListViewCommand ?? (_showListViewCommand = new RelayCommand(ShowListViewEventHandler));

        /// <summary>
        /// Device whose bindings are managed here; it is the destination of every binding created,
        /// deleted or resolved, and it is left out of the candidate list.
        /// </summary>
        public Device SourceDevice
        {
            get => _sourceDevice;
            set
            {
                _sourceDevice = value;
                OnPropertyChanged("SourceDevice");
            }
        }

        /// <summary>
        /// Opens the variable-level binding view for the device in the selected tree row.
        /// </summary>
        public RelayCommand VariableBindingUiHyperLinkClick => _variableBindingUiHyperLinkClick ??
                                                               (_variableBindingUiHyperLinkClick =
                                                                   new RelayCommand(
                                                                       VariableBindingUiHyperLinkClickEvent));

        #endregion

        #region Public Methods

        /// <summary>
        /// The parameter is ignored; the view only switches to the list.
        /// </summary>
        public void ShowListViewEventHandler(object send)
        {
            ShowListView = true;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Redraws the tree from _devices in the current layout and then re-evaluates the buttons;
        /// it does not reload _devices, so callers that changed bindings call LoadProjectsData
        /// first.
        /// </summary>
        internal void LoadProjectsAndDevices()
        {
            if (IsGroupByProject)
            {
                LoadData();
            }
            else
            {
                GenerateTreeRowForAllDevices();
            }

            EnableDisableDeviceButtons();
        }

        /// <summary>
        /// Rebuilds _devices in three passes: devices shared from other participant projects of the
        /// system, devices of the current project except the target, and then existing device
        /// bindings whose destination is the target. Flags set on the old rows, such as
        /// FlagSelected, are lost.
        /// </summary>
        internal void LoadProjectsData()
        {
            _devices = new List<DeviceBindingVariables>();
            foreach (SystemData<Device> sharedContent in ObjectHolder.DataExchangeService.TopologyService
                .GetAllSystemDevices(ObjectHolder.ParticipantProjectReference))
            {
                // Reference to the other project as seen from the current one, built from the
                // system project, the current project id and the project id carried with the
                // shared device.
                IExternalParticipantProjectReference externalParticipantProjectReference =
                    new ExternalParticipantProjectReference(
                        ObjectHolder.ParticipantProjectReference.SystemProjectReference,
                        ObjectHolder.ParticipantProjectReference.Id, sharedContent.ExternalParticipantProjectId);
                IParticipantProjectProperties participantProjectProperties = ObjectHolder.ParticipantProjectService
                    .GetProjectProperties(externalParticipantProjectReference);

                Device device = sharedContent.SharedContent;

                DeviceBindingVariables deviceBindingVariables = new DeviceBindingVariables
                {
                    Name = device.Name,
                    SourceProjectProperties = new SourceProjectProperties
                    {
                        ProjectId = sharedContent.ExternalParticipantProjectId,
                        ProjectProperties = participantProjectProperties
                    },
                    SupportedCommunicationStrategies = device.SupportedCommunicationStrategies,
                    DeviceId = device.Id,
                    Device = device,
                    DeviceLevelVisibilityControls = "Visible"
                };
                _devices.Add(deviceBindingVariables);
            }

            // Id?.Value lets a null Id on either side compare as null instead of throwing; the
            // target itself is dropped by Id value.
            foreach (Device sharedContent in ObjectHolder.DataExchangeService.TopologyService
                .GetAllDevices(ObjectHolder.ParticipantProjectReference).Where(d => d.Id?.Value != SourceDevice.Id?.Value))
            {
                // Every device here belongs to the current project, so each gets the properties of
                // that same project.
                IParticipantProjectProperties participantProjectProperties = ObjectHolder.ParticipantProjectService
                    .GetProject(ObjectHolder.ParticipantProjectReference);

                Device device = sharedContent;

                DeviceBindingVariables deviceBindingVariables = new DeviceBindingVariables
                {
                    Name = device.Name,
                    SourceProjectProperties = new SourceProjectProperties
                    {
                        ProjectId = ObjectHolder.ParticipantProjectReference.Id,
                        ProjectProperties = participantProjectProperties
                    },
                    SupportedCommunicationStrategies = device.SupportedCommunicationStrategies,
                    DeviceId = device.Id,
                    Device = device,
                    DeviceLevelVisibilityControls = "Visible"
                };
                _devices.Add(deviceBindingVariables);
            }

            // Only bindings pointing at this project and at the target device count; each marks
            // its source row as bound or, if no row matches, adds a placeholder row. This runs
            // after both device passes, so matching rows already exist.
            foreach (DataBinding.DataBinding dataBinding in ObjectHolder.DataBindingService
                .GetBindings(ObjectHolder.ParticipantProjectReference, DeviceBindingStrategyName)
                .Where(d => d.DestProjectId.Value == ObjectHolder.ParticipantProjectReference.Id.Value &&
                            d.DestId.Value == SourceDevice.Id.Value))
            {
                UpdateDeviceBindingStatus(dataBinding);
            }
        }

        /// <summary>
        /// Detaches both handlers the constructor attached; without it the shared EventsManager
        /// keeps calling this instance.
        /// </summary>
        internal void UnsubscribeEvents()
        {
            EventsManager.ButtonClickEvent -= EventsManager_ButtonClickEvent;
            EventsManager.GroupByProjectEvent -= EventsManager_GroupByProjectEvent;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the BindingInfo of each instance whose destination binding exists, has an Id and
        /// is not valid; an empty input gives an empty result.
        /// </summary>
        private static IEnumerable<DataBinding.DataBinding> GetInconsistentInstanceBindings(
            List<InstanceModel> deviceInstances)
        {
            List<DataBinding.DataBinding> inconsistentBinding = new List<DataBinding.DataBinding>();
            foreach (InstanceModel deviceInstanceViewModel in deviceInstances)
            {
                if (deviceInstanceViewModel.DestinationBinding != null &&
                    deviceInstanceViewModel.DestinationBinding.Id != null &&
                    !deviceInstanceViewModel.DestinationBinding.IsValid)
                {
                    inconsistentBinding.Add(deviceInstanceViewModel.DestinationBinding.BindingInfo);
                }
            }

            return inconsistentBinding;
        }

        /// <summary>
        /// Handles Create: without a strategy only a warning is shown; otherwise, after a positive
        /// answer to the question dialog, bindings are created and the rows and tree rebuilt so new
        /// bindings show as bound. Exceptions are caught here and end the command without a
        /// message.
        /// </summary>
        private void CreateBindingCommandEvent()
        {
            try
            {
                if (_selectedCommunicationStrategy == null)
                {
                    ObjectHolder.MessageDialogService.WarningDialog(
                        BindingTranslationSource.Instance["BindingFor"] + " " + SourceDevice.Name,
                        BindingTranslationSource.Instance["PleaseSelectCommunicationStrategy"]);
                }
                else
                {
                    ResultMessageDialog result = ObjectHolder.MessageDialogService.QuestionDialog(
                        BindingTranslationSource.Instance["BindingFor"] + " " + SourceDevice.Name,
                        BindingTranslationSource.Instance["DoYouWantToCreateBinding"]);

                    if (result == ResultMessageDialog.Positive)
                    {
                        CreateBindings();
                        LoadProjectsData();
                        LoadProjectsAndDevices();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Creates one binding per row that is visible, selected and not yet bound, with the row's
        /// device as source and the target device as destination under the selected strategy.
        /// Example: of rows A (selected, unbound), B (selected, bound) and C (not selected), only A
        /// gets a binding.
        /// </summary>
        private void CreateBindings()
        {
            foreach (DeviceBindingVariables deviceBindingVariables in _devices)
            {
                if (deviceBindingVariables.DeviceLevelVisibilityControls != "Hidden" &&
                    deviceBindingVariables.FlagSelected && deviceBindingVariables.FlagBind == false)
                {
                    BindingUtility.ApplyBinding(ObjectHolder.DataExchangeService, ObjectHolder.DataBindingService,
                        new BindingEntity
                        {
                            SourceProjectId =
                                deviceBindingVariables.SourceProjectProperties.ProjectId,
                            SourceDevice = deviceBindingVariables,
                            TargetProjectReference = ObjectHolder.ParticipantProjectReference,
                            TargetDevice = _sourceDevice,
                            CommunicationStrategyId = _selectedCommunicationStrategy.StrategyId
                        });
                }
            }
        }

        /// <summary>
        /// Same flow as CreateBindingCommandEvent, for deleting the selected bound rows.
        /// </summary>
        private void DeleteBindingCommandEvent()
        {
            try
            {
                if (_selectedCommunicationStrategy == null)
                {
                    ObjectHolder.MessageDialogService.WarningDialog(
                        BindingTranslationSource.Instance["BindingFor"] + " " + SourceDevice.Name,
                        BindingTranslationSource.Instance["PleaseSelectCommunicationStrategy"]);
                }
                else
                {
                    ResultMessageDialog result = ObjectHolder.MessageDialogService.QuestionDialog(
                        BindingTranslationSource.Instance["BindingFor"] + " " + SourceDevice.Name,
                        BindingTranslationSource.Instance["DoYouWantToDeleteBinding"]);

                    if (result == ResultMessageDialog.Positive)
                    {
                        DeleteBindings();
                        LoadProjectsData();
                        LoadProjectsAndDevices();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Visits rows that are visible, selected and bound; for each, the instance-level bindings
        /// found for the current strategy are passed together with the row's device-level binding
        /// Id, which UpdateDeviceBindingStatus stored in DataBinding when it set FlagBind.
        /// </summary>
        private void DeleteBindings()
        {
            foreach (DeviceBindingVariables deviceBindingVariables in _devices)
            {
                if (deviceBindingVariables.DeviceLevelVisibilityControls != "Hidden" &&
                    deviceBindingVariables.FlagSelected && deviceBindingVariables.FlagBind)
                {
                    IEnumerable<DataBindingId> instanceBindingIds =
                        GetInstanceBindingsToDelete(deviceBindingVariables.SourceProjectProperties.ProjectId,
                            deviceBindingVariables);
                    BindingUtility.DeleteBinding(ObjectHolder.DataBindingService,
                        ObjectHolder.ParticipantProjectReference, instanceBindingIds, deviceBindingVariables.DataBinding
                            .Id);
                }
            }
        }

        /// <summary>
        /// Collects the Ids of instance bindings between the row's device and the target under the
        /// selected strategy; instances with no destination binding or no Id are skipped. It needs
        /// a selected strategy, which DeleteBindingCommandEvent checks first.
        /// </summary>
        private IEnumerable<DataBindingId> GetInstanceBindingsToDelete(ParticipantProjectId sourceProjectId,
            DeviceBindingVariables deviceBindingVariables)
        {
            List<DataBindingId> instanceBindingIds = new List<DataBindingId>();
            IDataExchangeService dataExchangeService = ObjectHolder.DataExchangeService;
            IDataBindingService dataBindingService = ObjectHolder.DataBindingService;
            BindingEntity bindingEntity = new BindingEntity
            {
                SourceProjectId = sourceProjectId,
                SourceDevice = deviceBindingVariables,
                TargetProjectReference = ObjectHolder.ParticipantProjectReference,
                TargetDevice = SourceDevice,
                CommunicationStrategyId = _selectedCommunicationStrategy.StrategyId
            };
            foreach (InstanceModel sourceInstance in BindingUtility.GetInstancesWithBinding(dataExchangeService,
                dataBindingService, bindingEntity))
            {
                if (sourceInstance.DestinationBinding != null && sourceInstance.DestinationBinding.Id != null)
                {
                    instanceBindingIds.Add(sourceInstance.DestinationBinding.Id);
                }
            }

            return instanceBindingIds;
        }

        private void EnableButtonCommandEvent(object send)
        {
            EnableDisableDeviceButtons();
        }

        /// <summary>
        /// Each button is enabled if at least one row qualifies: Create needs a selected unbound
        /// row, Resolve a selected bound row with an invalid destination binding, Delete any
        /// selected bound row. FlagBind is tested before DestinationBinding is read, and in this
        /// class FlagBind is only set together with DestinationBinding.
        /// </summary>
        private void EnableDisableDeviceButtons()
        {
            EventsManager.InvokeButtonStateEvent("Create", _devices.Any(s => s.FlagSelected && s.FlagBind == false));
            EventsManager.InvokeButtonStateEvent("Resolve",
                _devices.Any(s => s.FlagSelected && s.FlagBind && s.DestinationBinding.IsValid == false));
            EventsManager.InvokeButtonStateEvent("Delete", _devices.Any(s => s.FlagBind && s.FlagSelected));
        }

        /// <summary>
        /// Only requests for DeviceBindingView are handled, compared without regard to case;
        /// requests for other views and unknown commands are ignored.
        /// </summary>
        private void EventsManager_ButtonClickEvent(string viewName, string command)
        {
            if (viewName.Equals("DeviceBindingView", StringComparison.InvariantCultureIgnoreCase))
            {
                if (command.Equals("Create", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateBindingCommandEvent();
                }
                else if (command.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteBindingCommandEvent();
                }
                else if (command.Equals("Resolve", StringComparison.InvariantCultureIgnoreCase))
                {
                    ResolveBindingCommandEvent();
                }
            }
        }

        /// <summary>
        /// Keeps IsGroupByProject in step with the layout switch, which also redraws the tree.
        /// </summary>
        private void EventsManager_GroupByProjectEvent(bool value)
        {
            IsGroupByProject = value;
        }

        /// <summary>
        /// Adds the row to the project node unless it is the target device in the target's own
        /// project, and only when no strategy is selected or the device supports one with the
        /// selected strategy's name.
        /// </summary>
        private void GenerateDeviceRow(SourceProjectProperties participantProject,
            DeviceBindingVariables deviceBindingVariables,
            DeviceBindingVariables nodeVariable)
        {
            if (SourceDevice.Id != deviceBindingVariables.DeviceId ||
                SourceDevice.ProjectId != participantProject.ProjectId)
            {
                if (SelectedCommunicationStrategy == null ||
                    deviceBindingVariables.SupportedCommunicationStrategies.Any(e =>
                        e.StrategyName == SelectedCommunicationStrategy.StrategyName))
                {
                    nodeVariable.Children.Add(deviceBindingVariables);
                }
            }
        }

        /// <summary>
        /// Builds one project group: a hidden top item holding a project node with ShowRow false,
        /// whose children are that project's devices in ascending name order, and then hands the
        /// top item to the tree expanded. Exceptions are caught, so a failing project leaves no
        /// group.
        /// </summary>
        private void GenerateTreeRow(TreeList tree, SourceProjectProperties participantProject)
        {
            try
            {
                DeviceBindingVariables topDeviceBindingVariables = new DeviceBindingVariables();

                DeviceBindingVariables projectNodeVariable =
                    new DeviceBindingVariables
                    {
                        Name = participantProject.ProjectProperties.Name,
                        ShowRow = false
                    };
                topDeviceBindingVariables.Children.Add(projectNodeVariable);

                // Rows are matched to the project by ProjectId, not by the properties object.
                foreach (DeviceBindingVariables deviceBindingVariables in _devices
                    .Where(e => e.SourceProjectProperties.ProjectId.Equals(participantProject.ProjectId))
                    .OrderBy(o => o.Name))
                {
                    GenerateDeviceRow(participantProject, deviceBindingVariables, projectNodeVariable);
                }

                tree.SetIsExpanded(new TreeNode(tree, topDeviceBindingVariables));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flat layout: clears the tree and adds devices in descending name order, each under its
        /// own top node; nothing happens before a TreeList has been supplied.
        /// </summary>
        private void GenerateTreeRowForAllDevices()
        {
            try
            {
                if (_tempTree != null)
                {
                    _tempTree.Rows.Clear();

                    foreach (DeviceBindingVariables deviceBindingVariables in _devices.OrderByDescending(o => o.Name))
                    {
                        GenerateTreeRowForDevice(deviceBindingVariables);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaves out the target device by Id value alone, so a device with the same Id in another
        /// project is also left out, unlike the grouped view; the strategy filter matches
        /// GenerateDeviceRow.
        /// </summary>
        private void GenerateTreeRowForDevice(DeviceBindingVariables deviceBindingVariables)
        {
            if (SourceDevice.Id.Value != deviceBindingVariables.DeviceId.Value)
            {
                if (SelectedCommunicationStrategy == null ||
                    deviceBindingVariables.SupportedCommunicationStrategies.Any(e =>
                        e.StrategyName == SelectedCommunicationStrategy.StrategyName))
                {
                    DeviceBindingVariables topDeviceBindingVariables = new DeviceBindingVariables();
                    TreeNode topTreeNode = new TreeNode(_tempTree, topDeviceBindingVariables);
                    _tempTree.CreateChildrenNodes(topTreeNode);
                    topDeviceBindingVariables.Children.Add(deviceBindingVariables);
                }
            }
        }

        /// <summary>
        /// The first call keeps the TreeList passed as the parameter; later calls reuse it whatever
        /// is passed, then redraw.
        /// </summary>
        private void GetLoadProject(object send)
        {
            if (_tempTree == null)
            {
                _tempTree = send as TreeList;
            }

            LoadProjectsAndDevices();
        }

        /// <summary>
        /// One unselected entry per strategy the target supports; set on the field, so no change
        /// notification is raised.
        /// </summary>
        private void InitializeCommunicationStrategies()
        {
            _communicationStrategies = new List<CommunicationStrategyModel>();
            foreach (CommunicationStrategy communicationStrategy in SourceDevice.SupportedCommunicationStrategies)
            {
                _communicationStrategies.Add(new CommunicationStrategyModel
                {
                    IsSelected = false,
                    CommunicationStrategy = communicationStrategy
                });
            }
        }

        /// <summary>
        /// Grouped layout: clears the tree and builds one group per distinct project, compared with
        /// ProjectPropertiesComparer and ordered by project name descending. Errors are shown in an
        /// information dialog instead of being thrown.
        /// </summary>
        private void LoadData()
        {
            try
            {
                if (_tempTree != null)
                {
                    _tempTree.Rows.Clear();

                    foreach (SourceProjectProperties participantProject in _devices
                        .Select(e => e.SourceProjectProperties)
                        .Distinct(new ProjectPropertiesComparer())
                        .OrderByDescending(o => o.ProjectProperties.Name))
                    {
                        GenerateTreeRow(_tempTree, participantProject);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjectHolder.MessageDialogService.InformationDialog(
                    BindingTranslationSource.Instance["DeviceBinding"], ex.Message);
            }
        }

        /// <summary>
        /// Handles Resolve without a question dialog. For every selected bound row with an invalid
        /// destination binding, it gathers the invalid instance bindings under the selected
        /// strategy, resolves them in one call and reloads. Example: two such rows with 3 and 1
        /// invalid instances give one call with 4 bindings.
        /// </summary>
        private void ResolveBindingCommandEvent()
        {
            try
            {
                IEnumerable<DeviceBindingVariables> inconsistentProjects = _devices.Where(d =>
                    d.FlagBind && d.FlagSelected && d.DestinationBinding.IsValid == false);
                List<DataBinding.DataBinding> inconsistentBindings = new List<DataBinding.DataBinding>();
                foreach (DeviceBindingVariables inconsistentProject in inconsistentProjects)
                {
                    List<InstanceModel> instanceModels = BindingUtility.GetInstancesWithBinding(
                            ObjectHolder.DataExchangeService,
                            ObjectHolder.DataBindingService, new BindingEntity
                            {
                                SourceProjectId =
                                    inconsistentProject.SourceProjectProperties.ProjectId,
                                SourceDevice = inconsistentProject,
                                TargetProjectReference = ObjectHolder.ParticipantProjectReference,
                                TargetDevice = SourceDevice,
                                CommunicationStrategyId = _selectedCommunicationStrategy.StrategyId
                            })
                        .ToList();

                    inconsistentBindings.AddRange(GetInconsistentInstanceBindings(instanceModels));
                }

                // Called even when the list is empty.
                BindingUtility.ResolveBinding(ObjectHolder.DataBindingService,
                    ObjectHolder.ParticipantProjectReference, inconsistentBindings);
                LoadProjectsData();
                LoadProjectsAndDevices();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// With the checkbox on, selects the rows that are bound with an invalid destination
        /// binding and clears every other row's selection; with it off, every row is cleared.
        /// Example: with the box checked, a bound invalid row becomes selected while bound valid
        /// and unbound rows are deselected.
        /// </summary>
        private void SelectAllResolveInconsistencyCheckboxEvent()
        {
            try
            {
                foreach (DeviceBindingVariables deviceBindingVariables in _devices)
                {
                    if (deviceBindingVariables.FlagBind && deviceBindingVariables.DestinationBinding.IsValid == false)
                    {
                        deviceBindingVariables.FlagSelected = SelectAllResolveInconsistencyCheckbox;
                    }
                    else
                    {
                        deviceBindingVariables.FlagSelected = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries once to preselect the strategy whose id is CODESYS_Strategy. It is only reached
        /// from UpdateDeviceBindingStatus, so nothing is preselected when the target has no
        /// existing device bindings.
        /// </summary>
        private void SelectDefaultCommunicationStrategy()
        {
            if (!_isCommunicationStrategySelected)
            {
                CommunicationStrategyModel selectedCommunicationStrategyModel = CommunicationStrategies.FirstOrDefault(
                    e =>
                        e.CommunicationStrategy.StrategyId.Value == "CODESYS_Strategy");
                if (selectedCommunicationStrategyModel != null)
                {
                    selectedCommunicationStrategyModel.IsSelected = true;
                    // The flag wraps the property set so the setter updates the text and view but
                    // skips the reload.
                    _isAutoSelectCommunicationStrategy = true;
                    SelectedCommunicationStrategy = selectedCommunicationStrategyModel.CommunicationStrategy;
                    _isAutoSelectCommunicationStrategy = false;
                }

                _isCommunicationStrategySelected = true;
            }
        }

        /// <summary>
        /// Marks the row for the binding's source device and project as bound and selected and
        /// records whether its instances are consistent; a binding with no matching row becomes a
        /// placeholder row. The first call also attempts the default strategy, so the check below
        /// can already see it.
        /// </summary>
        private void UpdateDeviceBindingStatus(DataBinding.DataBinding dataBinding)
        {
            SelectDefaultCommunicationStrategy();

            DeviceBindingVariables binding = _devices.FirstOrDefault(d =>
                d.DeviceId.Value == dataBinding.SourceId.Value &&
                d.SourceProjectProperties.ProjectId.Value == dataBinding.SourceProjectId.Value);

            if (binding != null)
            {
                // Binding state is filled in only while a communication strategy is selected.
                // With none selected a matching device keeps FlagBind false and has no
                // DestinationBinding.
                if (SelectedCommunicationStrategy != null)
                {
                    binding.DataBinding = dataBinding;
                    binding.FlagBind = true;
                    binding.FlagSelected = true;
                    List<InstanceModel> instanceModels = BindingUtility.GetInstancesWithBinding(
                        ObjectHolder.DataExchangeService,
                        ObjectHolder.DataBindingService, new BindingEntity
                        {
                            SourceProjectId = binding.SourceProjectProperties.ProjectId,
                            SourceDevice = binding,
                            TargetProjectReference = ObjectHolder.ParticipantProjectReference,
                            TargetDevice = SourceDevice,
                            CommunicationStrategyId = SelectedCommunicationStrategy.StrategyId
                        }).ToList();
                    // Despite its name, this is true when any bound instance has an invalid
                    // destination binding. Example: instances bound-valid, bound-invalid and
                    // unbound-invalid give true and IsValid false; no bound instances give false
                    // and IsValid true.
                    bool isAtLeastOneInstanceValid =
                        instanceModels.Where(i => i.FlagBind).Any(b => b.DestinationBinding.IsValid == false);

                    DestinationBindingModel destinationBinding = new DestinationBindingModel
                        {Id = dataBinding.Id, DestId = dataBinding.DestId, BindingInfo = dataBinding, DestName = SourceDevice.Name, IsValid = !isAtLeastOneInstanceValid};
                    binding.DestinationBinding = destinationBinding;
                    return;
                }
            }
            else
            {
                // No candidate row matches, so the binding's source device is no longer offered; a
                // placeholder row keeps the binding visible for Delete or Resolve.
                IExternalParticipantProjectReference externalParticipantProjectReference =
                    new ExternalParticipantProjectReference(
                        ObjectHolder.ParticipantProjectReference.SystemProjectReference,
                        ObjectHolder.ParticipantProjectReference.Id, dataBinding.SourceProjectId);
                IParticipantProjectProperties participantProjectProperties = ObjectHolder.ParticipantProjectService
                    .GetProjectProperties(externalParticipantProjectReference);

                // Named * Deleted *, marked bound, selected and invalid, and offering only the
                // CODESYS_Strategy entry, so it passes the strategy filter when that strategy is
                // selected; missing project properties fall back to a name of * Deleted *.
                DeviceBindingVariables deviceBindingVariables = new DeviceBindingVariables
                {
                    Name = "* Deleted *",
                    SourceProjectProperties = new SourceProjectProperties
                    {
                        ProjectId = dataBinding.SourceProjectId,
                        ProjectProperties = participantProjectProperties ?? new ParticipantProjectProperties {Name = "* Deleted *"}
                    },
                    SupportedCommunicationStrategies = CommunicationStrategies.Where(e => e.CommunicationStrategy.StrategyId.Value == "CODESYS_Strategy").Select(e => e.CommunicationStrategy),
                    DeviceId = dataBinding.SourceId as DeviceId,
                    DataBinding = dataBinding,
                    FlagBind = true,
                    FlagSelected = true,
                    Device = new Device { Id = dataBinding.SourceId as DeviceId },
                    DeviceLevelVisibilityControls = "Visible",
                    DestinationBinding = new DestinationBindingModel
                        {Id = dataBinding.Id, DestId = dataBinding.DestId, BindingInfo = dataBinding, DestName = SourceDevice.Name, IsValid = false}
                };
                _devices.Add(deviceBindingVariables);
            }
        }

        /// <summary>
        /// Opens the variable view for the row in SelectedTreeNode: its Tag is cast to
        /// DeviceBindingVariables and becomes the source, and the target device the destination,
        /// under the selected strategy. The parameter is not used, and failures such as no selected
        /// row are caught without a message.
        /// </summary>
        private void VariableBindingUiHyperLinkClickEvent(object parameter)
        {
            try
            {
                if (_selectedCommunicationStrategy == null)
                {
                    ObjectHolder.MessageDialogService.WarningDialog(
                        BindingTranslationSource.Instance["BindingFor"] + " " + SourceDevice.Name,
                        BindingTranslationSource.Instance["PleaseSelectCommunicationStrategy"]);
                }
                else
                {
                    DeviceBindingVariables deviceBindingVariables =
                        (DeviceBindingVariables) _selectedTreeNode.Tag;
                    ParticipantProjectId participantProjectId =
                        ((DeviceBindingVariables) _selectedTreeNode.Tag).SourceProjectProperties.ProjectId;
                    VariableBindingModel variableBindingModel = new VariableBindingModel
                    {
                        SourceProjectId =
                            participantProjectId,
                        TargetProjectReference = ObjectHolder.ParticipantProjectReference,
                        SourceDevice = deviceBindingVariables,
                        TargetDevice = SourceDevice,
                        CommunicationStrategy = _selectedCommunicationStrategy
                    };

                    // The view switch is requested through EventsManager under the name
                    // VariableBindingView, carrying the model built above.
                    EventsManager.InvokeLoadControlEvent("VariableBindingView", variableBindingModel);
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion
    }
}
