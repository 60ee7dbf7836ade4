/*
 * Builds the device tree for the system device explorer. Devices of the owner project come from
 * the topology service, and devices of external participant projects come from its system device
 * list. Both kinds become SystemDevice rows, are filtered by the caller's predicate and are
 * grouped under one root per project name. The TreeList is held in a static field, so LoadProject
 * must pass a tree once before LoadProjectDevices can run, and every instance then rebuilds that
 * same shared tree. GetSymbolPath later resolves the application XML file of a selected device.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System;
using System.Windows.Media;
using MELSALIO.Swf.DataExchangeBrick;
using MELSALIO.Swf.CommonControls.Tree;
using MELSALIO.Swf.DeviceExplorer.Models;
using MELSALIO.Swf.DeviceExplorer.Utilities;
using MELSALIO.Swf.Spm;
using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.DeviceExplorer.ViewModels
{
    /// <summary>
    /// This class implements system devices viewmodel.
    /// </summary>
    internal class SystemDeviceExplorerViewModel : ObservableObject
    {
        #region Fields

        private readonly IDataExchangeService _dataExchangeService;
        /// <summary>
        /// Called with the project's tool id and the device type. A device is left out of the tree
        /// when this returns true.
        /// </summary>
        private readonly Func<string, string, bool> _deviceFilter;
        private readonly IParticipantProjectReference _ownerParticipantProjectReference;
        private readonly IParticipantProjectService _participantProjectService;
        private RelayCommand _loadProject;
        private bool _disableParentRowColor;
        /// <summary>
        /// Default background for parent rows until a caller sets another color.
        /// </summary>
        private Color _parentRowBackGroundColor = Colors.Gainsboro;
        private TreeNode _selectedTreeNode;

        #endregion
        #region Static Fields

        /// <summary>
        /// To store tree locally.
        /// </summary>
        private static TreeList _tempTree;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor will initialize a new instance of the <see cref="SystemDeviceExplorerViewModel"/> class.
        /// </summary>
        internal SystemDeviceExplorerViewModel(IParticipantProjectReference ownerParticipantProjectReference,
            IParticipantProjectService participantProjectService,
            IDataExchangeService dataExchangeService,
            Func<string, string, bool> deviceFilter)
        {
            _ownerParticipantProjectReference = ownerParticipantProjectReference;
            _participantProjectService = participantProjectService;
            _dataExchangeService = dataExchangeService;
            _deviceFilter = deviceFilter;
            // The tree field is static and set by each LoadProject command. Once it is set,
            // every later view model fills that tree during construction.
            if (_tempTree != null)
            {
                LoadProjectDevices();
            }
        }

        #endregion

        #region Command Properties

        /// <summary>
        /// This method implements the RelayCommand.
        /// </summary>
        /// <value>
        /// The load project.
        /// </value>
        public RelayCommand LoadProject
        {
            // Created on first read and reused afterwards. With no can-execute delegate, the
            // command reports itself executable because its action is set.
            get { return _loadProject ?? (_loadProject = new RelayCommand(GetLoadProject)); }
        }

        #endregion

        public bool DisableParentRowColor
        {
            get { return _disableParentRowColor; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _disableParentRowColor = value;
                OnPropertyChanged(nameof(DisableParentRowColor));
            }
        }

        public Color ParentRowBackGroundColor
        {
            get { return _parentRowBackGroundColor; }
            set
            {
                _parentRowBackGroundColor = value;
                OnPropertyChanged(nameof(ParentRowBackGroundColor));
            }
        }

        public TreeNode SelectedTreeNode
        {
            get { return _selectedTreeNode; }
            set
            {
                // A null selection is ignored, so the last selected node stays selected and no
                // change is raised.
                if (value != null)
                {
                    _selectedTreeNode = value;
                    OnPropertyChanged(nameof(SelectedTreeNode));
                }
            }
        }

        #region Public Methods

        internal void GetLoadProject(object send)
        {
            // The latest tree passed is kept and reloaded; a call without a tree reloads the
            // previous one.
            if (send is TreeList)
            {
                _tempTree = send as TreeList;
            }
            LoadProjectDevices();
        }

        internal string GetSymbolPath(SystemDevice systemDevice)
        {
            // Example: project "Line1" and device "PLC" give "Line1.PLC.Application.xml". A null
            // project name gives ".PLC.Application.xml".
            string system = systemDevice.ParticipantProjectName + "." + systemDevice.Name + ".Application.xml";
            // For a device of the owner project the root folder is requested with a null second
            // reference. For any other project, the owner reference is passed along with it.
            var pathRoot = systemDevice.ParticipantProjectReference.Equals(_ownerParticipantProjectReference)
                ? _participantProjectService.GetProjectFilesRootFolderPath(_ownerParticipantProjectReference, null)
                : _participantProjectService.GetProjectFilesRootFolderPath(systemDevice.ParticipantProjectReference,
                    _ownerParticipantProjectReference); 
            // With no root folder the file name is combined with an empty root, so it is checked
            // as a relative path.
            if (pathRoot == null)
            {
                pathRoot = String.Empty;
            }
            var path = Path.Combine(pathRoot, system);
            // A missing file yields an empty string, so callers get either an existing file path
            // or empty.
            if (!File.Exists(path))
            {
                return String.Empty;
            }
            return path;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method generates the tree from the devices list.
        /// </summary>
        private void GenerateTreeRows(IList<SystemDevice> devices)
        {
            if (devices == null)
            {
                throw new NullReferenceException("Devices is null");
            }

            // Each project name is taken once and handled in descending order, e.g. "B" before
            // "A". Devices whose project name is null share one group.
            var distinctProjects = devices.Select(d => d.ParticipantProjectName).Distinct()
                .OrderByDescending(p => p);

            foreach (var projectName in distinctProjects)
            {
                SystemDevice root;
                // add project as the the top root 
                root = new SystemDevice { Name = projectName };
                // The project row is wrapped in an unnamed SystemDevice whose only child is that
                // row, and the wrapper is what is handed to the tree.
                var rootNode = new SystemDevice();
                rootNode.Children.Add(root);

                // The devices of this project, sorted by name, become children of the project row.
                var rootCollection = devices.Where(d => string.Equals(d.ParticipantProjectName, projectName)).OrderBy(d => d.Name);

                // adding Device Root contents to project BusRoot
                foreach (var rootDeviceNodes in rootCollection)
                {
                    root.Children.Add(rootDeviceNodes);
                }
                // Each project's wrapper is passed to the tree through a new TreeNode and marked
                // expanded.
                _tempTree.SetIsExpanded(new TreeNode(_tempTree, rootNode), true);
            }
        }

        private void LoadProjectDevices()
        {
            if (_tempTree == null)
            {
                throw new NullReferenceException("Tree list is null");
            }
            // Rows from the previous load are removed first, so a reload does not keep old
            // entries.
            _tempTree.Rows.Clear();

            // Merge external and internal device data before building the tree
            var devices = new List<SystemDevice>();
            // External devices are added before internal ones. GenerateTreeRows regroups and sorts
            // them, so this order only remains among devices with the same project and device
            // name.
            devices.AddRange(GetExternalDevices());
            devices.AddRange(GetInternalDevices());
            // Filtering reads each device's project properties, so every device reaching this
            // point needs them set.
            var filteredDevices = devices.Where(d => !_deviceFilter(d.ProjectProperties.ParticipantProjectType.ToolId, d.Type)).ToList();
            GenerateTreeRows(filteredDevices);
        }

        internal IEnumerable<SystemDevice> GetInternalDevices()
        {
            var devices = new List<SystemDevice>();

            // Devices of the owner project itself, requested with a null second argument.
            var topology = this._dataExchangeService.TopologyService.GetAllDevices(_ownerParticipantProjectReference, null);

            foreach (var systemDevice in topology)
            {
                // The owner project is looked up once per device, and the result is stored as that
                // device's project properties.
                var sourceProject = this._participantProjectService.GetProject(_ownerParticipantProjectReference);
                devices.Add(GetSystemDevice(systemDevice, _ownerParticipantProjectReference.Id, sourceProject));
            }

            return devices;
        }

        internal IEnumerable<SystemDevice> GetExternalDevices()
        {
            var devices = new List<SystemDevice>();
            var systemDevices = _dataExchangeService.TopologyService.GetAllSystemDevices(_ownerParticipantProjectReference);

            foreach (var sysDevice in systemDevices)
            {
                // Each external device gets a reference built from the owner's system project, the
                // owner's Id and the external project's Id. It is used here only to read that
                // project's properties.
                var participantProjectReference =
                    new ExternalParticipantProjectReference(_ownerParticipantProjectReference.SystemProjectReference,
                        _ownerParticipantProjectReference.Id, sysDevice.ExternalParticipantProjectId);
                var projectProperties = _participantProjectService.GetProjectProperties(participantProjectReference);

                // The shared content is the device that is shown, and the external project's Id
                // becomes its project id.
                devices.Add(GetSystemDevice(sysDevice.SharedContent, sysDevice.ExternalParticipantProjectId, projectProperties));
            }
            return devices;
        }

        private SystemDevice GetSystemDevice(Device device, ParticipantProjectId projectId, IParticipantProjectProperties sourceProjectProperties)
        {
            // Copies the device's display fields and keeps the original device for the selection
            // result.
            var systemDevice = new SystemDevice();
            systemDevice.Name = device.Name;
            systemDevice.Type = device.DeviceType.ToString();
            systemDevice.Description = device.Description;
            systemDevice.ParticipantProjectName = sourceProjectProperties?.Name;
            // The reference always combines the owner's system project with the given id, so
            // internal devices carry the owner's own Id.
            systemDevice.ParticipantProjectReference = new ParticipantProjectReference(_ownerParticipantProjectReference.SystemProjectReference, projectId);
            systemDevice.ProjectProperties = sourceProjectProperties;
            systemDevice.DeviceId = device.Id;
            systemDevice.Device = device;
            return systemDevice;
        }

        #endregion        
    }
}
