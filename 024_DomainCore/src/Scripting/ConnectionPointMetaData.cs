using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides connection point metadata.
    /// </summary>
    public class ConnectionPointMetadata : FreezableBase
    {
        /// <summary>
        /// Created once and frozen in FreezeOverride; there is no setter.
        /// </summary>
        private readonly ConnectionInfoCollection _connectionInfo = new ConnectionInfoCollection();

        private ConnectionPointPosition _position;
        private string _partName;

        /// <summary>
        /// Gets or sets the position of the connection to be assigned.
        /// </summary>
        public ConnectionPointPosition Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        /// <summary>
        /// Gets or sets the part name of the connection to be assigned.
        /// </summary>
        public string PartName
        {
            get => _partName;
            set => SetProperty(ref _partName, value);
        }

        /// <summary>
        /// Gets a collection of <see cref="ConnectionInfo"/> for the connection to be assigned.
        /// </summary>
        public ConnectionInfoCollection ConnectionInfo => _connectionInfo;

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride() => _connectionInfo.Freeze();
    }
}
