using JaldeMex.SymbolSharing.Logging;
using System;
using System.Collections.Generic;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Factory to setup a link within the SymbolSharingEngine.
    /// To get such factory, jou should use <see cref="SymbolsSharingManager.CreatesSharingLinkFactory(FormatVisibility, System.Boolean, System.String, NetworkFilteringList, System.String, System.Boolean, SymbolsFormatAccess)"/>.
    /// </summary>
    public class LinkFactory : IDisposable
    {
        /// <summary>
        /// This enumeration list all the state of the LinkFactory finite state machine.
        /// </summary>
        protected enum MachineStates
        {
            Initial,
            Pending,
            LinkFormatSelected,
            ConnectionConfigurationPending,
            WaitContainerSelection,
            CanOpenLink,
            Terminated
        }

        /// <summary>
        /// Enumeration list the actions that occurs during the link creation.
        /// </summary>
        protected enum MachineTransitions
        {
            /// <summary>
            /// The link container has changed but no other action had been done.
            /// </summary>
            Initialize,
            /// <summary>
            /// The manufacturer filter has changed.
            /// </summary>
            ManufaturerFilterChanged,
            /// <summary>
            /// The connection type has changed type.
            /// </summary>
            ConnectionTypeFilterChanged,
            /// <summary>
            /// The network has changed.
            /// </summary>
            NetworkFilterChanged,
            /// <summary>
            /// The container selection is required (something has changed on the list of possible containers).
            /// </summary>
            NeedToSelectLinkContainer,
            /// <summary>
            /// The link format has been selected.
            /// </summary>
            LinkFormatSelected,
            /// <summary>
            /// A link with the selected parameters is now available.
            /// </summary>
            Linkopened,
            /// <summary>
            /// A symbols container has been selected for the link creation.
            /// </summary>
            ContainerSelected,
            /// <summary>
            /// A connection to the module have been set up.
            /// </summary>
            ConnectionSelected,
            /// <summary>
            /// The link visibility flag have changed.
            /// </summary>
            VisibilityFilterChanged,
            /// <summary>
            /// The format Access as changed.
            /// </summary>
            FormatAccessFilterChanged,
            /// <summary>
            /// The validity of generic formats have changed.
            /// </summary>
            GenericFormatsFilterChanged,
            /// <summary>
            /// The Equipment filter have changed.
            /// </summary>
            EquipmentFilterChanged,
            /// <summary>
            /// an authentication is required for the connection.
            /// </summary>
            ParameterConfigurationRequired,
            /// <summary>
            /// the connection is disabled or disconnected.
            /// </summary>
            ConnectionDisabled
        }

        /// <summary>
        /// The link visibility filter.
        /// </summary>
        [CLSCompliant(false)]
        protected SymbolsFormatAccess _FormatAccessFilter;
        bool _ReadyToAccessSymbols;
        bool _NeedToSelectLinkContainer;
        bool _NeedToDefineConnection;
        IConnectionTo _Connection;
        SymbolsContainerIdentifierList _AvailableSymbolContainer;
        LinkFormatList _SupportedFormats;
        MachineStates _MachineState;
        SymbolsLinkCreator _TmpLink;
        SymbolsContainerIdentifier _SelectedSymbolsContainer;
        LinkFormat _SelectedLinkFormat;
        [CLSCompliant(false)]
        protected FormatVisibility _VisibilityFilter;
        bool _AllowGenericFormats;
        string _ForManufacturer;
        string _ForEquipmentOnly;
        NetworkFilteringList _ForNetworkOnly;
        bool _ForFileLinkOnly;
        bool _ForDynamicLinkOnly;
        List<FileSupportInformation> _FormatSelectionOpenFilters;
        private int _FormatSelectionOpenFilterDefaultIndex = -1;

        bool _Disposed;

        /// <summary>
        /// Factory for internal usage only (use <see cref="SymbolsSharingManager.CreatesSharingLinkFactory(FormatVisibility, System.Boolean, System.String, NetworkFilteringList, System.String, System.Boolean, SymbolsFormatAccess)"/> for external usage).
        /// </summary>
        protected LinkFactory()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - LinkFactory");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }
            _SupportedFormats = new LinkFormatList();
            _AvailableSymbolContainer = new SymbolsContainerIdentifierList();
            _ForNetworkOnly = new NetworkFilteringList();
            _ForFileLinkOnly = true;
            _ForDynamicLinkOnly = false;
            _AllowGenericFormats = false;
            _ForManufacturer = string.Empty;
            _ForEquipmentOnly = string.Empty;
            _FormatAccessFilter = SymbolsFormatAccess.Subscriber;
            _VisibilityFilter = FormatVisibility.Public;
            _SelectedLinkFormat = null;
            _NeedToDefineConnection = false;
            _ReadyToAccessSymbols = false;
            _NeedToSelectLinkContainer = false;
            _MachineState = MachineStates.Initial;
            _Connection = null;
            // These static manager events keep this instance reachable until Dispose unsubscribes
            // them. Any change to the global format list recomputes this factory's formats.
            SymbolsSharingManager.OnAvailableFormatRemoved += OnAvailableFormatRemoved;
            SymbolsSharingManager.OnAvailableFormatAdded += OnAvailableFormatAdded;
            _ForNetworkOnly.OnElementAdded += OnForNetworkOnlyModified;
        }

        /// <summary>
        /// The finalizer logs an error when Dispose was never called. Every factory must be disposed,
        /// including one whose link was already created.
        /// </summary>
        ~LinkFactory()
        {
            // _Disposed is set only by Dispose, so a factory left to the garbage collector always
            // reaches the error.
            if (_Disposed == false)
                LogHelper.Error("A LinkFactory instance is garbaged but has not be Disposed before.");
        }

        /// <summary>
        /// The format list is rebuilt from scratch, whatever the current state is. This happens
        /// even in the Terminated state, but the selected format is not revalidated here.
        /// </summary>
        void OnAvailableFormatRemoved(object Obj, LinkFormat LinkFormat)
        {
            _SupportedFormats.Clear();
            ComputeAvailableFormats();
        }

        void OnAvailableFormatAdded(object Obj, LinkFormat LinkFormat)
        {
            _SupportedFormats.Clear();
            ComputeAvailableFormats();
        }

        /// <summary>
        /// Executes the required action to perform this modification of the Finite State Machine.
        /// </summary>
        /// <param name="TheTransition"></param>
        protected void DoMachineStep(MachineTransitions TheTransition)
        {
            // Transitions not listed for a state are ignored. In the Terminated state, any
            // transition throws through the default branch, so nothing may call DoMachineStep
            // after a link has been created.
            switch (_MachineState)
            {
                // Only Initialize leaves Initial. Filter changes made before it only store values
                // and do not compute anything.
                case MachineStates.Initial: // First state
                    switch (TheTransition)
                    {
                        case MachineTransitions.Initialize:
                            EnterState_Pending();
                            break;
                    }
                    break;

                // No format is selected yet, so a filter change only refreshes the list. There is
                // no temporary link to dispose.
                case MachineStates.Pending: // Second state, link format selection
                    switch (TheTransition)
                    {
                        // Connection and container events can still arrive from a connection the
                        // factory dropped, and they are ignored until a format is chosen.
                        case MachineTransitions.NeedToSelectLinkContainer:
                        case MachineTransitions.Linkopened:
                        case MachineTransitions.ContainerSelected:
                        case MachineTransitions.ConnectionSelected:
                            break; // On ne fait rien.
                        case MachineTransitions.ManufaturerFilterChanged:
                        case MachineTransitions.ConnectionTypeFilterChanged:
                        case MachineTransitions.NetworkFilterChanged:
                        case MachineTransitions.VisibilityFilterChanged:
                        case MachineTransitions.FormatAccessFilterChanged:
                        case MachineTransitions.GenericFormatsFilterChanged:
                        case MachineTransitions.EquipmentFilterChanged:
                            // mise a jour de la liste des formats supporter par cette usine.
                            ComputeAvailableFormats();
                            break;
                        case MachineTransitions.LinkFormatSelected:
                            EnterState_LinkFormatSelected(); // jump in the state for Connection establishment
                            break;
                    }
                    break;

                // From here on, a filter change may remove the selected format. FilterChange then
                // tears everything down and returns to Pending.
                case MachineStates.LinkFormatSelected: // the linkformat have been set up
                    switch (TheTransition)
                    {
                        case MachineTransitions.NeedToSelectLinkContainer:
                        case MachineTransitions.Linkopened:
                        case MachineTransitions.ContainerSelected:
                            break; // We do nothing.
                        case MachineTransitions.ManufaturerFilterChanged:
                        case MachineTransitions.ConnectionTypeFilterChanged:
                        case MachineTransitions.NetworkFilterChanged:
                        case MachineTransitions.VisibilityFilterChanged:
                        case MachineTransitions.FormatAccessFilterChanged:
                        case MachineTransitions.GenericFormatsFilterChanged:
                        case MachineTransitions.EquipmentFilterChanged:
                            ComputeAvailableFormats();
                            FilterChange();
                            break;
                        case MachineTransitions.ConnectionSelected: // Connection is ready
                            EnterState_WaitContainerSelection();
                            break;
                        // A repeated selection rebuilds the temporary link and the connection for
                        // the current format.
                        case MachineTransitions.LinkFormatSelected: // can occurs only if spurious call from user after a SelectLinkFormat call
                            EnterState_LinkFormatSelected();
                            break;
                        // The connection asked for authentication before it connected, so the user
                        // has to fill in its parameters.
                        case MachineTransitions.ParameterConfigurationRequired:
                            EnterState_ConnectionConfigurationPending();
                            break;
                    }
                    break;

                // The machine waits for WaitForConnected to report Connected. A format reselection
                // rebuilds the temporary link and the connection for the new format.
                case MachineStates.ConnectionConfigurationPending: // We wait that the connection have been done - an authentication may be necessary
                    switch (TheTransition)
                    {
                        case MachineTransitions.NeedToSelectLinkContainer:
                        case MachineTransitions.Linkopened:
                        case MachineTransitions.ContainerSelected:
                            break; // We do nothing.
                        case MachineTransitions.LinkFormatSelected:
                            EnterState_LinkFormatSelected();
                            break;
                        case MachineTransitions.ManufaturerFilterChanged:
                        case MachineTransitions.ConnectionTypeFilterChanged:
                        case MachineTransitions.NetworkFilterChanged:
                        case MachineTransitions.VisibilityFilterChanged:
                        case MachineTransitions.FormatAccessFilterChanged:
                        case MachineTransitions.GenericFormatsFilterChanged:
                        case MachineTransitions.EquipmentFilterChanged:
                            ComputeAvailableFormats();
                            FilterChange();
                            break;
                        case MachineTransitions.ConnectionSelected:
                            EnterState_WaitContainerSelection();
                            break;
                    }
                    break;

                case MachineStates.WaitContainerSelection: // we wait that the symbols container is selected
                    switch (TheTransition)
                    {
                        case MachineTransitions.NeedToSelectLinkContainer:
                        case MachineTransitions.Linkopened:
                            break; // We do nothing.
                        case MachineTransitions.ManufaturerFilterChanged:
                        case MachineTransitions.ConnectionTypeFilterChanged:
                        case MachineTransitions.NetworkFilterChanged:
                        case MachineTransitions.VisibilityFilterChanged:
                        case MachineTransitions.FormatAccessFilterChanged:
                        case MachineTransitions.GenericFormatsFilterChanged:
                        case MachineTransitions.EquipmentFilterChanged:
                            ComputeAvailableFormats();
                            FilterChange();
                            break;
                        // The container picked by SelectSymbolsContainer is pushed into the
                        // temporary link before the link can be opened.
                        case MachineTransitions.ContainerSelected:
                            _TmpLink.SourceSymbolContainer = _SelectedSymbolsContainer;
                            EnterState_CanOpenLink();
                            break;
                        // A fresh Connected status recomputes the containers, so a previous
                        // selection may be kept, cleared or replaced.
                        case MachineTransitions.ConnectionSelected:
                            EnterState_WaitContainerSelection();
                            break;
                        case MachineTransitions.LinkFormatSelected:
                            EnterState_LinkFormatSelected();
                            break;
                    }
                    break;

                // The link is ready, but any further event can still send the machine back to an
                // earlier state until a Create call terminates it.
                case MachineStates.CanOpenLink:
                    switch (TheTransition)
                    {
                        case MachineTransitions.NeedToSelectLinkContainer:
                            break; // we do nothing
                        case MachineTransitions.ManufaturerFilterChanged:
                        case MachineTransitions.ConnectionTypeFilterChanged:
                        case MachineTransitions.NetworkFilterChanged:
                        case MachineTransitions.VisibilityFilterChanged:
                        case MachineTransitions.FormatAccessFilterChanged:
                        case MachineTransitions.GenericFormatsFilterChanged:
                        case MachineTransitions.EquipmentFilterChanged:
                            ComputeAvailableFormats();
                            FilterChange();
                            break;
                        case MachineTransitions.LinkFormatSelected:
                            EnterState_LinkFormatSelected();
                            break;
                        case MachineTransitions.ConnectionSelected:
                            EnterState_WaitContainerSelection();
                            break;
                        // A disconnect or an error after the link became ready sends the user back
                        // to configure the connection. ReadyToAccessSymbols goes back to false.
                        case MachineTransitions.ConnectionDisabled:
                            EnterState_ConnectionConfigurationPending();
                            break;
                        case MachineTransitions.ContainerSelected:
                            _TmpLink.SourceSymbolContainer = _SelectedSymbolsContainer;
                            EnterState_CanOpenLink();
                            break;
                        case MachineTransitions.ParameterConfigurationRequired:
                            EnterState_ConnectionConfigurationPending();
                            break;
                        // Terminated is set directly because no entry work remains. The Create
                        // methods have already checked for CanOpenLink.
                        case MachineTransitions.Linkopened:
                            _MachineState = MachineStates.Terminated;
                            break;
                    }
                    break;

                default:
                    throw new NotImplementedException("State added but not implemented");
            }
        }

        /// <summary>
        /// Enter the given state.
        /// </summary>
        void EnterState_Pending()
        {
            _MachineState = MachineStates.Pending;
            ComputeAvailableFormats();
        }

        /// <summary>
        /// Enter the given state.
        /// </summary>
        void EnterState_LinkFormatSelected()
        {
            if (CreatesTemporaryLink())
            {
                CreatesConnection();
                _MachineState = MachineStates.LinkFormatSelected;
            }
            else
            {
                // The setter raises OnSelectedFormatChanged when it is given null, so listeners
                // see the rejected selection vanish.
                SelectedLinkFormat = null;
                EnterState_Pending();
            }
        }

        /// <summary>
        /// Enter the given state.
        /// </summary>
        void EnterState_WaitContainerSelection()
        {
            if (_FormatAccessFilter == SymbolsFormatAccess.Subscriber)
            {
                ComputeAvailableSymbolsContainer();
                if (_AvailableSymbolContainer.Count > 1)
                {
                    _MachineState = MachineStates.WaitContainerSelection;
                    // Ready is lowered before NeedToSelect is raised, so listeners never see both
                    // flags true at once.
                    ReadyToAccessSymbols = false;
                    NeedToSelectLinkContainer = true;
                }
                else
                {
                    NeedToSelectLinkContainer = false;
                    EnterState_CanOpenLink();
                }
            }
            else
            {
                EnterState_CanOpenLink();
            }
        }

        /// <summary>
        /// Enter the given state.
        /// </summary>
        void EnterState_CanOpenLink()
        {
            _MachineState = MachineStates.CanOpenLink;
            NeedToDefineConnection = false;
            NeedToSelectLinkContainer = false;
            ReadyToAccessSymbols = true;
        }

        /// <summary>
        /// Enter the given state.
        /// </summary>
        void EnterState_ConnectionConfigurationPending()
        {
            _MachineState = MachineStates.ConnectionConfigurationPending;
            NeedToDefineConnection = true;
            ReadyToAccessSymbols = false;
            NeedToSelectLinkContainer = false;
        }

        /// <summary>
        /// Get a value indicating wether or not there is at least one <see cref="LinkFormat"/> that support file connection.
        /// </summary>
        public bool SupportFileConnections
        {
            get
            {
                foreach (LinkFormat LinkFormat in _SupportedFormats)
                {
                    if (LinkFormat.SupportsFileConnection)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Get a value indicating wether or not there is at least one <see cref="LinkFormat"/> that support dynamic connection.
        /// </summary>
        public bool SupportDynamicConnections
        {
            get
            {
                foreach (LinkFormat LinkFormat in _SupportedFormats)
                {
                    if (LinkFormat.SupportsDynamicConnection)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Get a value inficating that the link is ready to create data.
        /// </summary>
        public bool ReadyToAccessSymbols
        {
            get
            {
                return _ReadyToAccessSymbols;
            }
            // The change event fires only on a real change, and it passes the temporary link as
            // its argument. That argument may be null.
            private set
            {
                if (_ReadyToAccessSymbols != value)
                {
                    _ReadyToAccessSymbols = value;
                    if (OnReadyToAccessSymbolsChanged != null)
                        OnReadyToAccessSymbolsChanged(this, _TmpLink);
                }
            }
        }

        /// <summary>
        /// Get a value indicating that this factory requests a container selection.
        /// </summary>
        public bool NeedToSelectLinkContainer
        {
            get
            {
                return _NeedToSelectLinkContainer;
            }
            private set
            {
                if (_NeedToSelectLinkContainer != value)
                {
                    _NeedToSelectLinkContainer = value;
                    if (OnNeedToSelectLinkContainerChanged != null)
                        OnNeedToSelectLinkContainerChanged(this, _TmpLink);
                }
            }
        }

        /// <summary>
        /// Get a value indicating that this factory requests a new connection to be defined.
        /// </summary>
        public bool NeedToDefineConnection
        {
            get
            {
                return _NeedToDefineConnection;
            }
            private set
            {
                if (_NeedToDefineConnection != value)
                {
                    _NeedToDefineConnection = value;
                    if (OnNeedToDefineConnectionChanged != null)
                        OnNeedToDefineConnectionChanged(this, _TmpLink);
                }
            }
        }

        /// <summary>
        /// Get a value indicating the index of the default filter in the <see cref="FormatSelectionOpenFilters"/>.
        /// If no default found, -1.
        /// </summary>
        public int FormatSelectionOpenFilterDefaultIndex
        { get { return _FormatSelectionOpenFilterDefaultIndex; } }

        /// <summary>
        /// Select a new <see cref="LinkFormat"/> for this link. Important to call this member when <see cref="NeedToSelectLinkContainer"/> is true.
        /// Definitely set up the way the module will be managed by the Engine.
        /// </summary>
        public LinkFormat SelectedLinkFormat
        {
            get
            {
                return _SelectedLinkFormat;
            }
            // Null always clears the selection and notifies. A format outside SupportedFormats
            // clears the selection and then throws.
            private set
            {
                if (value == null)
                {
                    _SelectedLinkFormat = null;
                    if (OnSelectedFormatChanged != null)
                        OnSelectedFormatChanged(this, null);
                }
                else
                {
                    if (SupportedFormats.Contains(value))
                    {
                        // The machine steps before the change event is raised, so listeners
                        // already see the new state.
                        if (_SelectedLinkFormat != value)
                        {
                            _SelectedLinkFormat = value;
                            DoMachineStep(MachineTransitions.LinkFormatSelected);
                            if (OnSelectedFormatChanged != null)
                                OnSelectedFormatChanged(this, null);
                        }
                    }
                    else
                    {
                        _SelectedLinkFormat = null;
                        throw new ArgumentException("SelectedLinkFormat must be a SupportedFormats.");
                    }
                }
            }
        }

        /// <summary>
        /// Get the current connection to the module. This property allows to setup the connection by using directly appropriate members.
        /// Until all the managment in the connection hasn't been resolved, StatusChange wil be raised.
        /// </summary>
        public IConnectionTo Connection
        {
            get
            {
                return _Connection;
            }
        }

        /// <summary>
        /// Get the list of all Open format filter for file open/save dialogs.
        /// Warning : This property is valid when <see cref="SupportFileConnections"/> is true only.
        /// </summary>
        public List<FileSupportInformation> FormatSelectionOpenFilters
        {
            // The getter rebuilds the list only after something has reset it to null. Otherwise it
            // returns the cached list.
            get
            {
                CalculateFormatSelectionOpenFilters();
                return _FormatSelectionOpenFilters;
            }
        }

        /// <summary>
        /// Get a list of current available symbol containers within the module. For the moment <see cref="ReadyToAccessSymbols"/> have to be true to get
        /// a valid list.
        /// </summary>
        public SymbolsContainerIdentifierList AvailableSymbolContainer
        {
            get
            {
                return _AvailableSymbolContainer;
            }
        }

        /// <summary>
        /// Get the list of supported formats list according to the various filtering policy.
        /// </summary>
        public LinkFormatList SupportedFormats
        {
            get
            {
                return _SupportedFormats;
            }
        }

        /// <summary>
        /// Get the current selected symbols container.
        /// </summary>
        public SymbolsContainerIdentifier SelectedSymbolsContainer
        {
            get
            {
                return _SelectedSymbolsContainer;
            }
        }

        /// <summary>
        /// Select a new <see cref="LinkFormat"/> for this link. Important to call this member when <see cref="NeedToSelectLinkContainer"/> is true.
        /// This function definitly set up the format and default container to read or write within the module.
        /// <param name="FilterIndex">index of filter in <see cref="FormatSelectionOpenFilters"/> to be set as current selection link and the merged <see cref="FormatSelectionOpenFilters"/> regenerated to only this selection</param>
        /// <returns>True is successful, false otherwise.</returns>
        /// </summary>
        public bool SelectLinkFormat(int FilterIndex)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - SelectLinkFormat");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            // The index refers to the current _FormatSelectionOpenFilters. If no selection or
            // recompute has reset the list since it was last read, it is not recomputed here, and
            // the call throws when the list is null.
            if (FilterIndex >= 0 && FilterIndex < _FormatSelectionOpenFilters.Count)
            {
                var MyLinkFormat = _FormatSelectionOpenFilters[FilterIndex].Owner;
                // The field is set directly, without the SupportedFormats check made by the
                // property setter, and OnSelectedFormatChanged is not raised.
                if (_SelectedLinkFormat != MyLinkFormat)
                {
                    _SelectedLinkFormat = MyLinkFormat;
                    _SelectedSymbolsContainer = null;
                    DoMachineStep(MachineTransitions.LinkFormatSelected);
                }

                //update list _FormatSelectionOpenFilters to only have the selected one
                int index = 1;
                // Resetting to null forces a rebuild. With a format selected, the rebuilt list
                // holds only that format's filters.
                _FormatSelectionOpenFilters = null;
                CalculateFormatSelectionOpenFilters();
                foreach (FileSupportInformation fsi in _FormatSelectionOpenFilters)
                {
                    if (fsi.Owner == _SelectedLinkFormat)
                    {
                        _FormatSelectionOpenFilterDefaultIndex = index;
                        break;
                    }
                    index++;
                }

            }
            else
                throw new System.ArgumentOutOfRangeException();

            return _SelectedLinkFormat != null;
        }

        /// <summary>
        /// Select a new <see cref="LinkFormat"/> for this link. Important to call this member when <see cref="NeedToSelectLinkContainer"/> is true.
        /// This function definitly set up the format and default container to read or write within the module.
        /// <param name="FormatID"> The <see cref="LinkFormat.FormatDescriptionID"/> of read the filed <see cref="LinkFormat.PluginDescription"/>.</param>
        /// <returns>True is successful, false otherwise.</returns>
        /// </summary>
        public bool SelectLinkFormat(string FormatID)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - SelectLinkFormat");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            // A blank ID undoes the selection and, past the Initial state, drops the temporary
            // link and the connection. Initialize has an effect only in the Initial state.
            if (string.IsNullOrWhiteSpace(FormatID))
            {
                SelectedLinkFormat = null;
                if (_MachineState != MachineStates.Initial && _MachineState != MachineStates.Terminated)
                    FilterChange();
                _FormatSelectionOpenFilterDefaultIndex = -1;
                DoMachineStep(MachineTransitions.Initialize);
                return false;
            }

            // An unknown ID leaves the current selection unchanged and makes the method return
            // false.
            var MyLinkFormat = _SupportedFormats.GetByID(FormatID);
            if (MyLinkFormat != null)
            {
                if (_SelectedLinkFormat != MyLinkFormat)
                {
                    // This goes through the property setter, so the state machine runs and the
                    // change event fires before the container and filter defaults below are reset.
                    SelectedLinkFormat = MyLinkFormat;
                    _SelectedSymbolsContainer = null;//No default container when changing link format
                    _FormatSelectionOpenFilterDefaultIndex = -1;

                    //set default open file filter for new link format
                    int index = 1;
                    _FormatSelectionOpenFilters = null;
                    CalculateFormatSelectionOpenFilters();
                    foreach (FileSupportInformation fsi in _FormatSelectionOpenFilters)
                    {
                        if (fsi.Owner == _SelectedLinkFormat)
                        {
                            _FormatSelectionOpenFilterDefaultIndex = index;
                            break;
                        }
                        index++;
                    }
                }
            }

            return MyLinkFormat != null && _SelectedLinkFormat != null;
        }

        /// <summary>
        /// Select the working container for this link. Important to call this member when <see cref="NeedToSelectLinkContainer"/> is true.
        /// </summary>
        /// <param name="TheContainer"></param>
        public void SelectSymbolsContainer(SymbolsContainerIdentifier TheContainer)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - SelectSymbolsContainer");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            // A container that is not in the current list is silently ignored, so
            // NeedToSelectLinkContainer stays true.
            if (_AvailableSymbolContainer.Contains(TheContainer))
            {
                _SelectedSymbolsContainer = TheContainer;
                NeedToSelectLinkContainer = false;
                DoMachineStep(MachineTransitions.ContainerSelected);
            }
        }

        /// <summary>
        /// Create and return the new link. This may return null.
        /// By default the symbol sharing engine runs is background mode so readen symbols will be cached you will not have to worry about it.
        /// If you wan to contol live access to symbols values use other <see cref="SymbolsLinkUpdateMode"/>
        /// </summary>
        /// <param name="TheGroup">the group that will own this link.</param>
        /// <param name="UserReference">a reference that you can attached to the created link for any purpose (optional)</param>
        /// <returns>The <see cref="ISymbolsLink"/> instance (may be null if creation is not possible).
        /// This instance belong to the <see cref="SymbolsSharingManager"/> class. So, you will not get the ownership to dispose it.
        /// This will occurs automatcally when you'll control the Dispose of the symbols group.</returns>
        /// <remarks>Use <see cref="TemporaryLink"/> class instead to bypass this limitation.</remarks>
        public ISymbolsLink CreatesTheLink(SymbolsLinkGroup TheGroup, object UserReference)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - CreatesTheLink");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            // A null group passes this check. It is then handed on to the link constructor and to
            // the manager as it is.
            if (TheGroup != null && TheGroup.Disposed == true)
                throw new SymbolsSharingException("Can't Create a link for a disposed SymbolsLinkGroup : " + TheGroup.ID);

            return CreatesTheLink(TheGroup, SymbolsSharingManager.DefaultLinkUpdateMode, UserReference);
        }

        /// <summary>
        /// Create and return the new link. This may return null.
        /// Allocated link will be automatically disposed when <see cref="SymbolsSharingManager.RemoveLinkGroup(SymbolsLinkGroup)"/> is call with
        /// the passed group <paramref name="TheGroup"/>
        /// </summary>
        /// <param name="TheGroup">the group that will own this link.</param>
        /// <param name="WithUpdateMode">the link automatic update mode.</param>
        /// <param name="UserReference">a reference that you can attached to the created link for any purpose (optional)</param>
        /// <returns>The <see cref="ISymbolsLink"/> instance (may be null if creation is not possible).
        /// This instance belong to the <see cref="SymbolsSharingManager"/> class. So, you will not get the ownership to dispose it.
        /// This will occurs automatcally when you'll control the Dispose of the symbols group.</returns>
        /// <remarks>Use <see cref="TemporaryLink"/> class instead to bypass this limitation.</remarks>
        public ISymbolsLink CreatesTheLink(SymbolsLinkGroup TheGroup, SymbolsLinkUpdateMode WithUpdateMode, object UserReference)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - CreatesTheLink");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            if (TheGroup != null && TheGroup.Disposed == true)
                throw new SymbolsSharingException("Can't Create a link for a disposed SymbolsLinkGroup : " + TheGroup.ID);

            if (_MachineState == MachineStates.CanOpenLink)
            {
                // The step runs before the link is built, so the machine is already Terminated.
                // From then on the ForManufacturer, ForEquipmentOnly and ForNetworkOnly setters
                // throw, and Dispose only detaches instead of disposing the connection.
                DoMachineStep(MachineTransitions.Linkopened);
                var TheLink = new InternalSymbolsLink(null, TheGroup, _TmpLink.Format, _FormatAccessFilter == SymbolsFormatAccess.Publisher, false);
                (_Connection as ConnectionBase).ClearAllAttachedEvents();
                // The connection and the container move into TheLink before _TmpLink is disposed.
                // After that, _TmpLink.Dispose must not tear down anything the new link now owns.
                TheLink.TransfertFromFactoryTmpLink(_TmpLink);
                TheLink.UpdateMode = WithUpdateMode;
                // Disposing a link is allowed only while this manager flag is raised. It is
                // lowered again right away so that other code cannot dispose links.
                SymbolsSharingManager.AllowLinkDispose = true;
                _TmpLink.Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
                _TmpLink = null;
                if (UserReference != null)
                    TheLink.ReferenceTag = UserReference;
                // The handlers are detached but the connection is not disposed, because it now
                // belongs to TheLink. _Connection is nulled so that a later Dispose of this
                // factory does not touch it.
                DetachFromConnection();
                _Connection = null;
                // The factory stops reacting to network filter edits once the link exists, since
                // any step in the Terminated state would hit the default branch and throw.
                _ForNetworkOnly.OnElementAdded -= OnForNetworkOnlyModified;
                // The manager takes ownership of the link. The caller must not dispose it, because
                // disposing the group releases it.
                return SymbolsSharingManager.AddNewLink(TheLink);
            }
            else
                return null;
        }

        /// <summary>
        /// Create and return the new <see cref="TemporaryLink"/> class instance. This may return null.
        /// </summary>
        /// <returns>The <see cref="ISymbolsLink"/> instance (may be null if creation is not possible).</returns>
        public ISymbolsLink CreatesAsTemporaryLink()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - CreatesAsTemporaryLink");
                throw new System.InvalidOperationException(" Not Supposed to Debug that code");
            }

            if (_MachineState == MachineStates.CanOpenLink)
            {
                // This follows the same hand-over order as CreatesTheLink, but the resulting
                // TemporaryLink is not registered with the manager and belongs to the caller.
                DoMachineStep(MachineTransitions.Linkopened);
                var TheLink = new TemporaryLink(_TmpLink.Format, _FormatAccessFilter == SymbolsFormatAccess.Publisher);
                (_Connection as ConnectionBase).ClearAllAttachedEvents();
                TheLink.TransfertFromFactoryTmpLink(_TmpLink);
                // A temporary link has no automatic update. For a subscriber the content is read
                // once below, right after the hand-over.
                TheLink.UpdateMode = SymbolsLinkUpdateMode.None;
                if (_TmpLink != null)
                {
                    SymbolsSharingManager.AllowLinkDispose = true;
                    _TmpLink.Dispose();
                    SymbolsSharingManager.AllowLinkDispose = false;
                }
                _TmpLink = null;
                DetachFromConnection();
                _Connection = null;
                _ForNetworkOnly.OnElementAdded -= OnForNetworkOnlyModified;
                // A subscriber reads its symbols immediately so the returned link already holds
                // data. A publisher is left empty for the caller to fill.
                if ((TheLink.Connection != null) && (TheLink.IsPublisher == false)) // automatically read symbols if subscriber.
                    TheLink.GetContent();
                return TheLink;
            }
            else
                return null;
        }

        /// <summary>
        /// Dispose the properly this instance of <see cref="LinkFactory"/>.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose throws, so the caller must call it exactly once.
            if (_Disposed)
            {
                throw new SymbolsSharingException("LinkFactory instance already disposed.");
            }

            _Disposed = true;

            SymbolsSharingManager.OnAvailableFormatRemoved -= OnAvailableFormatRemoved;
            SymbolsSharingManager.OnAvailableFormatAdded -= OnAvailableFormatAdded;
            // Raised for the whole teardown so that every _TmpLink.Dispose below is allowed. It is
            // lowered as the last step.
            SymbolsSharingManager.AllowLinkDispose = true;
            // Before Terminated, the factory still owns the connection and the temporary link, so
            // both are disposed. After Terminated, they belong to the created link, and only this
            // factory's handlers are removed.
            if (_MachineState != MachineStates.Terminated)
            {
                DisposeConnection();
                if (_TmpLink != null)
                {
                    _TmpLink.Dispose();
                    _TmpLink = null;
                }
            }
            else
                DetachFromConnection();
            if (_FormatSelectionOpenFilters != null)
                _FormatSelectionOpenFilters.Clear();
            _FormatSelectionOpenFilters = null;
            _ForNetworkOnly.OnElementAdded -= OnForNetworkOnlyModified;
            _ForNetworkOnly.Clear();
            _ForNetworkOnly = null;
            if (_TmpLink != null)
                _TmpLink.Dispose();
            _TmpLink = null;
            _Connection = null;
            _SupportedFormats.Clear();
            _SupportedFormats = null;
            _SelectedLinkFormat = null;
            _SelectedSymbolsContainer = null;
            _AvailableSymbolContainer.Clear();
            _AvailableSymbolContainer = null;
            SymbolsSharingManager.AllowLinkDispose = false;
        }

        /// <summary>
        /// Creates the temporary link for the selected <see cref="LinkFormat"/>, disposing the previous one.
        /// </summary>
        /// <returns>True if the temporary link and its module are available, false otherwise.</returns>
        bool CreatesTemporaryLink()
        {
            // Returns false with no format selected, so EnterState_LinkFormatSelected falls back
            // to Pending.
            if (_SelectedLinkFormat == null)
                return false;

            try
            {
                // Any previous temporary link is disposed before it is replaced, so only one
                // exists per factory.
                if (_TmpLink != null)
                {
                    SymbolsSharingManager.AllowLinkDispose = true;
                    _TmpLink.Dispose();
                    SymbolsSharingManager.AllowLinkDispose = false;
                }
                _TmpLink = SymbolsLinkCreator.CreatesLink(_SelectedLinkFormat);
                // A link without a module counts as a failure, because CreatesConnection and the
                // container refresh both need the module.
                return (_TmpLink != null) && (_TmpLink.AssociatedModule != null);
            }
            catch (Exception)
            {
                // When creation fails, the partial link is disposed, but the field keeps referring
                // to it until the next creation or Dispose.
                if (_TmpLink != null)
                {
                    SymbolsSharingManager.AllowLinkDispose = true;
                    _TmpLink.Dispose();
                    SymbolsSharingManager.AllowLinkDispose = false;
                }
                return false;
            }
        }

        void CreatesConnection()
        {
            // The old connection is detached and disposed before the module is asked for a new one
            // for the current access mode.
            DisposeConnection();
            _Connection = _TmpLink.AssociatedModule.CreatesNewConnection(_FormatAccessFilter);
            if (_TmpLink.Connection != null)
                _TmpLink.Connection.Dispose();
            _TmpLink.Connection = _Connection;
            // Raised even when the module returns no connection. The user is always asked to set
            // the connection up after a format selection.
            NeedToDefineConnection = true;
            if (_Connection != null)
            {
                // A system error is reported to the manager but does not stop the handlers from
                // being attached. A later status change can still recover the connection.
                if (_Connection.Status == ConnectionStatus.ConnectionSystemError)
                    SymbolsSharingManager.OnModuleError(null, ErrorCodes.InvalideModuleConnection, "Connection System Error for format: " + _SelectedLinkFormat.ModuleDescription?.ToString());

                // Each handler attached here must also be removed in DetachFromConnection. A
                // handler left attached would step this factory's machine from a connection it no
                // longer owns.
                _Connection.OnIdentifierNameChanged += OnConnectionIdentifierNameChanged;

                _Connection.AuthenticationRequested += OnConnectionAuthenticationRequested;

                _Connection.RequireParameterConfiguration += OnRequireParameterConfigurationChanged;
                _Connection.OnStatusChange += WaitForConnected;
                _Connection.Parameters.OnConnectionParametersListChanged += Parameters_OnConnectionParametersListChanged;
                _Connection.Parameters.OnConnectionParameterValueChanged += Parameters_OnConnectionParameterValueChanged;
            }
        }

        private void DetachFromConnection()
        {
            if (_Connection != null)
            {
                _Connection.OnIdentifierNameChanged -= OnConnectionIdentifierNameChanged;

                _Connection.AuthenticationRequested -= OnConnectionAuthenticationRequested;

                _Connection.RequireParameterConfiguration -= OnRequireParameterConfigurationChanged;
                _Connection.OnStatusChange -= WaitForConnected;
                _Connection.Parameters.OnConnectionParametersListChanged -= Parameters_OnConnectionParametersListChanged;
                _Connection.Parameters.OnConnectionParameterValueChanged -= Parameters_OnConnectionParameterValueChanged;
            }
        }

        void DisposeConnection()
        {
            if (_Connection != null)
            {
                DetachFromConnection();
                if (_TmpLink != null)
                    _TmpLink.Connection = null;
                _Connection.Dispose();
            }
        }

        private void OnConnectionAuthenticationRequested(IConnectionTo TheConnection)
        {
        }

        private void OnRequireParameterConfigurationChanged(IConnectionTo TheConnection)
        {
        }

        /// <summary>
        /// A change of identifier name triggers a connection attempt right away. The result then
        /// arrives through WaitForConnected.
        /// </summary>
        private void OnConnectionIdentifierNameChanged(IConnectionTo TheConnection)
        {
            if (TheConnection != _Connection)
                throw new SymbolsSharingException("LinkFactory : Bad Connection usage!");
            _Connection.Connect();
        }

        private void Parameters_OnConnectionParametersListChanged(ConnectionParameter Sender)
        {
        }

        private void Parameters_OnConnectionParameterValueChanged(ConnectionParameter Sender)
        {
        }

        /// <summary>
        /// The status is read from _Connection, not from the argument, so only the factory's
        /// current connection drives the machine.
        /// </summary>
        private void WaitForConnected(IConnectionTo TheConnection)
        {
            switch (_Connection.Status)
            {
                case ConnectionStatus.Connected:
                    DoMachineStep(MachineTransitions.ConnectionSelected);
                    break;
                case ConnectionStatus.NotConfigured:
                case ConnectionStatus.Disconnected:
                case ConnectionStatus.ConnectionSystemError:
                case ConnectionStatus.BadFormat:
                case ConnectionStatus.ConnectionError:
                    DoMachineStep(MachineTransitions.ConnectionDisabled);
                    break;
                case ConnectionStatus.AuthenticationRequested:
                    DoMachineStep(MachineTransitions.ParameterConfigurationRequired);
                    break;
                // Connecting is transient, and the machine waits for the next status change.
                case ConnectionStatus.Connecting:
                    break;
                // Every ConnectionStatus value must be mapped here; a new value throws.
                default:
                    throw new NotImplementedException("New IConnectionTo state not implemented");
            }
        }

        /// <summary>
        /// Only additions to the network list trigger a recompute. Removals do not refilter the
        /// formats.
        /// </summary>
        private void OnForNetworkOnlyModified(EventedList<SymbolsContainerIdentifier> TheList,
            SymbolsContainerIdentifier TheElement)
        {
            DoMachineStep(MachineTransitions.NetworkFilterChanged);
        }

        /// <summary>
        /// Get a value indicating which container can be selected right now after the valid connection have been set up.
        /// </summary>
        private void ComputeAvailableSymbolsContainer()
        {
            var OldSelectedContainer = _SelectedSymbolsContainer;
            RefreshAvailableSymbolsContainer();
            SetSelectedSymbolsContainer();
            // The change event fires only when the selected reference actually changes. With
            // several containers and the old name still present, the old object is kept.
            if (OldSelectedContainer != _SelectedSymbolsContainer)
            {
                if (OnSelectedSymbolsContainerChanged != null)
                    OnSelectedSymbolsContainerChanged(this, null);
            }
        }

        void SetSelectedSymbolsContainer()
        {
            // An empty list clears the selection. A single container is chosen automatically and
            // written to the temporary link.
            if (_AvailableSymbolContainer.Count == 0)
            {
                _SelectedSymbolsContainer = null;
                _TmpLink.SourceSymbolContainer = null;
            }
            else if (_AvailableSymbolContainer.Count == 1)
            {
                _SelectedSymbolsContainer = _AvailableSymbolContainer[0];
                _TmpLink.SourceSymbolContainer = _AvailableSymbolContainer[0];
            }
            else if (_SelectedSymbolsContainer != null)
            {
                bool OldSelectionFound = false;
                // With several containers, a previous choice survives when a container with the
                // same Name still exists. The kept object is the old instance, not the one from
                // the new list.
                foreach (var SymbolsContainer in _AvailableSymbolContainer)
                {
                    if (SymbolsContainer.Name == _SelectedSymbolsContainer.Name)
                    {
                        OldSelectionFound = true;
                        break;
                    }
                }
                if (OldSelectionFound == false)
                {
                    _SelectedSymbolsContainer = null;
                }
            }
        }

        /// <summary>
        /// Update the list of containers.
        /// </summary>
        private void RefreshAvailableSymbolsContainer()
        {
            // Needs a live temporary link with a module. This is called only from
            // EnterState_WaitContainerSelection, which is reached after a successful
            // CreatesTemporaryLink.
            _AvailableSymbolContainer.CloneFrom(_TmpLink.AssociatedModule.GetSymbolsContainerInformation());
        }

        /// <summary>
        /// Export open format filter in a special list
        /// if a format is selected, only open filters of the selected format will be exported
        /// if no format is selected, all open filters from all supported formats,
        /// will be exported in this list
        /// + this list will have
        /// a default selected format for the default open
        /// Warning : This routine is valid when <see cref="SupportFileConnections"/> is true only.
        /// </summary>
        void CalculateFormatSelectionOpenFilters()
        {
            if (_FormatSelectionOpenFilters == null)
            {
                _FormatSelectionOpenFilters = new List<FileSupportInformation>();
                _FormatSelectionOpenFilterDefaultIndex = -1;
                // With a selected format, the default index is 0 when that format has any filters,
                // and -1 otherwise.
                if (_SelectedLinkFormat != null)
                {
                    if (_SelectedLinkFormat.ListOfFileSupportInformation != null)
                    {
                        _FormatSelectionOpenFilters.AddRange(_SelectedLinkFormat.ListOfFileSupportInformation);
                    }
                    if (_FormatSelectionOpenFilters.Count > 0)
                        _FormatSelectionOpenFilterDefaultIndex = 0;
                }
                else
                {
                    // _SelectedLinkFormat is null in this branch, so the comparison never matches
                    // and the default index stays -1.
                    foreach (LinkFormat LinkFormat in _SupportedFormats)
                    {
                        if (LinkFormat.ListOfFileSupportInformation != null)
                        {
                            _FormatSelectionOpenFilters.AddRange(LinkFormat.ListOfFileSupportInformation);
                            if (LinkFormat == _SelectedLinkFormat)
                                _FormatSelectionOpenFilterDefaultIndex = _FormatSelectionOpenFilters.Count - 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a value calculating the available format depending of the used filter.
        /// </summary>
        void ComputeAvailableFormats()
        {
            // Clearing the cached open filters forces FormatSelectionOpenFilters to rebuild from
            // the new list. The event passes null as sender, not this factory.
            _SupportedFormats.Clear();
            _FormatSelectionOpenFilters = null;
            foreach (LinkFormat LinkFormat in SymbolsSharingManager.ListOfSupportedFormat)
            {
                // Lower visibility values pass. For example, the Public filter accepts only
                // formats whose visibility is at most Public.
                if ((LinkFormat.Visibility <= _VisibilityFilter) &&
                    IsPassingManufacturerFilter(LinkFormat) &&
                    IsPassingEquipmentFilter(LinkFormat) &&
                    IsPassingNetworkFilter(LinkFormat) &&
                    IsPassingConnectionTypeFilter(LinkFormat) &&
                    IsPassingFormatAccessFilter(LinkFormat))
                {
                    _SupportedFormats.Add(LinkFormat);
                }
            }

            if (OnSupportedFormatsChanged != null)
                OnSupportedFormatsChanged(null, null);
        }

        private bool IsPassingFormatAccessFilter(LinkFormat TheFormat)
        {
            // An exact match always passes. A SubscriberPublisher format also passes a Subscriber
            // filter or a Publisher filter.
            return TheFormat.FormatAccess == _FormatAccessFilter ||
                   ((_FormatAccessFilter == SymbolsFormatAccess.Subscriber ||
                     _FormatAccessFilter == SymbolsFormatAccess.Publisher) &&
                    TheFormat.FormatAccess == SymbolsFormatAccess.SubscriberPublisher);
        }

        private bool IsPassingConnectionTypeFilter(LinkFormat TheFormat)
        {
            bool Result = false;

            // The file filter takes precedence over the dynamic filter, and with both off, every
            // format passes. The setters keep the two flags from being true together.
            if (_ForFileLinkOnly)
                Result = TheFormat.SupportsFileConnection;
            else if (_ForDynamicLinkOnly)
                Result = TheFormat.SupportsDynamicConnection;
            else
                Result = true;

            return Result;
        }

        private bool IsPassingNetworkFilter(LinkFormat TheFormat)
        {
            // An empty network list disables the filter. Otherwise a format needs an alias for at
            // least one of the listed names.
            if (ForNetworkOnly.Count == 0) return true;

            foreach (var SymbolContainer in ForNetworkOnly)
            {
                if (TheFormat.NetworkAliasList.ContainsKey(SymbolContainer.Name) == true)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsPassingEquipmentFilter(LinkFormat TheFormat)
        {
            if (string.IsNullOrEmpty(_ForEquipmentOnly)) return true;

            // A format without equipment filters is treated as generic, and it passes only when
            // AllowGenericFormats is set.
            if ((TheFormat.EquipmentFiltersList == null) ||
                TheFormat.EquipmentFiltersList.Count == 0)
            {
                return _AllowGenericFormats;
            }

            return TheFormat.EquipmentFiltersList.ContainsKey(_ForEquipmentOnly);
        }

        private bool IsPassingManufacturerFilter(LinkFormat TheFormat)
        {
            // An empty manufacturer filter disables the check. Otherwise only an exact match
            // passes, or "Generic" when generic formats are allowed.
            if (string.IsNullOrEmpty(ForManufacturer)) return true;
            if (TheFormat.Manufacturer == _ForManufacturer) return true;
            return ((AllowGenericFormats) && (TheFormat.Manufacturer == "Generic"));
        }

        /// <summary>
        /// Resets the wizard when the selected format is no longer in _SupportedFormats. The flag
        /// is true when the loop does not find it. Called after ComputeAvailableFormats, so it
        /// compares against the freshly filtered list.
        /// </summary>
        private void FilterChange()
        {
            var IsCurrentFormatStillExist = true;
            foreach (var LinkFormat in _SupportedFormats)
            {
                if (LinkFormat == _SelectedLinkFormat)
                {
                    IsCurrentFormatStillExist = false;
                    break;
                }
            }
            // The flags are written to their fields directly, so no Need/Ready change events are
            // raised here. The state drops straight back to Pending without going through
            // EnterState_Pending, which would compute the formats a second time.
            if (IsCurrentFormatStillExist)
            {
                _SelectedLinkFormat = null;
                _FormatSelectionOpenFilters = null;
                _AvailableSymbolContainer.Clear();
                _NeedToDefineConnection = false;
                _ReadyToAccessSymbols = false;
                _NeedToSelectLinkContainer = false;
                // The temporary link is disposed with AllowLinkDispose raised, the same way as
                // everywhere else in this class, and is then dropped so that no later state uses
                // it.
                if (_TmpLink != null)
                {
                    SymbolsSharingManager.AllowLinkDispose = true;
                    _TmpLink.Dispose();
                    SymbolsSharingManager.AllowLinkDispose = false;
                }
                _TmpLink = null;
                // DisposeConnection detaches the handlers and clears _TmpLink.Connection only
                // while _TmpLink is still set. Here _TmpLink is already null, so only the handlers
                // and the connection itself are dealt with.
                DisposeConnection();
                _Connection = null;
                _MachineState = MachineStates.Pending;
            }
        }

        /// <summary>
        /// Raised when <see cref="SelectedLinkFormat"/> is changed.
        /// </summary>
        public event LinkEventHandler OnSelectedFormatChanged;
        /// <summary>
        /// Raised when <see cref="ForManufacturer"/> is changed.
        /// </summary>
        public event LinkEventHandler OnManufacturerFilterChanged;
        /// <summary>
        /// Raised when <see cref="ForEquipmentOnly"/> is changed.
        /// </summary>
        public event LinkEventHandler OnEquipmentFilterChanged;
        /// <summary>
        /// Raised when <see cref="ForNetworkOnly"/> is changed.
        /// </summary>
        public event LinkEventHandler OnNetworkFilterChanged;
        /// <summary>
        /// Raised when <see cref="ReadyToAccessSymbols"/> is changed.
        /// </summary>
        public event LinkEventHandler OnReadyToAccessSymbolsChanged;
        /// <summary>
        /// Raised when <see cref="NeedToDefineConnection"/> is changed.
        /// </summary>
        public event LinkEventHandler OnNeedToDefineConnectionChanged;
        /// <summary>
        /// Raised when <see cref="NeedToSelectLinkContainer"/> is changed.
        /// </summary>
        public event LinkEventHandler OnNeedToSelectLinkContainerChanged;
        /// <summary>
        /// Raised when <see cref="SelectedSymbolsContainer"/> is changed.
        /// </summary>
        public event LinkEventHandler OnSelectedSymbolsContainerChanged;
        /// <summary>
        /// Raised when <see cref="SupportedFormats"/> is changed.
        /// </summary>
        public event LinkEventHandler OnSupportedFormatsChanged;


        /// <summary>
        /// Get the access type to the opened link symbols.
        /// </summary>
        [CLSCompliant(false)]
        public SymbolsFormatAccess FormatAccessFilter
        {
            get
            {
                return _FormatAccessFilter;
            }
            set
            {
                if (_FormatAccessFilter != value)
                {
                    // Only single-direction access is accepted. None and SubscriberPublisher throw
                    // before the field changes.
                    switch (value)
                    {
                        case SymbolsFormatAccess.None:
                        case SymbolsFormatAccess.SubscriberPublisher:
                            throw new InvalidOperationException("None and SubscriberPublisher are not supported currently!");
                    }
                    _FormatAccessFilter = value;
                    DoMachineStep(MachineTransitions.FormatAccessFilterChanged);
                }


            }
        }

        /// <summary>
        /// Get the visibility mode of the filter process.
        /// </summary>
        [CLSCompliant(false)]
        public FormatVisibility VisibilityFilter
        {
            get
            {
                return _VisibilityFilter;
            }
            set
            {
                if (_VisibilityFilter != value)
                {
                    _VisibilityFilter = value;
                    DoMachineStep(MachineTransitions.VisibilityFilterChanged);
                }
            }
        }

        /// <summary>
        /// Get or set value indicating wether or not generic formats are allowed or not. If false, only formats indicating
        /// "Generic" as Manufacturer will be filtered. If true all formats will be allowed.
        /// </summary>
        public bool AllowGenericFormats
        {
            get
            {
                return _AllowGenericFormats;
            }
            set
            {
                if (_AllowGenericFormats != value)
                {
                    _AllowGenericFormats = value;
                    DoMachineStep(MachineTransitions.GenericFormatsFilterChanged);
                }
            }
        }

        /// <summary>
        /// Get or set the manufacturer to be filtered for the same name. Only <see cref="LinkFormat"/> registered with the same
        /// manufacturer will be allowed. If an empty string is passed, this filter is disabled and all manufacturer will be allowed.
        /// Switching off the filter to an override value will disable <see cref="AllowGenericFormats"/> filter effect.
        /// </summary>
        public string ForManufacturer
        {
            get
            {
                return _ForManufacturer;
            }
            set
            {
                if (_ForManufacturer != value)
                {
                    // The filter setters refuse changes once a link has been created, because any
                    // machine step in the Terminated state throws.
                    if (_MachineState == MachineStates.Terminated)
                        throw new InvalidOperationException("It is not allowed to change ForManufacturer filter in Terminated state!");
                    // Null is stored as empty, which disables the filter. Setting null when the
                    // field is already empty still counts as a change and steps the machine.
                    if (value == null)
                        _ForManufacturer = string.Empty;
                    else
                        _ForManufacturer = value;
                    DoMachineStep(MachineTransitions.ManufaturerFilterChanged);
                    if (OnManufacturerFilterChanged != null)
                        OnManufacturerFilterChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Get or set the equipment to be filtered for the same safe name. Only <see cref="LinkFormat"/> registered with the same
        /// equipment will be allowed. If an empty string is passed, this filter is disabled and all equipments will be allowed.
        /// if <see cref="AllowGenericFormats"/> is true, then genero will be checks even if the passed string is different from empty.
        /// </summary>
        public string ForEquipmentOnly
        {
            get
            {
                return _ForEquipmentOnly;
            }
            set
            {
                if (_ForEquipmentOnly != value)
                {
                    if (_MachineState == MachineStates.Terminated)
                        throw new InvalidOperationException("It is not allowed to change ForEquipmentOnly filter in Terminated state!");
                    if (value == null)
                        _ForEquipmentOnly = string.Empty;
                    else
                        _ForEquipmentOnly = value;
                    DoMachineStep(MachineTransitions.EquipmentFilterChanged);
                    if (OnEquipmentFilterChanged != null)
                        OnEquipmentFilterChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Get or set the network to be filtered for the same name. Only <see cref="LinkFormat"/> with aliases with the same
        /// network names will ne allowed.
        /// </summary>
        public NetworkFilteringList ForNetworkOnly
        {
            get { return _ForNetworkOnly; }
            set
            {
                if (_ForNetworkOnly != value)
                {
                    if (_MachineState == MachineStates.Terminated)
                        throw new InvalidOperationException("It is not allowed to change ForNetworkOnly filter in Terminated state!");
                    // Null is replaced with a new empty list. The OnElementAdded handler moves
                    // from the old list to the new one, so additions to it trigger a refilter.
                    _ForNetworkOnly.OnElementAdded -= OnForNetworkOnlyModified;
                    if (value == null)
                        _ForNetworkOnly = new NetworkFilteringList();
                    else
                        _ForNetworkOnly = value;
                    _ForNetworkOnly.OnElementAdded += OnForNetworkOnlyModified;
                    DoMachineStep(MachineTransitions.NetworkFilterChanged);
                    if (OnNetworkFilterChanged != null)
                        OnNetworkFilterChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Get or set a value indicating wether or not the format used needs to support file connection.
        /// If we filter link for <see cref="ForFileLinkOnly"/> = true, we must exclude <see cref="ForDynamicLinkOnly"/> to be true
        /// </summary>
        public bool ForFileLinkOnly
        {
            get
            {
                return _ForFileLinkOnly;
            }
            set
            {
                if (_ForFileLinkOnly != value)
                {
                    _ForFileLinkOnly = value;
                    // Turning one connection-type flag on forces the other off, keeping at most
                    // one of them true.
                    if (_ForDynamicLinkOnly && _ForFileLinkOnly)
                        _ForDynamicLinkOnly = false;
                    DoMachineStep(MachineTransitions.ConnectionTypeFilterChanged);
                }
            }
        }

        /// <summary>
        /// Get or set a value indicating wether or not the format used needs to support dynamic connection with online module.
        /// If we filter link for <see cref="ForDynamicLinkOnly"/> = true, we must exclude <see cref="ForFileLinkOnly"/> to be true
        /// </summary>
        public bool ForDynamicLinkOnly
        {
            get
            {
                return _ForDynamicLinkOnly;
            }
            set
            {
                if (_ForDynamicLinkOnly != value)
                {
                    _ForDynamicLinkOnly = value;
                    if (_ForDynamicLinkOnly && _ForFileLinkOnly)
                        _ForFileLinkOnly = false;
                    DoMachineStep(MachineTransitions.ConnectionTypeFilterChanged);
                }
            }
        }
    }
}
