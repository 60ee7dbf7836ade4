/*
 * Holds one row of the system device tree. Name, type, description and symbol path raise change
 * notifications when their value changes. The row also carries the source Device, its project
 * reference, project name and project properties. Children holds the rows below it, so the same
 * type serves both as a project grouping row and as a device row.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MELSALIO.Swf.CommonControls.Tree;
using MELSALIO.Swf.DeviceExplorer.Utilities;
using MELSALIO.Swf.DeviceExplorerUI;
using MELSALIO.Swf.Spm;
using MELSALIO.Swf.TopologyManagement;
using DeviceId = MELSALIO.Swf.TopologyManagement.DeviceId;

#pragma warning disable CA1822 // Mark members as static

namespace MELSALIO.Swf.DeviceExplorer.Models
{
    /// <summary>
    /// This class create System Device Explorer Model.
    /// </summary>
    public class SystemDevice: ObservableObject, ITreeModel, ValreDexDevice
    {
        #region Fields

        private string _description;
        private DeviceId _deviceId;
        private string _name;
        private string _symbolPath;
        private string _type;

        #endregion

        /// <summary>
        /// Holds plain objects. The view model puts SystemDevice rows here to build the project
        /// level and the device level.
        /// </summary>
        public ObservableCollection<object> Children { get; set; } = new ObservableCollection<object>();

        #region Constructor

        /// <summary>
        /// The default constructor.
        /// </summary>
        internal SystemDevice()
        {
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // Only a different value is stored and announced, so setting the same string again
                // raises no event.
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public IParticipantProjectReference ParticipantProjectReference { get; set; }

        public string SymbolPath
        {
            get { return _symbolPath; }
            set
            {
                if (value != _symbolPath)
                {
                    _symbolPath = value;
                    OnPropertyChanged(nameof(SymbolPath));
                }
            }
        }

        public string Type
        {
            get { return _type; }
            set
            {
                if (value != _type)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        /// <summary>
        /// This is the original topology device. Rows without one, such as project rows, are not
        /// returned as a selection by the explorer.
        /// </summary>
        public Device Device { get; set; }

        internal DeviceId DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (value != _deviceId)
                {
                    _deviceId = value;
                    OnPropertyChanged(nameof(DeviceId));
                }
            }
        }

        /// <summary>
        /// Used to group rows by project and to build the symbol file name. It is null when no
        /// project properties were found for the device.
        /// </summary>
        internal string ParticipantProjectName { get; set; }

        /// <summary>
        /// Supplies the tool id that is passed to the device filter.
        /// </summary>
        internal IParticipantProjectProperties ProjectProperties { get; set; }

        #endregion
    }
}
