using System;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// This class represents a container of <see cref="SymbolsLink"/>s that allow filtering features
    /// when dealing with lot of SymbolsLink instances.
    /// The goal of this feature is to permit an application to manage filtering by ID
    /// </summary>
    public class SymbolsLinkGroup : IDisposable
    {
        #region Constructors
        public SymbolsLinkGroup(string WithID, string WithName)
        {           
            // A null ID asks for a generated one; a given ID must not already be registered.
            if (WithID == null)
            {
                this._ID = UniqueIDGenerator.GetNextSymbolsLinkGroupID();
            }
            else
            {
                if (UniqueIDGenerator.SymbolsLinkGroupIDExist(WithID))
                {
                    throw new ItemIDException("SymbolsLinkGroupIDCache already contains symbols link group ID: " + WithID);
                }
                this._ID = WithID;
            }
            this._Name = WithName;
            // Every group is registered both in the ID cache and in the manager list at
            // construction.
            UniqueIDGenerator.CacheSymbolsLinkGroupID(this._ID, this);
            SymbolsSharingManager.ListOfLinksGroup.Add(this);
        }

        /// <summary>
        /// Initializes a new auto generated name instance of the <see cref="SymbolsLinkGroup"/> class.
        /// </summary>
        internal SymbolsLinkGroup()
        {
            this._ID = UniqueIDGenerator.GetNextSymbolsLinkGroupID();
            UniqueIDGenerator.CacheSymbolsLinkGroupID(this._ID, this);
            SymbolsSharingManager.ListOfLinksGroup.Add(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolsLinkGroup"/> class with the specified WithName.
        /// </summary>
        /// <param name="WithName">Name of the symbols link group instance</param>
        /// <exception cref="ArgumentNullException"><paramref name="WithName"/> is null</exception>
        /// <exception cref="ArgumentException"><paramref name="WithName"/> is an empty string</exception>
        public SymbolsLinkGroup(string WithName) 
            : this()
        {
            if (WithName == null)
            {
                throw new ArgumentNullException("WithName", "WithName cannot be null");
            }
            else if (WithName == string.Empty)
            {
                throw new ArgumentException("WithName cannot be empty String!", "WithName");
            }
            this._Name = WithName;
        }
        #endregion

        #region Intern class features
        /// <summary>
        /// Change ID of current group
        /// </summary>
        /// <remarks>
        ///  Used by <see cref="SymbolsContainerIdentifier"/> to propagate its ID change
        /// </remarks>
        public string ID
        {
            get
            {
                return this._ID;
            }
            private set
            {
                if (value != this._ID)
                {
                    // The old ID is released before the new one is cached, so the group is never
                    // registered under two IDs.
                    if (!string.IsNullOrEmpty(_ID))
                    {
                        UniqueIDGenerator.ReleaseSymbolsLinkGroupID(this._ID);
                    }
                    this._ID = value;
                    UniqueIDGenerator.CacheSymbolsLinkGroupID(this._ID, this);
                    if (OnElementModified != null)
                    {
                        OnElementModified(this);
                    }
                }
            }
        }
        private string _ID;

        /// <summary>
        /// Gets and sets the text Name of this group.
        /// </summary>
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (value != this._Name)
                {
                    this._Name = value;
                    if (OnNameChanged != null)
                    {
                        this.OnNameChanged(this);
                    }
                    if (OnElementModified != null)
                    {
                        this.OnElementModified(this);
                    }
                }
            }
        }
        private string _Name;

        /// <summary>
        /// Gets and sets UserContext object
        /// </summary>
        public object ReferenceTag { get; set; }
        #endregion

        /// <summary>
        /// Dispose current instance.
        /// </summary>
        public void Dispose()
        {
            // Disposing twice throws rather than being ignored.
            if (this._Disposed)
            {
                throw new SymbolsSharingException("SymbolsLinkGroup " + this._ID + " already disposed");
            }
            this._Disposed = true;
            if (OnElementRemoving != null)
            {
                OnElementRemoving(this);
            }
            // The group stays in the manager list; only its ID is released.
            UniqueIDGenerator.ReleaseSymbolsLinkGroupID(this._ID);
        }

        #region Events definition
        /// <summary>
        /// Event raised when the <see cref="Name"/> property value changes.
        /// </summary>
        public event SymbolsLinkGroupEventHandler OnNameChanged;

        /// <summary>
        /// Event raised when the <see cref="Name"/> or <see cref="ID"/> property change.
        /// </summary>
        public event SymbolsLinkGroupEventHandler OnElementModified;

        /// <summary>
        /// Event raised when the <see cref="SymbolsLinkGroup"/> instance is about to be removed.
        /// </summary>
        public event SymbolsLinkGroupEventHandler OnElementRemoving;
        #endregion

        #region Internal indicator
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        internal bool Disposed
        {
            get { return _Disposed; }
        }
        private bool _Disposed = false;
        #endregion

        #region Destructor
        /// <summary>
        /// Provides a safeguard in cas of missing to dispose this instance
        /// </summary>
        ~SymbolsLinkGroup()
        {
            // Throwing from a finalizer ends the process, so a missing dispose is only reported.
            if (!this._Disposed)
            {
                System.Diagnostics.Debug.WriteLine("SymbolsLinkGroup " + this._ID + " not disposed while garbage collected");
            }
        }
        #endregion
    }
}
