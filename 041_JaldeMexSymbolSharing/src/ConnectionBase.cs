/*
 * Models one connection to a symbol source and drives its lifecycle through a state machine keyed
 * on an internal state and a transition. Public calls such as Connect, Disconnect,
 * ConnectionEstablished and ConnectionError, and edits of parameters that affect the status,
 * become transitions passed to EvaluateState. EvaluateState is a delegate that SelectStateMachine
 * points at one of three handlers, chosen by whether the connection sits in a link and by its
 * direction. Handlers move the internal state, mostly through the EnterInState helpers, which
 * update the public Status, lock or unlock the parameter list and raise events. Validation is
 * delegated to subscribers of the publishing or subscribing query events, and derived classes
 * react through the abstract When hooks, including WhenIdentifierSet when the identifier changes.
 */
using System;

namespace JaldeMex.SymbolSharing
{
	/// <summary>
	/// Class provided base connection on symbol source.
	/// </summary>
	public abstract class ConnectionBase : IModuleConnectionTo, IConnectionTo, IDisposable
	{
		#region Attributes
		/// <summary>
		/// Exposed read-only as IsOnlyFile; this class never assigns it, so its value comes from
		/// derived classes.
		/// </summary>
		[CLSCompliant(false)]
		protected bool _IsFileBased;
		/// <summary>
		/// Surfaced internally through RequireFileWatcher; like _IsFileBased it is left for derived
		/// classes to set.
		/// </summary>
		protected bool _RequireFileWatcher;
		[CLSCompliant(false)]
		protected ConnectionAuthenticationKind _ManageAuthentication;
		/// <summary>
		/// Set at the end of Dispose, so a second call skips the whole teardown.
		/// </summary>
		[CLSCompliant(false)]
		protected bool _Disposed;
		private string _IdentifierName;
		/// <summary>
		/// When true, the IdentifierName setter accepts a value equal to the current one and still
		/// runs WhenIdentifierSet and raises OnIdentifierNameChanged; EnterInState_NotInitialized
		/// sets it and the setter clears it.
		/// </summary>
		private bool _ConsiderIdentifierNameAsInvalid;
		private readonly ConnectionParametersList _Parameters;
		private SymbolsFormatAccess _Direction;
		private ConnectionStatus _Status;
		/// <summary>
		/// Records that the state machine asked for the parameters to be locked;
		/// ConnectionParameterLocked reports it only while the connection is also in a link.
		/// </summary>
		private bool _InternalConnectionParameterLocked;
		private bool _ConnectionWithAuthentication;
		/// <summary>
		/// Decides which state machine SelectStateMachine installs and whether locking reaches the
		/// parameter list itself.
		/// </summary>
		private bool _IsUsedInALink;
		private bool _IsRelativeConnection;
		/// <summary>
		/// Once set, the public IsRelativeConnection setter ignores every assignment.
		/// </summary>
		private bool _ForceRelativeConnection;
		private static int _ConnectionInstanceNumber;
		private static int _ConnectionInstanceCounter;
		/// <summary>
		/// Set by Disconnect only for linked connections and cleared by Connect. While it is set,
		/// the Disconnected case of every state machine ignores all transitions, so
		/// TryRecoverConnection or a late ConnectionEstablished leaves the connection Disconnected.
		/// </summary>
		protected internal bool _DisconnectionForced;
		/// <summary>
		/// Starts at SourceNotFound, so if EnterInState_InError runs before any validation, its
		/// switch takes the default branch and Status becomes ConnectionError rather than
		/// BadFormat.
		/// </summary>
		private SourceValidateConnectionStatus _LastConnectionValidationStatus = SourceValidateConnectionStatus.SourceNotFound;
		#endregion

		#region Public properties
		/// <summary>
		/// Get connection direction (Publisher/Subscriber).
		/// </summary>
		public SymbolsFormatAccess Direction
		{
			// Fixed by the constructor; it selects which validation event Validate raises and, for
			// linked connections, which state machine runs.
			get
			{
				return _Direction;
			}
		}

		/// <summary>
		/// <para>True if connection target is relative to a file location.</para>
		/// <para>Under this condition, some connection type is not possible.</para>
		/// </summary>
		public bool IsOnlyFile
		{
			get
			{
				return _IsFileBased;
			}
		}

		/// <summary>
		/// <para>Get and set the generic connection identifier.</para>
		/// <para>This identifier is the representation of the connection everywhere in engine.</para>
		/// <para>If the identifier is bad or unset, the connection will be considered as not ready.</para>
		/// </summary>
		public string IdentifierName
		{
			get
			{
				return _IdentifierName;
			}
			set
			{
				// Checks run in the order null, empty, then lock, so a null value throws
				// ArgumentNullException even while parameters are locked.
				if (value == null)
				{
					throw new ArgumentNullException("IdentifierName", "IdentifierName cannot be null!");
				}
				if (value == string.Empty)
				{
					throw new ArgumentException("IdentifierName cannot be empty String!", "IdentifierName");
				}
				// ConnectionParameterLocked is true only for a linked connection whose state
				// machine has locked the parameters, so a free connection can be renamed in any
				// state.
				if (ConnectionParameterLocked)
				{
					throw new ConnectionException("IdentifierName cannot be set while Connection status is Connected");
				}

				// Example: after the state machine passed through EnterInState_NotInitialized with
				// identifier "src1", assigning "src1" again still reaches WhenIdentifierSet
				// because the invalid flag is set; without the flag the equal value would be
				// ignored.
				if ((value != _IdentifierName) || _ConsiderIdentifierNameAsInvalid)
				{
					_ConsiderIdentifierNameAsInvalid = false;
					_IdentifierName = value;
					// WhenIdentifierSet runs before the event, so OnIdentifierNameChanged handlers
					// see whatever state and status the derived class moved to.
					WhenIdentifierSet();
					if (OnIdentifierNameChanged != null)
					{
						OnIdentifierNameChanged(this);
					}
				}
			}
		}

		/// <summary>
		/// <para>Get the list of ConnectionParameter object.</para>
		/// <para>May be null if connection do not involved any parameter.</para>
		/// </summary>
		public virtual ConnectionParametersList Parameters
		{
			get
			{
				return _Parameters;
			}
		}

		/// <summary>
		/// Get the connection status.
		/// </summary>
		public ConnectionStatus Status
		{
			get
			{
				return _Status;
			}
			protected set
			{
				// Only a real change raises OnStatusChange, so the EnterInState helpers can assign
				// the same value again without producing extra events.
				if (value != _Status)
				{
					_Status = value;
					if (OnStatusChange != null)
					{
						OnStatusChange(this);
					}
				}
			}
		}

		/// <summary>
		/// <para>Indicate if the connection identifier is related to a relative path.</para>
		/// <para>By default, this property is set to false, but can be change manually if needed.</para>
		/// <para>In the case of Symbol Package management, it may be forced in order to identify what connection component will be used in the package.</para>
		/// <para>For type like File and LibraryFolder, the connection is eligible to switch between relative/non relative.</para>
		/// </summary>
		public bool IsRelativeConnection
		{
			get
			{
				return _IsRelativeConnection;
			}
			set
			{
				// After ForceRelativeConnection has been assigned, calls here return silently and
				// the forced true value stays.
				if (_ForceRelativeConnection)
				{
					return;
				}
				if (_IsRelativeConnection != value)
				{
					_IsRelativeConnection = value;
					if (OnIsRelativeConnectionChanged != null)
					{
						OnIsRelativeConnectionChanged(this);
					}
				}
			}
		}

		/// <summary>
		/// Indicate if connection parameter can be edited.
		/// Always return false if the connection is not used in a SharingLink.
		/// This value is refreshed with the Connection.Status property
		/// </summary>
		public bool ConnectionParameterLocked
		{
			get
			{
				// Both conditions are needed: a free connection reports unlocked even after
				// LockConnectionParameters has set the internal flag.
				return _IsUsedInALink && _InternalConnectionParameterLocked;
			}
		}

		/// <summary>
		/// <para>Get or set if the connection requested authentication.</para>
		/// <para>This property can be set independantly that connection state. The changment can be requested before or after connection.</para>
		/// </summary>
		public bool ConnectionWithAuthentication
		{
			get
			{
				return _ConnectionWithAuthentication;
			}
			set
			{
				// Only a real change calls a hook: true calls WhenAuthenticationRequested, false
				// calls WhenAuthenticationNotRequested; neither path sends a transition to the
				// state machine.
				if (_ConnectionWithAuthentication != value)
				{
					_ConnectionWithAuthentication = value;
					if (value)
					{
						WhenAuthenticationRequested();
					}
					else
					{
						WhenAuthenticationNotRequested();
					}
				}
			}
		}

		/// <summary>
		/// <para>Get or set if this connection is assigned in a link.</para>
		/// </summary>
		public bool IsUsedInALink
		{
			get
			{
				return _IsUsedInALink;
			}

			internal set
			{
				// Joining or leaving a link swaps the state machine first, so the next transition
				// follows the new rules. Locks are then reconciled only in Connected or
				// Connecting. Example: a free connection that went through EnterInState_Connecting
				// has its internal flag set but its list unlocked; once it joins a link,
				// LockConnectionParameters also locks the list, and leaving the link unlocks both.
				if (_IsUsedInALink != value)
				{
					_IsUsedInALink = value;
					SelectStateMachine();
					if ((_InternalState == ConnectionManagementState.Connected)
						|| (_InternalState == ConnectionManagementState.Connecting))
					{
						if (_IsUsedInALink)
						{
							LockConnectionParameters();
						}
						else
						{
							UnLockConnectionParameters();
						}
					}
				}
			}
		}

		/// <summary>
		/// Written by Validate, ConnectionMightBeLost, EnterInState_NotInitialized and
		/// DeclareConnectionSystemError; EnterInState_InError reads it to pick the Status it shows.
		/// </summary>
		public SourceValidateConnectionStatus LastConnectionValidationStatus
		{
			get
			{
				return _LastConnectionValidationStatus;
			}
			protected set
			{
				_LastConnectionValidationStatus = value;
			}
		}
		#endregion

		#region Protected properties
		/// <summary>
		/// Any assignment, false included, also marks the connection relative, writing the field
		/// directly so OnIsRelativeConnectionChanged is not raised.
		/// </summary>
		protected bool ForceRelativeConnection
		{
			set
			{
				_ForceRelativeConnection = value;
				_IsRelativeConnection = true;
			}
		}

		/// <summary>
		/// The state the active state machine switches on; it is separate from the public Status,
		/// and several handlers assign it directly without a helper.
		/// </summary>
		[CLSCompliant(false)]
		protected internal ConnectionManagementState _InternalState { get; set; }
		#endregion

		#region Protected delegate
		/// <summary>
		/// Signature of the three state-machine handlers; SelectStateMachine stores one of them in
		/// EvaluateState.
		/// </summary>
		protected delegate void ConnectionStateMachineHandler(ConnectionManagementTransition Action);
		#endregion

		#region Protected enum
		protected enum ConnectionAuthenticationKind
		{
			None,
			InSomeCases,
			Mandatory,
			// Names the format modules use for these values (one value where two names mean one thing).
			ConnectionAuthenticationNotRequested = None,
			ConnectionAuthenticationIsManaged = Mandatory
		}

		/// <summary>
		/// Because the alias names share the value of Connected, a switch can use only one of the
		/// three as a case label. Restoring and Restored have no case in the three state machines,
		/// so a transition arriving in either state reaches the default branch and throws
		/// NotImplementedException.
		/// </summary>
		protected internal enum ConnectionManagementState
		{
			NotInitialized,
			Configured,
			AuthenticationPending,
			Connecting,
			Connected,
			Disconnected,
			InError,
			Restoring,
			Restored,
			// Names the format modules use for these values (one value where two names mean one thing).
			SourceConnected = Connected, WaitingForNewRequest = Connected
		}
		/// <summary>
		/// Inputs to the state machines; a transition that a state's switch does not list falls to
		/// its default branch and is ignored.
		/// </summary>
		protected enum ConnectionManagementTransition
		{
			Reset,
			SourceNotFound,
			SourceFound,
			DisconnectionRequested,
			ConnectionRequested,
			ConnectionEstablished,
			ConnectionInError,
			ConfigurationChanged,
			IdentifierSet,
			Configured,
			SourceValidated,
			RequireAuthentication,
			DiscardAuthentication,
			AuthenticationPending,
			// Names the format modules use for these values (one value where two names mean one thing).
			tConnecting = ConnectionRequested,
			tConnect = ConnectionEstablished,
			SystemErrorDetected = ConnectionInError,
			Transition13 = RequireAuthentication
		}
		#endregion

		#region internal attributes and properties
		/// <summary>
		/// Set by the constructor through SelectStateMachine before anything can raise a
		/// transition, and replaced whenever the link membership changes; every transition in the
		/// class goes through it.
		/// </summary>
		protected ConnectionStateMachineHandler EvaluateState;
		#endregion

		#region Constructor
		/// <summary>
		/// Order matters: the state machine is selected before the parameter list is created and
		/// subscribed, so EvaluateState is ready when a parameter change first calls
		/// WhenConnectionParameterValueChanged. A new connection is not in a link, so it starts on
		/// EvaluateState_FreeConnection in NotInitialized.
		/// </summary>
		protected ConnectionBase(SymbolsFormatAccess WithDirection)
		{
			_Direction = WithDirection;
			_IdentifierName = "";
			_InternalConnectionParameterLocked = false;
			_InternalState = ConnectionManagementState.NotInitialized;
			SelectStateMachine();
			_Parameters = new ConnectionParametersList();
			// Both handlers are removed again in Dispose before the list itself is disposed.
			_Parameters.OnConnectionParametersListChanged += new ConnectionParameterEventHandler(WhenConnectionParametersListChanged);
			_Parameters.OnConnectionParameterValueChanged += new ConnectionParameterEventHandler(WhenConnectionParameterValueChanged);
			_ConnectionInstanceNumber = _ConnectionInstanceCounter;
			_ConnectionInstanceCounter++;
		}
		#endregion

		#region Virtual/Abstract methods
		/// <summary>
		/// Does nothing unless the state is Connecting; otherwise it validates and hands the result
		/// to WhenValidating, where the derived class chooses the next transition, such as
		/// ConnectionEstablished or ConnectionError.
		/// </summary>
		protected internal void CompleteConnectionProcess()
		{
			if (_InternalState == ConnectionManagementState.Connecting)
			{
				SourceValidateConnectionStatus Result = Validate();
				WhenValidating(Result);
			}
		}

		/// <summary>
		/// With true, the last validation status becomes SystemError before the ConnectionInError
		/// transition, so EnterInState_InError keeps the ConnectionSystemError status instead of
		/// replacing it. In the Configured state the transition only sets Status to ConnectionError
		/// and the state stays Configured.
		/// </summary>
		protected virtual void DeclareConnectionSystemError(bool SystemErrorState)
		{
			if (SystemErrorState)
			{
				LastConnectionValidationStatus = SourceValidateConnectionStatus.SystemError;
				Status = ConnectionStatus.ConnectionSystemError;
				EvaluateState(ConnectionManagementTransition.ConnectionInError);
			}
			else
			{
				// Clearing sets Status to NotConfigured, so in the InError state the handlers stop
				// treating it as a system error and take transitions again; ConfigurationChanged
				// itself has no case in InError, so the state stays InError until another
				// transition moves it.
				Status = ConnectionStatus.NotConfigured;
				EvaluateState(ConnectionManagementTransition.ConfigurationChanged);
			}
		}
		#endregion

		/// <summary>
		/// Receives each result from CompleteConnectionProcess and from status-impacting parameter
		/// changes; the derived class turns it into the next transition.
		/// </summary>
		protected abstract void WhenValidating(SourceValidateConnectionStatus Result);
		protected abstract void WhenIdentifierSet();
		protected abstract void WhenAuthenticationRequested();
		protected abstract void WhenAuthenticationNotRequested();
		protected abstract void WhenAuthenticationSuccess();
		protected abstract void WhenAuthenticationFailed();

		#region Virtual methods, can be overrided if needed.
		protected virtual void WhenDisposing()
		{
		}

		/// <summary>
		/// Asks the same direction-specific event as Validate but skips the system-error guard and
		/// does not store the result; with no subscriber it returns SourceNotValidated.
		/// </summary>
		protected SourceValidateConnectionStatus QueryValidation()
		{
			SourceValidateConnectionStatus Result = SourceValidateConnectionStatus.SourceNotValidated;
			if (_Direction == SymbolsFormatAccess.Publisher)
			{
				if (OnPublishingValidateQuery != null)
				{
					Result = OnPublishingValidateQuery(this);
				}
			}
			else
			{
				if (OnSubscribingValidateQuery != null)
				{
					Result = OnSubscribingValidateQuery(this);
				}
			}
			return Result;
		}

		/// <summary>
		/// A change to the list's membership only forwards the parameter to OnConfigurationChanged;
		/// it sends no transition.
		/// </summary>
		protected virtual void WhenConnectionParametersListChanged(ConnectionParameter Sender)
		{
			if (OnConfigurationChanged != null)
			{
				OnConfigurationChanged(Sender);
			}
		}
		protected virtual void WhenConnectionParameterValueChanged(ConnectionParameter Sender)
		{
			// Parameters that do not affect the status are ignored. Otherwise ConfigurationChanged
			// moves a Connected connection back to Configured, then the source is validated again
			// and WhenValidating decides what follows.
			if (Sender.ImpactConnectionStatus)
			{
				EvaluateState(ConnectionManagementTransition.ConfigurationChanged);
				SourceValidateConnectionStatus Result = Validate();
				WhenValidating(Result);
			}
		}
		#endregion

		#region Events
		public event ConnectionEventHandler AuthenticationRequested;
		public event ConnectionEventHandler RequireParameterConfiguration;
		public event ConnectionEventHandler OnIdentifierNameChanged;
		public event ConnectionParameterEventHandler OnConfigurationChanged;
		public event ConnectionEventHandler OnStatusChange;
		public event ValidateConnectionEventHandler OnSubscribingValidateQuery;
		public event ValidateConnectionEventHandler OnPublishingValidateQuery;
		public event ConnectionEventHandler OnDispose;
		public event ConnectionEventHandler OnConnected;
		public event ConnectionEventHandler OnDisconnected;
		public event ConnectionEventHandler OnIsRelativeConnectionChanged;
		#endregion

		#region IModuleConnectionTo prototypes
		/// <summary>
		/// Clear all events attached to this connection.
		/// </summary>
		internal void ClearAllAttachedEvents()
		{
			// Each handler is removed from its event and the field is then set to null;
			// GetInvocationList returns an array, so removing handlers inside the loop does not
			// disturb the iteration.
			if (OnIdentifierNameChanged != null)
			{
				foreach (Delegate EventHandling in OnIdentifierNameChanged.GetInvocationList())
				{
					OnIdentifierNameChanged -= (ConnectionEventHandler)EventHandling;
				}
				OnIdentifierNameChanged = null;
			}

			if (AuthenticationRequested != null)
			{
				foreach (Delegate EventHandling in AuthenticationRequested.GetInvocationList())
				{
					AuthenticationRequested -= (ConnectionEventHandler)EventHandling;
				}
				AuthenticationRequested = null;
			}

			if (RequireParameterConfiguration != null)
			{
				foreach (Delegate EventHandling in RequireParameterConfiguration.GetInvocationList())
				{
					RequireParameterConfiguration -= (ConnectionEventHandler)EventHandling;
				}
				RequireParameterConfiguration = null;
			}

			if (OnStatusChange != null)
			{
				foreach (Delegate EventHandling in OnStatusChange.GetInvocationList())
				{
					OnStatusChange -= (ConnectionEventHandler)EventHandling;
				}
				OnStatusChange = null;
			}

			if (OnConfigurationChanged != null)
			{
				foreach (Delegate EventHandling in OnConfigurationChanged.GetInvocationList())
				{
					OnConfigurationChanged -= (ConnectionParameterEventHandler)EventHandling;
				}
				OnConfigurationChanged = null;
			}

			if (OnSubscribingValidateQuery != null)
			{
				foreach (Delegate EventHandling in OnSubscribingValidateQuery.GetInvocationList())
				{
					OnSubscribingValidateQuery -= (ValidateConnectionEventHandler)EventHandling;
				}
				OnSubscribingValidateQuery = null;
			}

			if (OnPublishingValidateQuery != null)
			{
				foreach (Delegate EventHandling in OnPublishingValidateQuery.GetInvocationList())
				{
					OnPublishingValidateQuery -= (ValidateConnectionEventHandler)EventHandling;
				}
				OnPublishingValidateQuery = null;
			}

			if (OnDispose != null)
			{
				foreach (Delegate EventHandling in OnDispose.GetInvocationList())
				{
					OnDispose -= (ConnectionEventHandler)EventHandling;
				}
				OnDispose = null;
			}

			if (OnConnected != null)
			{
				foreach (Delegate EventHandling in OnConnected.GetInvocationList())
				{
					OnConnected -= (ConnectionEventHandler)EventHandling;
				}
				OnConnected = null;
			}

			if (OnDisconnected != null)
			{
				foreach (Delegate EventHandling in OnDisconnected.GetInvocationList())
				{
					OnDisconnected -= (ConnectionEventHandler)EventHandling;
				}
				OnDisconnected = null;
			}
		}

		internal bool RequireFileWatcher
		{
			get
			{
				return _RequireFileWatcher;
			}
		}

		internal string RelativeReferencePath { get; set; }

		/// <summary>
		/// Example: in a free connection that is Disconnected without a forced disconnection,
		/// ConnectionRequested moves it to Connecting and CompleteConnectionProcess validates at
		/// once; if the disconnection was forced, the transition is ignored and
		/// CompleteConnectionProcess does nothing because the state is not Connecting.
		/// </summary>
		internal void TryRecoverConnection()
		{
			EvaluateState(ConnectionManagementTransition.ConnectionRequested);
			CompleteConnectionProcess();
		}

		internal void ConnectionMightBeLost()
		{
			// The status is set before the transition so that, where SourceNotFound leads to
			// EnterInState_InError, Status becomes ConnectionError. Example: a free Connected
			// connection moves to InError, while a free Connecting one returns to NotInitialized.
			_LastConnectionValidationStatus = SourceValidateConnectionStatus.SourceNotFound;
			EvaluateState(ConnectionManagementTransition.SourceNotFound);
		}

		internal void ResetIdentifierName()
		{
			// Writes the field directly, so no lock check, no WhenIdentifierSet call and no
			// OnIdentifierNameChanged event take place.
			_IdentifierName = "";
		}
		#endregion

		#region Exist method
		/// <summary>
		/// Must be overriden by inherited class.
		/// </summary>
		public virtual bool Exist()
		{
			// The base implementation always throws, so every derived class that is asked whether
			// its source exists must override it.
			throw new InvalidOperationException("Exist method must be overriden by inherited class");
		}
		#endregion

		#region Connection base Virtual methods
		/// <summary>
		/// Connect method.
		/// This member must/may be override if inherited class need to make some specific connection initialization.
		/// </summary>
		public virtual void Connect()
		{
			// The forced flag is cleared first; otherwise a Disconnected connection would ignore
			// the ConnectionRequested transition.
			_DisconnectionForced = false;
			EvaluateState(ConnectionManagementTransition.ConnectionRequested);
		}

		/// <summary>
		/// Disconnection method. 
		/// This member must/may be override if inherited class need to release connection resource.
		/// </summary>
		public virtual void Disconnect()
		{
			// Only linked connections are marked as forced, so a free connection that is
			// Disconnected can still be reconnected by TryRecoverConnection.
			if (_IsUsedInALink)
			{
				_DisconnectionForced = true;
			}
			EvaluateState(ConnectionManagementTransition.DisconnectionRequested);
		}

		/// <summary>
		/// Connection reconfiguration method. Takes the ConnectionID from another object.
		/// This member must/may be override if inherited class need to make some specific initialization.
		/// </summary>
		/// <param name="FromConnection">Connection reference.</param>
		public virtual bool Reconfigure(ConnectionBase FromConnection)
		{
			if (FromConnection == null)
			{
				throw new ArgumentNullException("FromConnection");
			}
			// The return value is computed before anything changes, so it is true only when the
			// identifiers differed on entry.
			bool Reconfigured = this.IdentifierName != FromConnection.IdentifierName;
			Disconnect();
			if (this.GetType() != FromConnection.GetType())
			{
				throw new ConnectionException("Connection is not from good type");
			}
			// Disconnect has already moved a Connected connection to Disconnected, which unlocks
			// the parameters, so the setter does not throw the lock exception here.
			this.IdentifierName = FromConnection.IdentifierName;
			if (_Parameters != null)
			{
				// Parameters are paired by index with those of the source connection; any with
				// Direction FromConnection is skipped and keeps its own value.
				for (int pcpt = 0; pcpt < _Parameters.Count; pcpt++)
				{
					ConnectionParameter ConnParam = _Parameters[pcpt];
					if (ConnParam.Direction != ParameterDirection.FromConnection)
					{
						ConnParam.Value = FromConnection.Parameters[pcpt].Value;
					}
				}
			}
			// Connect clears the forced flag that Disconnect may have set for a linked connection,
			// then requests the connection again.
			Connect();
			return Reconfigured;
		}

		/// <summary>
		/// Method invocated by engine to declare a connection problem to high level.
		/// </summary>
		public void ConnectionError()
		{
			// Sends ConnectionInError without touching the last validation status, so the Status
			// shown by EnterInState_InError depends on the last stored validation result.
			EvaluateState(ConnectionManagementTransition.ConnectionInError);
		}

		/// <summary>
		/// Method invocated by engine to declare a permission denied to source.
		/// </summary>
		public void SourceAccessDenied()
		{
			// Uses the same transition as ConnectionError; the Status still comes from the last
			// stored validation result, not from the denial.
			EvaluateState(ConnectionManagementTransition.ConnectionInError);
		}

		/// <summary>
		/// Method invocated by engine to declare that Symbol source are now available.
		/// </summary>
		public void ConnectionEstablished()
		{
			// The effect depends on the state machine: from Connecting it always leads to
			// Connected, the publisher link also accepts it from Configured, and a Disconnected
			// connection that was not forced throws a ConnectionException.
			EvaluateState(ConnectionManagementTransition.ConnectionEstablished);
		}
		#endregion

		#region Scheduled new methods
		public override bool Equals(object obj)
		{
			// Equality is identity, so two connections with the same identifier and parameters are
			// still different keys; GetHashCode stays on the base implementation to match.
			return ReferenceEquals(this, obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		public SourceValidateConnectionStatus Validate()
		{
			// A connection in system error reports SourceNotValidable without calling any
			// subscriber.
			if (_Status == ConnectionStatus.ConnectionSystemError)
			{
				return SourceValidateConnectionStatus.SourceNotValidable;
			}
			SourceValidateConnectionStatus Result = SourceValidateConnectionStatus.SourceNotValidated;
			// Direction chooses the query event; with no subscriber the result stays
			// SourceNotValidated, which EnterInState_InError later shows as BadFormat.
			if (_Direction == SymbolsFormatAccess.Publisher)
			{
				if (OnPublishingValidateQuery != null)
				{
					Result = OnPublishingValidateQuery(this);
				}
			}
			else
			{
				if (OnSubscribingValidateQuery != null)
				{
					Result = OnSubscribingValidateQuery(this);
				}
			}
			// Stored so EnterInState_InError can translate it into a Status later.
			_LastConnectionValidationStatus = Result;
			return Result;
		}

		public virtual void Dispose()
		{
			// The connection detaches from its parameter list before disposing it, so disposal of
			// the list cannot feed transitions back into the state machine; OnDispose subscribers
			// run before WhenDisposing.
			if (!_Disposed)
			{
				_Parameters.OnConnectionParametersListChanged -= new ConnectionParameterEventHandler(WhenConnectionParametersListChanged);
				_Parameters.OnConnectionParameterValueChanged -= new ConnectionParameterEventHandler(WhenConnectionParameterValueChanged);
				if (OnDispose != null)
				{
					OnDispose(this);
				}
				WhenDisposing();
				_Parameters.Dispose();
			}
			_Disposed = true;
		}

		/// <summary>
		/// Authentication outcomes go straight to the derived hooks; this class changes no state
		/// for them.
		/// </summary>
		public void AuthenticationSuccess()
		{
			WhenAuthenticationSuccess();
		}
		public void AuthenticationFailed()
		{
			WhenAuthenticationFailed();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// The internal flag is always set, but the list itself is locked only inside a link, which
		/// keeps free connections editable while connected.
		/// </summary>
		private void LockConnectionParameters()
		{
			_InternalConnectionParameterLocked = true;
			if (_IsUsedInALink)
			{
				_Parameters.Locked = true;
			}
		}

		private void UnLockConnectionParameters()
		{
			// Acts only when the internal flag is set, so unlocking a connection that was never
			// locked leaves the list untouched.
			if (_InternalConnectionParameterLocked)
			{
				_InternalConnectionParameterLocked = false;
				_Parameters.Locked = false;
			}
		}

		/// <summary>
		/// Linked connections get a handler per direction, all others share the free handler; the
		/// choice is redone whenever IsUsedInALink changes.
		/// </summary>
		protected internal void SelectStateMachine()
		{
			if (_IsUsedInALink)
			{
				if (_Direction == SymbolsFormatAccess.Subscriber)
				{
					EvaluateState = new ConnectionStateMachineHandler(EvaluateState_ForSubscriberLink);
				}
				else
				{
					EvaluateState = new ConnectionStateMachineHandler(EvaluateState_ForPublisherLink);
				}
			}
			else
			{
				EvaluateState = new ConnectionStateMachineHandler(EvaluateState_FreeConnection);
			}
		}

		/// <summary>
		/// Rules for a connection outside any link: setting the identifier in NotInitialized goes
		/// straight to Configured, and SourceNotFound while Connecting returns to NotInitialized.
		/// </summary>
		private void EvaluateState_FreeConnection(ConnectionManagementTransition Action)
		{
			switch (_InternalState)
			{
				case ConnectionManagementState.NotInitialized:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.IdentifierSet:
							// The state is assigned directly, so only a publisher gets the
							// Disconnected status here; a subscriber keeps its current Status.
							_InternalState = ConnectionManagementState.Configured;
							if (_Direction == SymbolsFormatAccess.Publisher)
							{
								Status = ConnectionStatus.Disconnected;
							}
							break;
						default: break;
					}
					break;
				case ConnectionManagementState.Configured:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						// Reset from Configured changes only the state; Status, the
						// invalid-identifier flag and the last validation status stay as they
						// were.
						case ConnectionManagementTransition.Reset: _InternalState = ConnectionManagementState.NotInitialized; break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: Status = ConnectionStatus.ConnectionError; break;
						default: break;
					}
					break;
				case ConnectionManagementState.AuthenticationPending:
					switch (Action)
					{
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
						case ConnectionManagementTransition.DiscardAuthentication: EnterInState_Configured(); break;
						case ConnectionManagementTransition.SourceValidated: EnterInState_Configured(); break;
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						case ConnectionManagementTransition.ConnectionEstablished: EnterInState_Connected(); break;
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connecting:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionEstablished: EnterInState_Connected(); break;
						case ConnectionManagementTransition.SourceValidated: EnterInState_Connected(); break;
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connected:
					switch (Action)
					{
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
						// A Configured transition in Connected throws, while IdentifierSet and
						// ConfigurationChanged both go back to Configured.
						case ConnectionManagementTransition.Configured: throw new ConnectionException("Internal Connection Error");
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						// SourceNotFound falls through to the ConnectionInError case, so losing
						// the source while connected enters InError.
						case ConnectionManagementTransition.SourceNotFound:
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						case ConnectionManagementTransition.ConfigurationChanged: EnterInState_Configured(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Disconnected:
					// A forced disconnection makes this state ignore every transition until
					// Connect clears the flag.
					if (!_DisconnectionForced)
					{
						switch (Action)
						{
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							case ConnectionManagementTransition.ConnectionEstablished: throw new ConnectionException("Connection established not possible without a connection requested");
							case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
							default: break;
						}
					}
					break;
				case ConnectionManagementState.InError:
					// While Status is ConnectionSystemError, every transition here only locks the
					// parameter list and the state does not change.
					if (Status == ConnectionStatus.ConnectionSystemError)
					{
						this._Parameters.Locked = true;
					}
					else
					{
						switch (Action)
						{
							case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							case ConnectionManagementTransition.SourceValidated: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
							default: break;
						}
					}
					break;
				default:
					throw new NotImplementedException("State added but not implemented");
			}
		}

		/// <summary>
		/// Subscriber side of a link. It differs from the free handler where setting the identifier
		/// goes through EnterInState_Configured, SourceNotFound while Connecting enters InError,
		/// and IdentifierSet while connected throws.
		/// </summary>
		private void EvaluateState_ForSubscriberLink(ConnectionManagementTransition Action)
		{
			switch (_InternalState)
			{
				case ConnectionManagementState.NotInitialized:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Configured:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						case ConnectionManagementTransition.Reset: _InternalState = ConnectionManagementState.NotInitialized; break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: Status = ConnectionStatus.ConnectionError; break;
						default: break;
					}
					break;
				case ConnectionManagementState.AuthenticationPending:
					switch (Action)
					{
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
						case ConnectionManagementTransition.DiscardAuthentication: EnterInState_Configured(); break;
						case ConnectionManagementTransition.SourceValidated: EnterInState_Configured(); break;
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						// Passing through Connecting first locks the parameters, since
						// EnterInState_Connected does not lock them itself.
						case ConnectionManagementTransition.ConnectionEstablished: EnterInState_Connecting(); EnterInState_Connected(); break;
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connecting:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionEstablished: EnterInState_Connected(); break;
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_InError(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connected:
					switch (Action)
					{
						// IdentifierSet falls through to the Configured case, so both throw while
						// a linked subscriber is connected.
						case ConnectionManagementTransition.IdentifierSet:
						case ConnectionManagementTransition.Configured: throw new ConnectionException("Internal Connection Error");
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.SourceNotFound:
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						case ConnectionManagementTransition.ConfigurationChanged: EnterInState_Configured(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Disconnected:
					if (!_DisconnectionForced)
					{
						switch (Action)
						{
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							case ConnectionManagementTransition.ConnectionEstablished: throw new ConnectionException("Connection established not possible without a connection requested");
							case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
							default: break;
						}
					}
					break;
				case ConnectionManagementState.InError:
					if (Status == ConnectionStatus.ConnectionSystemError)
					{
						this._Parameters.Locked = true;
					}
					else
					{
						switch (Action)
						{
							case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							// A source validated in error restarts the attempt through Connecting,
							// which locks the parameters again.
							case ConnectionManagementTransition.SourceValidated: EnterInState_Connecting(); break;
							default: break;
						}
					}
					break;
				default:
					throw new NotImplementedException("State added but not implemented");
			}
		}
		/// <summary>
		/// Publisher side of a link. Setting the identifier moves NotInitialized straight to
		/// Disconnected, raising OnDisconnected, and ConnectionEstablished is accepted from
		/// Configured.
		/// </summary>
		private void EvaluateState_ForPublisherLink(ConnectionManagementTransition Action)
		{
			switch (_InternalState)
			{
				case ConnectionManagementState.NotInitialized:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						// Going to Disconnected instead of Configured means a Connect call is
						// needed before the publisher can connect.
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Disconnected(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Configured:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						case ConnectionManagementTransition.Reset: _InternalState = ConnectionManagementState.NotInitialized; break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: Status = ConnectionStatus.ConnectionError; break;
						// Done step by step rather than through EnterInState_Connected, because
						// the parameters must also be locked when no Connecting state came first.
						case ConnectionManagementTransition.ConnectionEstablished:
							LockConnectionParameters();
							_InternalState = ConnectionManagementState.Connected;
							Status = ConnectionStatus.Connected;
							if (OnConnected != null)
							{
								OnConnected(this);
							}
							break;
						default: break;
					}
					break;
				case ConnectionManagementState.AuthenticationPending:
					switch (Action)
					{
						case ConnectionManagementTransition.IdentifierSet: EnterInState_Configured(); break;
						case ConnectionManagementTransition.DiscardAuthentication: EnterInState_Configured(); break;
						case ConnectionManagementTransition.SourceValidated: EnterInState_Configured(); break;
						case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
						// Unlike the free handler, a linked publisher cannot become connected
						// while authentication is pending; it throws instead.
						case ConnectionManagementTransition.ConnectionEstablished: throw new ConnectionException("Internal Connection Error");
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connecting:
					switch (Action)
					{
						case ConnectionManagementTransition.ConnectionEstablished: EnterInState_Connected(); break;
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.SourceNotFound: EnterInState_InError(); break;
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Connected:
					switch (Action)
					{
						case ConnectionManagementTransition.IdentifierSet:
						case ConnectionManagementTransition.Configured: throw new ConnectionException("Internal Connection Error");
						case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
						case ConnectionManagementTransition.SourceNotFound:
						case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
						case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
						case ConnectionManagementTransition.AuthenticationPending: EnterInState_AuthenticationPending(); break;
						case ConnectionManagementTransition.ConfigurationChanged: EnterInState_Configured(); break;
						default: break;
					}
					break;
				case ConnectionManagementState.Disconnected:
					if (!_DisconnectionForced)
					{
						switch (Action)
						{
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							case ConnectionManagementTransition.ConnectionEstablished: throw new ConnectionException("Connection established not possible without a connection requested");
							case ConnectionManagementTransition.ConnectionInError: EnterInState_InError(); break;
							default: break;
						}
					}
					break;
				case ConnectionManagementState.InError:
					if (Status == ConnectionStatus.ConnectionSystemError)
					{
						this._Parameters.Locked = true;
					}
					else
					{
						switch (Action)
						{
							case ConnectionManagementTransition.DisconnectionRequested: EnterInState_Disconnected(); break;
							case ConnectionManagementTransition.ConnectionRequested: EnterInState_Connecting(); break;
							case ConnectionManagementTransition.Reset: EnterInState_NotInitialized(); break;
							case ConnectionManagementTransition.SourceValidated: EnterInState_Connecting(); break;
							default: break;
						}
					}
					break;
				default:
					throw new NotImplementedException("State added but not implemented");
			}
		}

		/// <summary>
		/// Besides resetting the state, it marks the identifier as invalid so that assigning the
		/// same identifier again reruns WhenIdentifierSet, and it sets the last validation status
		/// back to SourceNotFound.
		/// </summary>
		private void EnterInState_NotInitialized()
		{
			_ConsiderIdentifierNameAsInvalid = true;
			_InternalState = ConnectionManagementState.NotInitialized;
			_LastConnectionValidationStatus = SourceValidateConnectionStatus.SourceNotFound;
			Status = ConnectionStatus.NotConfigured;
		}
		/// <summary>
		/// Only the state and the Disconnected status change; the locks are left as they are.
		/// </summary>
		private void EnterInState_Configured()
		{
			_InternalState = ConnectionManagementState.Configured;
			Status = ConnectionStatus.Disconnected;
		}
		/// <summary>
		/// Parameters are unlocked so credentials can be edited, and Status is set before
		/// AuthenticationRequested and then RequireParameterConfiguration are raised, so their
		/// handlers see AuthenticationRequested.
		/// </summary>
		private void EnterInState_AuthenticationPending()
		{
			_InternalState = ConnectionManagementState.AuthenticationPending;
			UnLockConnectionParameters();
			Status = ConnectionStatus.AuthenticationRequested;
			if (AuthenticationRequested != null)
			{
				AuthenticationRequested(this);
			}
			if (RequireParameterConfiguration != null)
			{
				RequireParameterConfiguration(this);
			}
		}
		/// <summary>
		/// This is the point where the lock is taken, whether the connection is free or linked.
		/// </summary>
		private void EnterInState_Connecting()
		{
			_InternalState = ConnectionManagementState.Connecting;
			LockConnectionParameters();
			Status = ConnectionStatus.Connecting;
		}
		/// <summary>
		/// Does not lock; callers rely on having passed through Connecting, or lock first as the
		/// publisher link handler does from Configured.
		/// </summary>
		private void EnterInState_Connected()
		{
			_InternalState = ConnectionManagementState.Connected;
			Status = ConnectionStatus.Connected;
			if (OnConnected != null)
			{
				OnConnected(this);
			}
		}
		/// <summary>
		/// Unlocks before raising OnDisconnected, so handlers can already edit the parameters.
		/// </summary>
		private void EnterInState_Disconnected()
		{
			_InternalState = ConnectionManagementState.Disconnected;
			UnLockConnectionParameters();
			Status = ConnectionStatus.Disconnected;
			if (OnDisconnected != null)
			{
				OnDisconnected(this);
			}
		}
		/// <summary>
		/// Maps the last validation result to the shown status: SourceNotValidated or
		/// SourceBadFormat give BadFormat, SystemError keeps the current Status, and anything else,
		/// such as SourceNotFound, gives ConnectionError.
		/// </summary>
		private void EnterInState_InError()
		{
			_InternalState = ConnectionManagementState.InError;
			switch (_LastConnectionValidationStatus)
			{
				case SourceValidateConnectionStatus.SourceNotValidated:
				case SourceValidateConnectionStatus.SourceBadFormat:
					Status = ConnectionStatus.BadFormat;
					break;
				case SourceValidateConnectionStatus.SystemError:
					break;
				default:
					Status = ConnectionStatus.ConnectionError;
					break;
			}
		}

		private void FileBased_ConnectionRequested_StateHandling()
		{
			switch (QueryValidation())
			{
				case SourceValidateConnectionStatus.Valid:
					_InternalState = ConnectionManagementState.Connected;
					LockConnectionParameters();
					Status = ConnectionStatus.Connected;
					break;
				case SourceValidateConnectionStatus.AuthenticationRequiredAndPending:
					_InternalState = ConnectionManagementState.Connecting;
					LockConnectionParameters();
					Status = ConnectionStatus.Connecting;
					WhenAuthenticationRequested();
					if (AuthenticationRequested != null)
					{
						AuthenticationRequested(this);
					}
					break;
				case SourceValidateConnectionStatus.SourceReadError:
				case SourceValidateConnectionStatus.ContainerNotFound:
					_InternalState = ConnectionManagementState.InError;
					Status = ConnectionStatus.Connected;
					break;
				case SourceValidateConnectionStatus.SourceBadFormat:
					_InternalState = ConnectionManagementState.Disconnected;
					Status = ConnectionStatus.BadFormat;
					break;
				case SourceValidateConnectionStatus.SourceNotValidated:
				case SourceValidateConnectionStatus.SourceNotFound:
				case SourceValidateConnectionStatus.SourceAccessDenied:
					_InternalState = ConnectionManagementState.Disconnected;
					Status = ConnectionStatus.ConnectionError;
					Status = ConnectionStatus.Disconnected;
					break;
				case SourceValidateConnectionStatus.SystemError:
					break;
				default:
					break;
			}
		}

		private void Dynamic_ConnectionRequested_StateHandling()
		{
			_InternalState = ConnectionManagementState.Connecting;
			Status = ConnectionStatus.Connecting;
		}
		#endregion
	}
}
