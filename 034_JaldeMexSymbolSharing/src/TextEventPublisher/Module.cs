/*
 * Watches a symbols link and writes one line of text to a display window for each change that the
 * link's symbols, data types, groups and fields report. Setting AssociatedLink detaches from any
 * previous link, opens the window and hooks the root lists. The list-added handlers then hook each
 * new item and, for groups, the group's own lists, while the list-removing handlers unhook them.
 * Symbol handlers share _AutoSignature, which comes from the connection's "AutoSetSignature"
 * parameter, and the window must exist before any handler writes to it. Reading and updating
 * report NotSupported, and Publish only checks its caller and the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using JaldeMex.SymbolSharing.SDKHelpers;
using JaldeMex.SymbolSharing.Utility;
// The connection event types named under GenericEventInterface are the engine's own: its connections' events take them.
using GenericEventInterface = JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.TextEventPublisher
{
  /// <summary>
  /// The engine drives the module through its public members. The private handlers further down
  /// only write lines to _DisplayOutputForm and, for symbols and for symbol and data type groups,
  /// clear the item's modified flag on _AssociatedLink.
  /// </summary>
  public class Module : global::JaldeMex.SymbolSharing.SDKHelpers.IModuleExtension, IDisposable
  {
    #region Protected attributes

    [CLSCompliant(false)]
    protected string _Language;           // Language selected by user
    [CLSCompliant(false)]
    protected bool _Fileopened;            // Is the file opened ?.
    /// <summary>
    /// Holds the format passed to Initialize, which the AssociatedLinkFormat property reports back.
    /// </summary>
    [CLSCompliant(false)]
    protected LinkFormat _AssociatedLinkFormat;
    /// <summary>
    /// Only a ConnectionBase is stored here, because the ConnectionInfo setter rejects every other
    /// IConnectionTo type. While it is held, its events are wired to this module's handlers.
    /// </summary>
    [CLSCompliant(false)]
    protected ConnectionBase _ConnectionInfo;   // Connection parameters
    /// <summary>
    /// Starts true and is exposed read-only through NeedAllIntermediateSourceFiles.
    /// </summary>
    [CLSCompliant(false)]
    protected bool _NeedAllIntermediateVersions = true;


    /// <summary>
    /// Every change handler dereferences this link, so handlers must run only while a link is
    /// attached. The AssociatedLink setter changes it and keeps the event wiring in step with it.
    /// </summary>
    [CLSCompliant(false)]
    protected IInternalSymbolsLink _AssociatedLink;
    /// <summary>
    /// Created once in the constructor and handed out as the same instance by
    /// GetSymbolsContainerInformation, so a caller that changes the returned list changes the
    /// module's list.
    /// </summary>
    [CLSCompliant(false)]
    protected SymbolsContainerIdentifierList _ContainerInformation;
    /// <summary>
    /// Plain storage behind ListOfSymbols and ListOfDataTypes. The change handlers work on the
    /// link's own lists, not on these two fields.
    /// </summary>
    [CLSCompliant(false)]
    protected SymbolList _ListOfSymbols;
    [CLSCompliant(false)]
    protected DataTypeList _ListOfDataTypes;

    // Screen Display Output
    private DisplayOutput _DisplayOutputForm;
    /// <summary>
    /// Set by TheConnection_OnConfigurationChanged from the "AutoSetSignature" parameter. While it
    /// is true, every symbol handler except TheSymbol_OnSignatureChanged overwrites the symbol's
    /// Signature with the item's GetHashCode before logging, and TheSymbol_OnSignatureChanged
    /// returns at once.
    /// </summary>
    private bool _AutoSignature;

    #endregion

    #region Public Methods and Members

    /// <summary>
    /// The container list exists from construction on, so GetSymbolsContainerInformation does not
    /// return null unless a subclass replaces the protected field.
    /// </summary>
    public Module()
    {
      _ContainerInformation = new SymbolsContainerIdentifierList();
    }

    /// <summary>
    /// Stores the format that AssociatedLinkFormat reports. Because of the inequality test, a
    /// repeated call with the same value leaves the field untouched.
    /// </summary>
    public void Initialize(LinkFormat WithAssociatedLinkFormat)
    {
      if (_AssociatedLinkFormat != WithAssociatedLinkFormat) {
        _AssociatedLinkFormat = WithAssociatedLinkFormat;
      }    
    }

    /// <summary>
    /// Returns a new connection that is not attached to anything. It takes part in this module's
    /// events only once it is assigned to ConnectionInfo.
    /// </summary>
    public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
    {
      return new TextEventPublisherConnection(WhishedAccess);
    }

    /// <summary>
    /// Clones a connection of this module's own type: the copy keeps the source's Direction and
    /// receives each parameter value by name. A null argument also fails the type test, so it
    /// raises the same InvalidOperationException as a connection of another type.
    /// </summary>
    public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
    {
      if ((BasedOnThisConnection is TextEventPublisherConnection) == false)
        throw new InvalidOperationException("Connection is not an TextEventPublisherFileConnection ");

      TextEventPublisherConnection Result = new TextEventPublisherConnection(BasedOnThisConnection.Direction);
      // Copy parameters on result, only for the parameter supported by this result
      foreach (ConnectionParameter CPreview in BasedOnThisConnection.Parameters) {
        // Each parameter is looked up on the copy by the source parameter's Name, and only its
        // Value is assigned.
        Result.Parameters[CPreview.Name].Value = CPreview.Value;
      }

      return Result;
    }

    /// <summary>
    /// Changing the link means a detach followed by an attach. Assigning null only detaches and
    /// closes the window. Assigning a link opens the window, reports the link's root contents and
    /// subscribes to its events.
    /// </summary>
    public IInternalSymbolsLink AssociatedLink
    {
      get { return _AssociatedLink; }
      set
      {
        // DetachFromLink reads _AssociatedLink, so it has to run before the field is overwritten.
        // Otherwise the old link would keep calling this module's handlers.
        if (_AssociatedLink != null)
          DetachFromLink();

        _AssociatedLink = value;

        if (_AssociatedLink != null) {
          // AttachToLink creates the display window that the name and status handlers write to, so
          // it runs before the uniqueness flags are set on the new link.
          AttachToLink();
          // Asks the link to keep symbol and data type names unique from now on. The module does
          // not check names itself.
          _AssociatedLink.EnsureUniqueSymbolNames = true;
          _AssociatedLink.EnsureUniqueDataTypeNames = true;
        }

      }
    }

    /// <summary>
    /// Accepts three kinds of value. Null unhooks and clears the current connection, and a
    /// ConnectionBase replaces it. Any other IConnectionTo is reported through OnError, and the
    /// current connection is kept.
    /// </summary>
    public IConnectionTo ConnectionInfo
    {
      get { return _ConnectionInfo; }
      set
      {
        // For null, the validation and configuration handlers are removed from the old connection
        // before the reference is cleared.
        if (value == null) {
          if (_ConnectionInfo != null) {
            _ConnectionInfo.OnSubscribingValidateQuery -= new GenericEventInterface.ValidateConnectionEventHandler(ValidateSubscriberConnection);
            _ConnectionInfo.OnPublishingValidateQuery -= new GenericEventInterface.ValidateConnectionEventHandler(ValidatePublisherConnection);
            _ConnectionInfo.OnConfigurationChanged -= new GenericEventInterface.ConnectionParameterEventHandler(TheConnection_OnConfigurationChanged);
          }

          _ConnectionInfo = null;
          return;
        }

        ConnectionBase Info = value as ConnectionBase;
        if (Info != null) {
          // The previous connection's handlers are removed before switching, so its events no
          // longer reach this module.
          if (_ConnectionInfo != null) {
            _ConnectionInfo.OnSubscribingValidateQuery -= new GenericEventInterface.ValidateConnectionEventHandler(ValidateSubscriberConnection);
            _ConnectionInfo.OnPublishingValidateQuery -= new GenericEventInterface.ValidateConnectionEventHandler(ValidatePublisherConnection);
            _ConnectionInfo.OnConfigurationChanged -= new GenericEventInterface.ConnectionParameterEventHandler(TheConnection_OnConfigurationChanged);
          }
          _ConnectionInfo = Info;
          // From here on, status changes reach WhenConnectionStatusChange and "AutoSetSignature"
          // changes reach TheConnection_OnConfigurationChanged. Subscribe and publish validation
          // queries get this module's static answers.
          _ConnectionInfo.OnStatusChange += new ConnectionEventHandler(WhenConnectionStatusChange);
          Info.OnConfigurationChanged += new ConnectionParameterEventHandler(TheConnection_OnConfigurationChanged);
          _ConnectionInfo.OnPublishingValidateQuery += new ValidateConnectionEventHandler(ValidatePublisherConnection);
          _ConnectionInfo.OnSubscribingValidateQuery += new ValidateConnectionEventHandler(ValidateSubscriberConnection);
          return;
        }

        // Reached only when the value is neither null nor a ConnectionBase. _ConnectionInfo keeps
        // its previous value.
        OnError(this, global::JaldeMex.SymbolSharing.SDKHelpers.ErrorCodes.ConnectionNotValid, "Invalid connection object");
      }
    }
    public LinkFormat AssociatedLinkFormat
    {
      get { return _AssociatedLinkFormat; }
    }
    public SymbolsContainerIdentifier SourceSymbolContainer { get; set;}

    public SymbolList ListOfSymbols
    {
      get { return _ListOfSymbols; }
      set { _ListOfSymbols = value; }
    }

    public DataTypeList ListOfDataTypes
    {
      get { return _ListOfDataTypes; }
      set
      {
        _ListOfDataTypes = value;
      }
    }

    /// <summary>
    /// Reports the field, which starts at true.
    /// </summary>
    public bool NeedAllIntermediateSourceFiles
    {
      get { return _NeedAllIntermediateVersions; }
    }
    /// <summary>
    /// Always true: the module only reacts to live change events. Update returns NotSupported and
    /// UpdateWithCachedFile returns false.
    /// </summary>
    public bool IsOnlyDynamicUpdate
    {
      get { return true; }
    }
    #region Method / Function

    public event ModuleStateEventHandler OnSourceModified;
    public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
    public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
    /// <summary>
    /// Raised by the ConnectionInfo setter with ErrorCodes.ConnectionNotValid when it receives a
    /// connection of the wrong type.
    /// </summary>
    public event ModuleErrorHandler OnError;
    public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
    #endregion
    /// <summary>
    /// Closes and releases the display window, then unhooks handlers from the connection and drops
    /// the reference. The form's _CanClose flag is set before Close, the same sequence that Close
    /// and DetachFromLink use.
    /// </summary>
    public void Dispose()
    {
      if (_DisplayOutputForm != null) {
        _DisplayOutputForm._CanClose = true;
        _DisplayOutputForm.Close();
        _DisplayOutputForm.Dispose();
        _DisplayOutputForm = null;
      }
      if (_ConnectionInfo != null) {
        _ConnectionInfo.OnSubscribingValidateQuery -= new GenericEventInterface.ValidateConnectionEventHandler(ValidateSubscriberConnection);
        _ConnectionInfo.OnConfigurationChanged -= new GenericEventInterface.ConnectionParameterEventHandler(TheConnection_OnConfigurationChanged);
      }

      _ConnectionInfo = null;
    }

    /// <summary>
    /// Returns the module's own list instance rather than a snapshot, so the caller sees later
    /// changes made to it.
    /// </summary>
    public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
    {
      // If the file is not opened, we cannot retreive the containers information. 
      if (_Fileopened == false)
        return _ContainerInformation;

      return _ContainerInformation;
    }



    /// <summary>
    /// Closes the window and disposes the connection. _ConnectionInfo still refers to the disposed
    /// connection, so a later Dispose still unhooks the handlers from it.
    /// </summary>
    public void Close()
    {
      if (_DisplayOutputForm != null) {
        _DisplayOutputForm._CanClose = true;
        _DisplayOutputForm.Close();
        _DisplayOutputForm.Dispose();
        _DisplayOutputForm = null;
      }

      if (_ConnectionInfo != null) {
        _ConnectionInfo.Dispose();
      }
    }

    /// <summary>
    /// Both suspend and resume are empty, so change events keep reaching the display between the
    /// two calls.
    /// </summary>
    public void SuspendEvents()
    {
    }

    public void ResumeEvents()
    {

    }

    /// <summary>
    /// Extension point: GetModuleSettings passes a freshly created empty XmlDocument here, and a
    /// subclass can fill it. The base version leaves the document unchanged.
    /// </summary>
    protected virtual void OnGetSpecificModulesettings(XmlDocument TheSettings)
    {
      return;
    }
    /// <summary>
    /// The module only publishes, so reading from a source is reported as NotSupported. This
    /// matches ValidateSubscriberConnection, which refuses subscribe connections.
    /// </summary>
    public SubscribeResult Read()
    {
      return global::JaldeMex.SymbolSharing.SDKHelpers.SubscribeResult.NotSupported;
    }

    /// <summary>
    /// Compares the public key of the assembly that called this method with _ExpectedSignatureKey,
    /// byte by byte. Any difference in length or content returns BadLink before the link is used.
    /// </summary>
    public PublishResult Publish()
    {
      byte[] PublicKey = System.Reflection.Assembly.GetCallingAssembly().GetName().GetPublicKey();
      if (!PublicKey.SequenceEqual(_ExpectedSignatureKey)) {
        return PublishResult.BadLink;
      }
      // Uses the link's own format and connection, and the three-argument overload does the rest.
      return this.Publish(_AssociatedLink.Format, _AssociatedLink.Connection);
    }
    /// <summary>
    /// Makes the same caller key check as the parameterless overload, but publishes over the given
    /// connection with the link's format.
    /// </summary>
    public PublishResult Publish(IConnectionTo WithConnection)
    {
      byte[] PublicKey = System.Reflection.Assembly.GetCallingAssembly().GetName().GetPublicKey();
      if (!PublicKey.SequenceEqual(_ExpectedSignatureKey)) {
        return PublishResult.BadLink;
      }
      return this.Publish(_AssociatedLink.Format, WithConnection);
    }
    /// <summary>
    /// Throws InvalidOperationException when no link is attached and otherwise reports Done. The
    /// two overloads above reach it only after their key check.
    /// </summary>
    public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
    {
      PublishResult Result = PublishResult.Done;

      if (this._AssociatedLink == null)
        throw new InvalidOperationException("Link Is Null");
      return Result;
    }

    /// <summary>
    /// Subscribing is not offered, so updates are refused in the same way as Read.
    /// </summary>
    public SubscribeResult Update()
    {
      return SubscribeResult.NotSupported;
    }
 
    /// <summary>
    /// There is no cached-file handling: every file name gives false.
    /// </summary>
    public bool UpdateWithCachedFile(string FileName)
    {
      return false;
    }

    #endregion

    #region Events Handlers

    // Public key expected from the calling SDK assembly
    private static byte[] _ExpectedSignatureKey = {
         0 /* PLACEHOLDER_PUBLIC_KEY */
      };
    /// <summary>
    /// Static because it reads no module state. The ConnectionInfo setter wires it to
    /// OnSubscribingValidateQuery, and it throws for every subscribe validation query.
    /// </summary>
    private static SourceValidateConnectionStatus ValidateSubscriberConnection(IConnectionTo TheConnection)
    {
      throw new InvalidOperationException("TextEventPublisher do not supports Subscribing");
    }

    /// <summary>
    /// Answers every publish validation query with UnsupportedFeature.
    /// </summary>
    private static SourceValidateConnectionStatus ValidatePublisherConnection(IConnectionTo TheConnection)
    {
      return SourceValidateConnectionStatus.UnsupportedFeature;
    }

    /// <summary>
    /// Builds a new empty XmlDocument on each call and lets OnGetSpecificModulesettings fill it.
    /// </summary>
    private void GetModuleSettings()
    {
      XmlDocument Doc = new XmlDocument();
      OnGetSpecificModulesettings(Doc);
      return;
    }

    /// <summary>
    /// Only the "AutoSetSignature" parameter matters, and other parameters are ignored. Its value
    /// must equal "true" exactly, in an ordinal, case-sensitive comparison, so a value such as
    /// "True" or "1" turns auto-signature off.
    /// </summary>
    private void TheConnection_OnConfigurationChanged(ConnectionParameter Sender)
    {
      if (Sender.Name == "AutoSetSignature")
        _AutoSignature = Sender.Value == "true";
    }

    /// <summary>
    /// Reports the link's current root contents and fills the window's labels. It then subscribes
    /// to the link and its root lists.
    /// </summary>
    private void AttachToLink()
    {
      // The window is created and shown only when none is open, so re-attaching while one exists
      // reuses it.
      if (_DisplayOutputForm == null) {
        _DisplayOutputForm = new DisplayOutput();
        _DisplayOutputForm.Show();
      }

      // Counts cover only the root lists. A link with 3 data types and no symbols writes "3
      // DataType Elements in Root" and nothing for symbols.
      if (_AssociatedLink.DataTypes.Count > 0) {
        _DisplayOutputForm.AddToDisplay(_AssociatedLink.DataTypes.Count.ToString() + " DataType Elements in Root");
      }

      if (_AssociatedLink.Symbols.Count > 0) {
        _DisplayOutputForm.AddToDisplay(_AssociatedLink.Symbols.Count.ToString() + " Symbol Elements in Root");
      }

      // Called directly with null arguments, so the labels are filled before any event fires. Both
      // handlers ignore their arguments and read _AssociatedLink, which is already set.
      AssociatedLinkNameChanged(null,null);
      WhenAssociatedLink_OnSymbolsLinkSourceApplicativeStatusChanged(null,null);
      // Only the root lists are subscribed here. Lists inside groups are subscribed when the group
      // is reported as added.
      _AssociatedLink.OnSymbolsLinkSourceApplicativeStatusChanged += new LinkEventHandler(WhenAssociatedLink_OnSymbolsLinkSourceApplicativeStatusChanged);
      _AssociatedLink.DataTypes.OnElementAdded += new DataTypesListEventHandler(DataTypeList_OnElementAdded);
      _AssociatedLink.DataTypes.OnElementRemoving += new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
      _AssociatedLink.Symbols.OnElementAdded += new SymbolListEventHandler(SymbolList_OnElementAdded);
      _AssociatedLink.Symbols.OnElementRemoving += new SymbolListEventHandler(SymbolList_OnElementRemoving);
      _AssociatedLink.OnNameChanged += new LinkEventHandler(AssociatedLinkNameChanged);
      _AssociatedLink.OnLinkInformationChanged += new LinkEventHandler(AssociatedLinkLinkInformationChanged);
      // Fills the manufacturer label after the subscriptions, so later information changes
      // overwrite it through the same handler.
      AssociatedLinkLinkInformationChanged(null, null);
    }

    /// <summary>
    /// Undoes AttachToLink's link and root-list subscriptions, then closes the window. It must be
    /// called while _AssociatedLink still refers to the old link.
    /// </summary>
    private void DetachFromLink()
    {
      _AssociatedLink.DataTypes.OnElementAdded -= new DataTypesListEventHandler(DataTypeList_OnElementAdded);
      _AssociatedLink.DataTypes.OnElementRemoving -= new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
      _AssociatedLink.Symbols.OnElementAdded -= new SymbolListEventHandler(SymbolList_OnElementAdded);
      _AssociatedLink.Symbols.OnElementRemoving -= new SymbolListEventHandler(SymbolList_OnElementRemoving);
      _AssociatedLink.OnSymbolsLinkSourceApplicativeStatusChanged -= new LinkEventHandler(WhenAssociatedLink_OnSymbolsLinkSourceApplicativeStatusChanged);
      _AssociatedLink.OnNameChanged -= new LinkEventHandler(AssociatedLinkNameChanged);
      _AssociatedLink.OnLinkInformationChanged -= new LinkEventHandler(AssociatedLinkLinkInformationChanged);
      // The window is closed only after the unsubscriptions, so no link event can reach a handler
      // that writes to a form that is gone.
      if (_DisplayOutputForm != null) {
        _DisplayOutputForm._CanClose = true;
        _DisplayOutputForm.Close();
        _DisplayOutputForm.Dispose();
        _DisplayOutputForm = null;
      }
    }

    /// <summary>
    /// The only link handler that checks for a missing window. The label shows Manufacturer and
    /// EngineeringTool joined by a space.
    /// </summary>
    private void AssociatedLinkLinkInformationChanged(object Obj, ISymbolsLink LinkInfo)
    {
      if (_DisplayOutputForm != null){
        _DisplayOutputForm.UIManufacturer.Text = _AssociatedLink.Manufacturer + " " + _AssociatedLink.EngineeringTool;
      }
    }

    /// <summary>
    /// Has no window check. It relies on AttachToLink creating the window first and on
    /// DetachFromLink unsubscribing before closing it. A link named Line1 with ApplicativeID A7
    /// gives "Link Name: Line1 -- A7".
    /// </summary>
    private void AssociatedLinkNameChanged(object Obj, ISymbolsLink LinkInfo)
    {
      _DisplayOutputForm.UILinkName.Text = "Link Name: " + _AssociatedLink.Name + " -- " + _AssociatedLink.ApplicativeID;
    }

    /// <summary>
    /// Subscribed to OnStatusChange in the ConnectionInfo setter. Status changes are not logged.
    /// </summary>
    private void WhenConnectionStatusChange(IConnectionTo TheConnection)
    {
    }

    /// <summary>
    /// Shows the link's source applicative status by its PrimaryName. Like the name handler, it
    /// needs the window to exist.
    /// </summary>
    private void WhenAssociatedLink_OnSymbolsLinkSourceApplicativeStatusChanged(Object Source, ISymbolsLink LinkInfo)
    {
      _DisplayOutputForm.UILInkSourceStatus.Text = "Source Applicative Status: " + _AssociatedLink.SymbolsLinkSourceApplicativeStatus.PrimaryName();
    }

    #region Symbol List Events Handler
    /// <summary>
    /// Mirrors SymbolList_OnElementAdded. Every handler added there must be removed here, or the
    /// removed item would keep writing to the window.
    /// </summary>
    private void SymbolList_OnElementRemoving(SymbolList TheList, IItemCommonProperties Element)
    {
      if (Element is SymbolsGroup) {
        SymbolsGroup SymbolsGroupElement = Element as SymbolsGroup;
        // While OwnerIsChanging is true the line is not written, but the handlers are still
        // removed below.
        if (Element.OwnerIsChanging == false)
          _DisplayOutputForm.AddToDisplay(Element.ID + " SymbolsGroup Removed (" + Element.FullName + ")");
        SymbolsGroupElement.OnNameChanged -= new ItemCommonPropertiesEventHandler(SymbolsGroup_OnNameChanged);
        SymbolsGroupElement.OnParentGroupChanged -= new SymbolsGroupEventHandler(SG_OnParentGroupChanged);
        SymbolsGroupElement.OnCommentChanged -= new ItemCommonPropertiesEventHandler(Group_OnCommentChanged);
        SymbolsGroupElement.OnOriginChanged -= new ItemCommonPropertiesEventHandler(Group_OnOriginChanged);
        // Once the group's own list is unhooked, later additions and removals inside that group
        // are no longer reported.
        SymbolsGroupElement.Symbols.OnElementAdded -= new SymbolListEventHandler(SymbolList_OnElementAdded);
        SymbolsGroupElement.Symbols.OnElementRemoving -= new SymbolListEventHandler(SymbolList_OnElementRemoving);
        return;
      }

      // Any element that is not a SymbolsGroup is treated as a Symbol.
      Symbol SymbolElement = Element as Symbol;
      if (Element.OwnerIsChanging == false)
        _DisplayOutputForm.AddToDisplay(Element.ID + " Symbol Removed (" + Element.FullName + ")");
      // Removing a C# delegate matches on target and method, so these new delegate instances
      // remove the ones created in SymbolList_OnElementAdded.
      SymbolElement.OnNameChanged -= new ItemCommonPropertiesEventHandler(Symbol_OnNameChanged);
      SymbolElement.OnCommentChanged -= new ItemCommonPropertiesEventHandler(TheSymbol_OnCommentChanged);
      SymbolElement.OnOriginChanged -= new ItemCommonPropertiesEventHandler(TheSymbol_OnOriginChanged);
      SymbolElement.OnItemExtensionChanged -= new ItemCommonPropertiesEventHandler(TheSymbol_OnItemExtensionChanged);
      SymbolElement.OnGroupOwnerChanged -= new SymbolsListItemEventHandler(TheSymbol_OnGroupOwnerChanged);
      SymbolElement.OnAccessModeChanged -= new SymbolsListItemEventHandler(TheSymbol_OnAccessModeChanged);
      SymbolElement.OnBitsDefinitionChanged -= new SymbolsListItemEventHandler(TheSymbol_OnBitsDefinitionChanged);
      SymbolElement.OnSignatureChanged -= new ItemCommonPropertiesEventHandler(TheSymbol_OnSignatureChanged);
      SymbolElement.OnStringLengthChanged -= new SymbolsListItemEventHandler(TheSymbol_OnStringLengthChanged);
      SymbolElement.OnAddressChanged -= new SymbolsListItemEventHandler(TheSymbol_OnSymbolAddressChanged);
      SymbolElement.OnSymbolDataTypeChanged -= new SymbolsListItemEventHandler(TheSymbol_OnSymbolDataTypeChanged);
      SymbolElement.OnSymbolRangeDefinitionChanged -= new SymbolsListItemEventHandler(TheSymbol_OnSymbolRangeDefinitionChanged);
      SymbolElement.OnDataTypeKindChanged -= new SymbolsListItemEventHandler(TheSymbol_OnSymbolTypeKindChanged);
      SymbolElement.OnSynchronousChanged -= new SymbolsListItemEventHandler(TheSymbol_OnSynchronousChanged);
      SymbolElement.OnUnitChanged -= new SymbolsListItemEventHandler(TheSymbol_OnUnitChanged);
      SymbolElement.OnUserVisibleTypeNameChanged -= new SymbolsListItemEventHandler(TheSymbol_OnUserVisibleTypeNameChanged);
      SymbolElement.OnValueModificationRateChanged -= new SymbolsListItemEventHandler(TheSymbol_OnValueModificationRateChanged);
    }

    /// <summary>
    /// Clears the item's modified flag, works out a parent label, writes the line unless
    /// OwnerIsChanging is true, then subscribes to the item's events. Groups also get their own
    /// Symbols list hooked, so items added inside a group at any depth come back into this same
    /// method.
    /// </summary>
    private void SymbolList_OnElementAdded(SymbolList TheList, IItemCommonProperties Element)
    {
      String ParentName = "Root";
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(Element);
      if (Element is SymbolsGroup) {
        SymbolsGroup SymbolsGrp = Element as SymbolsGroup;

        // The parent label is the parent group's "ID:FullName", or "Root". A group with ID 12
        // named Motors, added under group 4 whose FullName is Plant, gives "12 SymbolsGroup Added
        // (Motors) in 4:Plant".
        if (SymbolsGrp.ParentGroup != null)
          ParentName = SymbolsGrp.ParentGroup.ID + ":" + SymbolsGrp.ParentGroup.FullName;

        // When OwnerIsChanging is true only the line is skipped; the subscriptions below still
        // happen.
        if (Element.OwnerIsChanging == false)
          _DisplayOutputForm.AddToDisplay(SymbolsGrp.ID + " SymbolsGroup Added (" + SymbolsGrp.Name + ") in " + ParentName);
        SymbolsGrp.OnNameChanged += new ItemCommonPropertiesEventHandler(SymbolsGroup_OnNameChanged);
        SymbolsGrp.OnParentGroupChanged += new SymbolsGroupEventHandler(SG_OnParentGroupChanged);
        SymbolsGrp.OnCommentChanged += new ItemCommonPropertiesEventHandler(Group_OnCommentChanged);
        SymbolsGrp.OnOriginChanged += new ItemCommonPropertiesEventHandler(Group_OnOriginChanged);
        // Hooking the group's own list to these same two handlers is what carries the tracking
        // down into nested groups.
        SymbolsGrp.Symbols.OnElementAdded += new SymbolListEventHandler(SymbolList_OnElementAdded);
        SymbolsGrp.Symbols.OnElementRemoving += new SymbolListEventHandler(SymbolList_OnElementRemoving);
        return;
      }

      Symbol TheSymbol = Element as Symbol;
      // Symbols take their parent label from GroupOwner, in the same "ID:FullName" or "Root"
      // format as groups.
      if (TheSymbol.GroupOwner != null)
        ParentName = TheSymbol.GroupOwner.ID + ":" + TheSymbol.GroupOwner.FullName;

      if (Element.OwnerIsChanging == false)
        _DisplayOutputForm.AddToDisplay(TheSymbol.ID + " Symbol Added (" + TheSymbol.Name + ") in " + ParentName);
      // Seventeen handlers are attached here, and SymbolList_OnElementRemoving removes the same
      // seventeen, so a handler added here needs its removal added there.
      TheSymbol.OnNameChanged += new ItemCommonPropertiesEventHandler(Symbol_OnNameChanged);
      TheSymbol.OnCommentChanged += new ItemCommonPropertiesEventHandler(TheSymbol_OnCommentChanged);
      TheSymbol.OnOriginChanged += new ItemCommonPropertiesEventHandler(TheSymbol_OnOriginChanged);
      TheSymbol.OnItemExtensionChanged += new ItemCommonPropertiesEventHandler(TheSymbol_OnItemExtensionChanged);
      TheSymbol.OnGroupOwnerChanged += new SymbolsListItemEventHandler(TheSymbol_OnGroupOwnerChanged);
      TheSymbol.OnAccessModeChanged += new SymbolsListItemEventHandler(TheSymbol_OnAccessModeChanged);
      TheSymbol.OnBitsDefinitionChanged += new SymbolsListItemEventHandler(TheSymbol_OnBitsDefinitionChanged);
      TheSymbol.OnSignatureChanged += new ItemCommonPropertiesEventHandler(TheSymbol_OnSignatureChanged);
      TheSymbol.OnStringLengthChanged += new SymbolsListItemEventHandler(TheSymbol_OnStringLengthChanged);
      TheSymbol.OnAddressChanged += new SymbolsListItemEventHandler(TheSymbol_OnSymbolAddressChanged);
      TheSymbol.OnSymbolDataTypeChanged += new SymbolsListItemEventHandler(TheSymbol_OnSymbolDataTypeChanged);
      TheSymbol.OnSymbolRangeDefinitionChanged += new SymbolsListItemEventHandler(TheSymbol_OnSymbolRangeDefinitionChanged);
      TheSymbol.OnDataTypeKindChanged += new SymbolsListItemEventHandler(TheSymbol_OnSymbolTypeKindChanged);
      TheSymbol.OnSynchronousChanged += new SymbolsListItemEventHandler(TheSymbol_OnSynchronousChanged);
      TheSymbol.OnUnitChanged += new SymbolsListItemEventHandler(TheSymbol_OnUnitChanged);
      TheSymbol.OnUserVisibleTypeNameChanged += new SymbolsListItemEventHandler(TheSymbol_OnUserVisibleTypeNameChanged);
      TheSymbol.OnValueModificationRateChanged += new SymbolsListItemEventHandler(TheSymbol_OnValueModificationRateChanged);
    }

    private void Group_OnCommentChanged(IItemCommonProperties TheItem)
    {
      // Clears the modified flag before logging, like the other symbol group handlers. The comment
      // is written through its ToString.
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // Symbol groups only: a data types group's comment goes to DataTypesGroupOnCommentChanged.
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Comment Modified :" + TheItem.Comment.ToString());
    }

    private void Group_OnOriginChanged(IItemCommonProperties TheItem)
    {
      // Shared by symbol groups and data types groups: each clears the flag through its own list.
      if (TheItem is DataTypesGroup)
        _AssociatedLink.ResetDataTypeListItemModifiedFlag(TheItem);
      else
        _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // The new origin is written by its PrimaryName.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Origin Modified :" + TheItem.Origin.PrimaryName());
    }
   
    /// <summary>
    /// Logs the group's short Name, whereas the removal line uses FullName.
    /// </summary>
    private void SymbolsGroup_OnNameChanged(IItemCommonProperties TheItem)
    {
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);

      _DisplayOutputForm.AddToDisplay(TheItem.ID + " SymbolsGroup Renamed (" + TheItem.Name + ")");

    }
    /// <summary>
    /// The parent label here uses the parent's Name, not FullName as when the group was added.
    /// Group 12 moved under group 4 named Plant writes "12 SymbolsGroup Parent changed to 4:Plant".
    /// </summary>
    private void SG_OnParentGroupChanged(SymbolsGroup TheGroup)
    {
      String ParentName = "Root";
      if (TheGroup.ParentGroup != null)
        ParentName = TheGroup.ParentGroup.ID + ":" + TheGroup.ParentGroup.Name;

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheGroup);

      _DisplayOutputForm.AddToDisplay(TheGroup.ID + " SymbolsGroup Parent changed to " + ParentName);

    }

    /// <summary>
    /// Name handler for symbols. Its group branch writes the group's FullName and returns before
    /// any signature handling.
    /// </summary>
    private void Symbol_OnNameChanged(IItemCommonProperties TheItem)
    {
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);

      if (TheItem is SymbolsGroup) {
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " SymbolsGroup Renamed (" + TheItem.FullName + ")");
        return;
      }

      // With auto-signature on, Signature becomes the item's GetHashCode before logging, so the
      // line shows the new value. TheSymbol_OnSignatureChanged stays silent meanwhile.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();

      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Symbol Renamed (" + TheItem.FullName + ") - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnUserVisibleTypeNameChanged(IItemCommonProperties TheItem)
    {
      // The symbol property handlers from here down share one order: set the signature if
      // auto-signature is on, clear the modified flag, then log the new value followed by the
      // signature.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " UserVisibleTypeName Modified : " + (TheItem as Symbol).UserVisibleTypeName  + " - " + (TheItem as Symbol).Signature);
    }

    /// <summary>
    /// The rate is written through its ToString, followed by the current signature.
    /// </summary>
    private void TheSymbol_OnValueModificationRateChanged(IItemCommonProperties TheItem)
    {
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " ValueModificationRate Modified : " + (TheItem as Symbol).ValueModificationRate.ToString() + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnUnitChanged(IItemCommonProperties TheItem)
    {
      // A null Unit is concatenated as empty text, so the line still appears.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Unit Modified : " + (TheItem as Symbol).Unit + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnSynchronousChanged(IItemCommonProperties TheItem)
    {
      // Synchronous is written by concatenating its value.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Synchronous Modified : " + ((Symbol)TheItem).Synchronous + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnSymbolTypeKindChanged(IItemCommonProperties TheItem)
    {
      Symbol Tsbl = TheItem as Symbol;
      if (_AutoSignature)
        Tsbl.Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // The line is written only for kinds whose enum value is at or below ComplexDataType. The
      // signature and modified flag above are updated for every kind.
      DataTypeKind Kind = Tsbl.DataTypeKind;
      // Kind Should be Elementarys Only
      if (Kind <= DataTypeKind.ComplexDataType) {
        this._DisplayOutputForm.AddToDisplay(TheItem.ID + " SymbolTypeKind Modified : " + Tsbl.DataTypeKind.PrimaryName() + " - " + (TheItem as Symbol).Signature);
      }

    }

    private void TheSymbol_OnSymbolRangeDefinitionChanged(IItemCommonProperties TheItem)
    {
      Symbol Tsbl = TheItem as Symbol;
      // An item that is not a Symbol first gets an ">>Error<<" line naming this handler.
      if (Tsbl == null)
        this._DisplayOutputForm.AddToDisplay(">>Error<< " + TheItem.ID + " Item is not a Symbol in TheSymbol_OnSymbolRangeDefinitionChanged.");
      if (_AutoSignature)
        Tsbl.Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // A null RangeDefinition is reported as "Suppressed" instead of being written out.
      if (Tsbl.RangeDefinition != null)
        this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Symbol RangeDefinition Modified : " + Tsbl.RangeDefinition.ToString() + " - " + Tsbl.Signature);
      else
        this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Symbol RangeDefinition Suppressed  - " + Tsbl.Signature);
    }

    private void TheSymbol_OnSymbolDataTypeChanged(IItemCommonProperties TheItem)
    {
      Symbol Tsbl = TheItem as Symbol;
      if (_AutoSignature)
        Tsbl.Signature = TheItem.GetHashCode();

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // Nothing is written when AttachedType becomes null, although the signature and flag are
      // still updated. Otherwise the line shows the new type's ID and Name.
      if (Tsbl.AttachedType != null)
        this._DisplayOutputForm.AddToDisplay(TheItem.ID + " AttachedType Modified : " + Tsbl.AttachedType.ID + ", " + Tsbl.AttachedType.Name + " - " + (TheItem as Symbol).Signature );
    }

    private void TheSymbol_OnSymbolAddressChanged(IItemCommonProperties TheItem)
    {
      // The address is written by concatenating its value, followed by the signature.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " SymbolAddress Modified : " + (TheItem as Symbol).Address + " - " + (TheItem as Symbol).Signature );
    }

    private void TheSymbol_OnStringLengthChanged(IItemCommonProperties TheItem)
    {
      // StringLength is written by concatenating its value, followed by the signature.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " StringLength Modified : " + (TheItem as Symbol).StringLength + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnSignatureChanged(IItemCommonProperties TheItem)
    {
      // With auto-signature on, this handler returns before clearing the flag or logging, so
      // signatures set by the other handlers appear only in their own lines. With it off, a
      // signature set from elsewhere is logged here.
      if (_AutoSignature)
        return;  //Deuxieme passage uniquement

      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Signature Modified : " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnBitsDefinitionChanged(IItemCommonProperties TheItem)
    {
      // BitsDefinition is written by concatenating its value.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " BitsDefinition Modified : " + (TheItem as Symbol).BitsDefinition + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnAccessModeChanged(IItemCommonProperties TheItem)
    {
      // The access mode is written by its PrimaryName.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " AccessMode Modified : " + (TheItem as Symbol).Access.PrimaryName() + " - " + (TheItem as Symbol).Signature);
    }


    private void TheSymbol_OnGroupOwnerChanged(IItemCommonProperties TheItem)
    {
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // A null GroupOwner means the symbol now sits at the root. Otherwise the line names the new
      // group's FullName.
      if ((TheItem as Symbol).GroupOwner != null)
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " Symbol (" + (TheItem as Symbol).FullName + ") moved to group :" + (TheItem as Symbol).GroupOwner.FullName);
      else
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " Symbol (" + (TheItem as Symbol).FullName + ") moved to Root");
    }

    private void TheSymbol_OnCommentChanged(IItemCommonProperties TheItem)
    {
      // The comment is written through its ToString, followed by the signature.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Comment Modified : " + TheItem.Comment.ToString() + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnOriginChanged(IItemCommonProperties TheItem)
    {
      // The origin is written by its PrimaryName, followed by the signature.
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Origin Modified : " + TheItem.Origin.PrimaryName()  + " - " + (TheItem as Symbol).Signature);
    }

    private void TheSymbol_OnItemExtensionChanged(IItemCommonProperties TheItem)
    {
      if (_AutoSignature)
        (TheItem as Symbol).Signature = TheItem.GetHashCode();
      _AssociatedLink.ResetSymbolsListItemModifiedFlag(TheItem);
      // The null-conditional call turns a null ItemExtension into empty text in the line.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " ItemExtension Modified : " + TheItem.ItemExtension?.ToString()  + " - " + (TheItem as Symbol).Signature);
    }

    #endregion

    #region DataTypeList Events Handler
    /// <summary>
    /// The data type counterpart of SymbolList_OnElementAdded. The flag is cleared through
    /// ResetDataTypeListItemModifiedFlag, groups get their nested DataTypes list hooked, and data
    /// types get the common handlers plus those for their kind.
    /// </summary>
    private void DataTypeList_OnElementAdded(DataTypeList TheList, IItemCommonProperties TheItem)
    {
      String ParentName = "Root";
      _AssociatedLink.ResetDataTypeListItemModifiedFlag(TheItem);
      if (TheItem is DataTypesGroup) {
        DataTypesGroup TheDataTypeGroup = TheItem as DataTypesGroup;
        // Data type group labels use the parent's "ID:Name". A group added under group 3 named
        // Drives ends with "in 3:Drives".
        if (TheDataTypeGroup.ParentGroup != null)
          ParentName = TheDataTypeGroup.ParentGroup.ID + ":" + TheDataTypeGroup.ParentGroup.Name;
        if (TheItem.OwnerIsChanging == false)
          _DisplayOutputForm.AddToDisplay(TheItem.ID + " DataTypes Group Added (" + TheItem.Name + ") in " + ParentName);
        TheDataTypeGroup.OnNameChanged += new ItemCommonPropertiesEventHandler(DataTypesGroup_OnNameChanged);
        TheDataTypeGroup.OnParentGroupChanged += new DataTypesListItemEventHandler(DataTypesGroup_OnParentGroupChanged);
        TheDataTypeGroup.OnCommentChanged += new ItemCommonPropertiesEventHandler(DataTypesGroupOnCommentChanged);
        // Shares Group_OnOriginChanged with symbol groups. Its type test sends a DataTypesGroup to
        // the data type list's flag reset.
        TheDataTypeGroup.OnOriginChanged += new ItemCommonPropertiesEventHandler(Group_OnOriginChanged);
        // Hooking the nested list sends data types added inside this group back to this same
        // method.
        TheDataTypeGroup.DataTypes.OnElementAdded += new DataTypesListEventHandler(DataTypeList_OnElementAdded);
        TheDataTypeGroup.DataTypes.OnElementRemoving += new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
        return;
      }

      // Any element that is not a DataTypesGroup is treated as a DataTypeBase.
      DataTypeBase TheDataType = TheItem as DataTypeBase;
      // The parent label uses the owner group's "ID:Name", or "Root" when there is no owner.
      if (TheDataType.GroupOwner != null)
        ParentName = TheDataType.GroupOwner.ID + ":" + TheDataType.GroupOwner.Name;
      if (TheItem.OwnerIsChanging == false)
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " DataType Added (" + TheItem.Name + ") in " + ParentName);
      // Eleven common handlers are attached here. DataTypeList_OnElementRemoving must remove the
      // same eleven.
      TheDataType.OnNameChanged += new ItemCommonPropertiesEventHandler(DataTypeBase_OnNameChanged);
      TheDataType.OnGroupOwnerChanged += new DataTypeEventHandler(DataTypeBase_OnGroupOwnerChanged);
      TheDataType.OnCommentChanged += new ItemCommonPropertiesEventHandler(DataTypeBase_OnCommentModified);
      TheDataType.OnOriginChanged += new ItemCommonPropertiesEventHandler(DataTypeBase_OnOriginModified);
      TheDataType.OnSignatureChanged += new ItemCommonPropertiesEventHandler(DataTypeBase_OnSignatureChanged);
      TheDataType.OnSynchronousChanged += new DataTypeEventHandler(DataTypeBase_OnSynchronousChanged);
      TheDataType.OnUnitChanged += new DataTypeEventHandler(DataTypeBase_OnUnitChanged);
      TheDataType.OnAccessModeChanged += new DataTypeEventHandler(DataTypeBase_OnAccessModeChanged);
      TheDataType.OnDataTypeReplaced += new DataTypeReplacedEventHandler(DataTypeBase_OnDataTypeReplaced);
      TheDataType.OnExternDataSizeChanged += new DataTypeEventHandler(DataTypeBase_OnExternDataSizeChanged);
      TheDataType.OnItemExtensionChanged += new ItemCommonPropertiesEventHandler(DataTypeBase_OnItemExtensionChanged);

      // Adds the handlers for the type's Kind after the common ones.
      AttachToDataTypeSpecificEvents(TheDataType);
    }

    /// <summary>
    /// Mirrors DataTypeList_OnElementAdded, including the OwnerIsChanging test that suppresses only
    /// the log line.
    /// </summary>
    private void DataTypeList_OnElementRemoving(DataTypeList TheList, IItemCommonProperties TheItem)
    {
      if (TheItem is DataTypesGroup) {
        DataTypesGroup TheDataTypeGroup = TheItem as DataTypesGroup;
        if (TheItem.OwnerIsChanging == false)
          _DisplayOutputForm.AddToDisplay(TheItem.ID + " DataTypes Group Removed (" + TheItem.Name + ")");
        // These four group handlers and the two nested-list handlers match the six attached in
        // DataTypeList_OnElementAdded.
        TheDataTypeGroup.OnNameChanged -= new ItemCommonPropertiesEventHandler(DataTypesGroup_OnNameChanged);
        TheDataTypeGroup.OnParentGroupChanged -= new DataTypesListItemEventHandler(DataTypesGroup_OnParentGroupChanged);
        TheDataTypeGroup.OnCommentChanged -= new ItemCommonPropertiesEventHandler(DataTypesGroupOnCommentChanged);
        TheDataTypeGroup.OnOriginChanged -= new ItemCommonPropertiesEventHandler(Group_OnOriginChanged);
        TheDataTypeGroup.DataTypes.OnElementAdded -= new DataTypesListEventHandler(DataTypeList_OnElementAdded);
        TheDataTypeGroup.DataTypes.OnElementRemoving -= new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
        return;
      }

      DataTypeBase TheDataType = TheItem as DataTypeBase;
      if (TheItem.OwnerIsChanging == false)
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " DataType Removed (" + TheItem.FullName + ")");
      TheDataType.OnNameChanged -= new ItemCommonPropertiesEventHandler(DataTypeBase_OnNameChanged);
      TheDataType.OnGroupOwnerChanged -= new DataTypeEventHandler(DataTypeBase_OnGroupOwnerChanged);
      TheDataType.OnCommentChanged -= new ItemCommonPropertiesEventHandler(DataTypeBase_OnCommentModified);
      TheDataType.OnOriginChanged -= new ItemCommonPropertiesEventHandler(DataTypeBase_OnOriginModified);
      TheDataType.OnSignatureChanged -= new ItemCommonPropertiesEventHandler(DataTypeBase_OnSignatureChanged);
      TheDataType.OnSynchronousChanged -= new DataTypeEventHandler(DataTypeBase_OnSynchronousChanged);
      TheDataType.OnUnitChanged -= new DataTypeEventHandler(DataTypeBase_OnUnitChanged);
      TheDataType.OnAccessModeChanged -= new DataTypeEventHandler(DataTypeBase_OnAccessModeChanged);
      TheDataType.OnDataTypeReplaced -= new DataTypeReplacedEventHandler(DataTypeBase_OnDataTypeReplaced);
      TheDataType.OnExternDataSizeChanged -= new DataTypeEventHandler(DataTypeBase_OnExternDataSizeChanged);
      TheDataType.OnItemExtensionChanged -= new ItemCommonPropertiesEventHandler(DataTypeBase_OnItemExtensionChanged);

      // The kind-specific handlers are chosen from Kind as read at removal time.
      DetachFromDataTypeSpecificEvents(TheDataType);

    }

    private void AttachToDataTypeSpecificEvents(DataTypeBase TheDataTypeBase)
    {
      // Casts by Kind to the matching concrete class. Kinds not listed get only the common
      // handlers.
      switch (TheDataTypeBase.Kind) {
        // Structures get a block mode handler and the three field-list handlers on their Fields
        // list.
        case ComplexDataTypeKind.Structure:
          (TheDataTypeBase as StructureDataType).OnBlockModeChanged += new DataTypeEventHandler(DataType_OnBlockModeChanged);
          StructureDataType Tstdt = (TheDataTypeBase as StructureDataType);
          Tstdt.Fields.OnElementAdded += new FieldEventHandler(Fields_OnElementAdded);
          Tstdt.Fields.OnElementChanged += new FieldEventHandler(Fields_OnElementChanged);
          Tstdt.Fields.OnElementRemoving += new FieldEventHandler(Fields_OnElementRemoving);
          break;
        // The three field lists share the same three handlers, so field lines do not say which
        // list the field belongs to.
        case ComplexDataTypeKind.FunctionBlock:
          FunctionBlockDataType TFunc = (TheDataTypeBase as FunctionBlockDataType);
          TFunc.InputFields.OnElementAdded += new FieldEventHandler(Fields_OnElementAdded);
          TFunc.InputFields.OnElementChanged += new FieldEventHandler(Fields_OnElementChanged);
          TFunc.InputFields.OnElementRemoving += new FieldEventHandler(Fields_OnElementRemoving);

          TFunc.InOutFields.OnElementAdded += new FieldEventHandler(Fields_OnElementAdded);
          TFunc.InOutFields.OnElementChanged += new FieldEventHandler(Fields_OnElementChanged);
          TFunc.InOutFields.OnElementRemoving += new FieldEventHandler(Fields_OnElementRemoving);
          TFunc.OutputFields.OnElementAdded += new FieldEventHandler(Fields_OnElementAdded);
          TFunc.OutputFields.OnElementChanged += new FieldEventHandler(Fields_OnElementChanged);
          TFunc.OutputFields.OnElementRemoving += new FieldEventHandler(Fields_OnElementRemoving);
          break;
        // Arrays get nine handlers, one for each array property event.
        case ComplexDataTypeKind.Array:
          (TheDataTypeBase as ArrayDataType).OnDataTypeKindChanged += new DataTypeEventHandler(Array_OnDataTypeKindChanged);
          (TheDataTypeBase as ArrayDataType).OnAttachedTypeChanged += new DataTypeEventHandler(Array_OnAttachedTypeChanged);
          (TheDataTypeBase as ArrayDataType).OnBitsDefinitionChanged += new DataTypeEventHandler(Array_OnBitsDefinitionChanged);
          (TheDataTypeBase as ArrayDataType).OnBlockModeChanged += new DataTypeEventHandler(Array_OnBlockModeChanged);
          (TheDataTypeBase as ArrayDataType).OnUserVisibleTypeNameChanged += new DataTypeEventHandler(Array_OnUserVisibleTypeNameChanged);
          (TheDataTypeBase as ArrayDataType).OnStringLengthChanged += new DataTypeEventHandler(Array_OnStringLengthChanged);
          (TheDataTypeBase as ArrayDataType).OnNumberOfDimensionsChanged += new DataTypeEventHandler(Array_OnNumberOfDimensionsChanged);
          (TheDataTypeBase as ArrayDataType).OnDimensionChanged += new DataTypeEventHandler(Array_OnDimensionChanged);
          (TheDataTypeBase as ArrayDataType).OnElementUserVisibleTypeNameChanged += new DataTypeEventHandler(Array_ElementUserVisibleTypeNameChanged);
          break;
        // Enumerations get four handlers: size, base type, bits definition and enumeration
        // content.
        case ComplexDataTypeKind.Enumeration:
          (TheDataTypeBase as EnumerationDataType).OnSizeChanged += new DataTypeEventHandler(Enumeration_OnSizeChanged);
          (TheDataTypeBase as EnumerationDataType).OnBaseTypeChanged += new DataTypeEventHandler(Enumeration_OnBaseTypeChanged);
          (TheDataTypeBase as EnumerationDataType).OnBitsDefinitionChanged += new DataTypeEventHandler(Enumeration_OnBitsDefinitionChanged);
          (TheDataTypeBase as EnumerationDataType).OnEnumerationChanged += new DataTypeEventHandler(Enumeration_OnEnumerationChanged);
          break;
        // Named basic types get five handlers.
        case ComplexDataTypeKind.NamedBasic:
          (TheDataTypeBase as NamedBasicDataType).OnBitsDefinitionChanged += new DataTypeEventHandler(NamedBasic_OnBitsDefinitionChanged);
          (TheDataTypeBase as NamedBasicDataType).OnOverridenTypeChanged += new DataTypeEventHandler(NamedBasic_OnOverridenTypeChanged);
          (TheDataTypeBase as NamedBasicDataType).OnRangeDefinitionChanged += new DataTypeEventHandler(NamedBasic_OnRangeDefinitionChanged);
          (TheDataTypeBase as NamedBasicDataType).OnStringLengthChanged += new DataTypeEventHandler(NamedBasic_OnStringLengthChanged);
          (TheDataTypeBase as NamedBasicDataType).OnUserVisibleTypeNameChanged += new DataTypeEventHandler(NamedBasic_OnUserVisibleTypeNameChanged);
          break;
      }
    }

    /// <summary>
    /// Must remove exactly what AttachToDataTypeSpecificEvents added, case by case.
    /// </summary>
    private void DetachFromDataTypeSpecificEvents(DataTypeBase TheDataTypeBase)
    {
      switch (TheDataTypeBase.Kind) {
        case ComplexDataTypeKind.Structure:
          (TheDataTypeBase as StructureDataType).OnBlockModeChanged -= new DataTypeEventHandler(DataType_OnBlockModeChanged);
          StructureDataType Tstdt = (TheDataTypeBase as StructureDataType);
          Tstdt.Fields.OnElementAdded -= new FieldEventHandler(Fields_OnElementAdded);
          Tstdt.Fields.OnElementChanged -= new FieldEventHandler(Fields_OnElementChanged);
          Tstdt.Fields.OnElementRemoving -= new FieldEventHandler(Fields_OnElementRemoving);
          break;
        case ComplexDataTypeKind.FunctionBlock:
          FunctionBlockDataType TFunc = (TheDataTypeBase as FunctionBlockDataType);
          TFunc.InputFields.OnElementAdded -= new FieldEventHandler(Fields_OnElementAdded);
          TFunc.InputFields.OnElementChanged -= new FieldEventHandler(Fields_OnElementChanged);
          TFunc.InputFields.OnElementRemoving -= new FieldEventHandler(Fields_OnElementRemoving);

          TFunc.InOutFields.OnElementAdded -= new FieldEventHandler(Fields_OnElementAdded);
          TFunc.InOutFields.OnElementChanged -= new FieldEventHandler(Fields_OnElementChanged);
          TFunc.InOutFields.OnElementRemoving -= new FieldEventHandler(Fields_OnElementRemoving);
          TFunc.OutputFields.OnElementAdded -= new FieldEventHandler(Fields_OnElementAdded);
          TFunc.OutputFields.OnElementChanged -= new FieldEventHandler(Fields_OnElementChanged);
          TFunc.OutputFields.OnElementRemoving -= new FieldEventHandler(Fields_OnElementRemoving);
          break;
        case ComplexDataTypeKind.Array:
          (TheDataTypeBase as ArrayDataType).OnDataTypeKindChanged -= new DataTypeEventHandler(Array_OnDataTypeKindChanged);
          (TheDataTypeBase as ArrayDataType).OnAttachedTypeChanged -= new DataTypeEventHandler(Array_OnAttachedTypeChanged);
          (TheDataTypeBase as ArrayDataType).OnBitsDefinitionChanged -= new DataTypeEventHandler(Array_OnBitsDefinitionChanged);
          (TheDataTypeBase as ArrayDataType).OnBlockModeChanged -= new DataTypeEventHandler(Array_OnBlockModeChanged);
          (TheDataTypeBase as ArrayDataType).OnUserVisibleTypeNameChanged -= new DataTypeEventHandler(Array_OnUserVisibleTypeNameChanged);
          (TheDataTypeBase as ArrayDataType).OnStringLengthChanged -= new DataTypeEventHandler(Array_OnStringLengthChanged);
          (TheDataTypeBase as ArrayDataType).OnNumberOfDimensionsChanged -= new DataTypeEventHandler(Array_OnNumberOfDimensionsChanged);
          (TheDataTypeBase as ArrayDataType).OnDimensionChanged -= new DataTypeEventHandler(Array_OnDimensionChanged);
          (TheDataTypeBase as ArrayDataType).OnElementUserVisibleTypeNameChanged -= new DataTypeEventHandler(Array_ElementUserVisibleTypeNameChanged);
          break;
        case ComplexDataTypeKind.Enumeration:
          (TheDataTypeBase as EnumerationDataType).OnSizeChanged -= new DataTypeEventHandler(Enumeration_OnSizeChanged);
          (TheDataTypeBase as EnumerationDataType).OnBaseTypeChanged -= new DataTypeEventHandler(Enumeration_OnBaseTypeChanged);
          (TheDataTypeBase as EnumerationDataType).OnBitsDefinitionChanged -= new DataTypeEventHandler(Enumeration_OnBitsDefinitionChanged);
          (TheDataTypeBase as EnumerationDataType).OnEnumerationChanged -= new DataTypeEventHandler(Enumeration_OnEnumerationChanged);
          break;
        case ComplexDataTypeKind.NamedBasic:
          (TheDataTypeBase as NamedBasicDataType).OnBitsDefinitionChanged -= new DataTypeEventHandler(NamedBasic_OnBitsDefinitionChanged);
          (TheDataTypeBase as NamedBasicDataType).OnOverridenTypeChanged -= new DataTypeEventHandler(NamedBasic_OnOverridenTypeChanged);
          (TheDataTypeBase as NamedBasicDataType).OnRangeDefinitionChanged -= new DataTypeEventHandler(NamedBasic_OnRangeDefinitionChanged);
          (TheDataTypeBase as NamedBasicDataType).OnStringLengthChanged -= new DataTypeEventHandler(NamedBasic_OnStringLengthChanged);
          (TheDataTypeBase as NamedBasicDataType).OnUserVisibleTypeNameChanged -= new DataTypeEventHandler(NamedBasic_OnUserVisibleTypeNameChanged);
          break;
      }
    }
    
    /// <summary>
    /// Clears the group's modified flag through the data type list before logging the new FullName.
    /// </summary>
    private void DataTypesGroup_OnNameChanged(IItemCommonProperties TheItem)
    {
      _AssociatedLink.ResetDataTypeListItemModifiedFlag(TheItem);

      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " SymbolsGroup Renamed (" + TheItem.FullName + ")");

    }

    /// <summary>
    /// Casts to DataTypesGroup to read ParentGroup. The label format is "ID:Name", or "Root" when
    /// the group is at the top.
    /// </summary>
    private void DataTypesGroup_OnParentGroupChanged(IItemCommonProperties TheItem)
    {
      String ParentName = "Root";
      DataTypesGroup DTGroup = TheItem as DataTypesGroup;
      if (DTGroup.ParentGroup != null)
        ParentName = DTGroup.ParentGroup.ID + ":" + DTGroup.ParentGroup.Name;
      _AssociatedLink.ResetDataTypeListItemModifiedFlag(TheItem);

      this._DisplayOutputForm.AddToDisplay(DTGroup.ID + " TheDataTypesGroup Parent changed to " + ParentName);

    }

    /// <summary>
    /// Clears the flag through the data type list, then writes the comment through ToString.
    /// </summary>
    private void DataTypesGroupOnCommentChanged(IItemCommonProperties TheItem)
    {
      _AssociatedLink.ResetDataTypeListItemModifiedFlag(TheItem);

      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Comment Modified : " + TheItem.Comment.ToString());
    }

    private void DataTypeBase_OnUnitChanged(DataTypeBase TheDataType)
    {
      // A null Unit is reported as "Deleted" instead of being written out.
      if (TheDataType.Unit != null)
        this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Unit Modified : " + TheDataType.Unit.ToString());
      else
        this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Unit Deleted");
    }

    private void DataTypeBase_OnSynchronousChanged(DataTypeBase TheDataType)
    {
      // The synchronous setting is written through ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Synchronous Modified : " + TheDataType.Synchronous.ToString());
    }

    private void DataTypeBase_OnSignatureChanged(IItemCommonProperties TheDataType)
    {
      // A null Signature is reported as "Invalided".
      if (TheDataType.Signature != null)
        _DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Signature Modified : " + TheDataType.Signature.ToString());
      else
        _DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Signature Invalided");
    }

    private void DataTypeBase_OnGroupOwnerChanged(DataTypeBase TheDataType)
    {
      // A null GroupOwner means the data type moved to the root.
      if (TheDataType.GroupOwner == null)
        this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Moved to Root");
      else
        this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType Moved to " + TheDataType.GroupOwner.FullName);
    }

    /// <summary>
    /// The data type item handlers from here on only write a line. Unlike the symbol handlers, they
    /// do not clear the modified flag or change a signature.
    /// </summary>
    private void DataTypeBase_OnCommentModified(IItemCommonProperties TheItem)
    {
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " DataType Comment Modified : " + TheItem.Comment.ToString());
    }

    private void DataTypeBase_OnOriginModified(IItemCommonProperties TheItem)
    {
      // The origin is written by its PrimaryName.
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " Origin Modified : " + TheItem.Origin.PrimaryName());
    }

    private void DataTypeBase_OnItemExtensionChanged(IItemCommonProperties TheItem)
    {
      // Writes only the item ID, with no value.
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " ItemExtension Modified ");
    }

    private void DataTypeBase_OnNameChanged(IItemCommonProperties TheItem)
    {
      // The rename line shows the FullName after the change.
      this._DisplayOutputForm.AddToDisplay(TheItem.ID + " DataType Renamed (" + TheItem.FullName + ")");
    }

    private void DataTypeBase_OnAccessModeChanged(DataTypeBase TheDataType)
    {
      // The access mode is written by its PrimaryName.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType AccessMode Modified : " + TheDataType.Access.PrimaryName());
    }

    private void DataTypeBase_OnDataTypeReplaced(DataTypeBase CurrentDataType, DataTypeBase ByNewDataType)
    {
      // Logs the replaced type's ID together with the Kind name of the type that replaces it.
      this._DisplayOutputForm.AddToDisplay(CurrentDataType.ID + " DataType Kind Modified : " + ByNewDataType.Kind.PrimaryName());
    }


    private void DataType_OnBlockModeChanged(DataTypeBase TheDataType)
    {
      // Attached only in the Structure case, so the cast to StructureDataType matches the sender.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataType BlockMode Modified : " + (TheDataType as StructureDataType).IsBlockMode.ToString());
    }

    private void DataTypeBase_OnExternDataSizeChanged(DataTypeBase TheDataType)
    {
      // ExternDataSize is written through ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " ExternDataSize Modified : " + TheDataType.ExternDataSize.ToString());
    }

    private void Fields_OnElementRemoving(Field TheField)
    {
      // Unhooks the field before logging, mirroring Fields_OnElementAdded.
      DetachFromField(TheField);
      this._DisplayOutputForm.AddToDisplay(TheField.ID + " Field (" + TheField.FullName + ") Removed");
    }
    private void Fields_OnElementChanged(Field TheField)
    {
      // A field change is logged without any detail of what changed.
      _DisplayOutputForm.AddToDisplay(TheField.ID + " Field (" + TheField.FullName + ") Modified");
    }
    private void Fields_OnElementAdded(Field TheField)
    {
      AttachToField(TheField);
      // A field without OwnerType is logged with an "Error" prefix, but its handlers have already
      // been attached either way.
      if (TheField.OwnerType != null)
        _DisplayOutputForm.AddToDisplay(TheField.ID + " Field (" + TheField.Name + ") Added to " + TheField.OwnerType.FullName);
      else
        _DisplayOutputForm.AddToDisplay("Error: " + TheField.ID + " Field (" + TheField.Name + ") Added to Unknown DataType");
    }

    /// <summary>
    /// Eight handlers are attached here, and DetachFromField removes the same eight.
    /// </summary>
    private void AttachToField(Field TheField)
    {
      TheField.OnNameChanged += new ItemCommonPropertiesEventHandler(Field_OnNameModified);
      TheField.OnCommentChanged += new ItemCommonPropertiesEventHandler(Field_OnCommentModified);
      TheField.OnAccessModeChanged += new FieldEventHandler(Field_OnAccessModeModified);
      TheField.OnAddressChanged += new FieldEventHandler(Field_OnAddressModified);
      TheField.OnBitsDefinitionChanged += new FieldEventHandler(Field_OnBitsDefinitionModified);
      TheField.OnDataTypeChanged += new FieldEventHandler(Field_OnDataTypeModified);
      TheField.OnDataTypeKindChanged += new FieldEventHandler(Field_OnDataTypeKindModified);
      TheField.OnStringLengthChanged += new FieldEventHandler(Field_OnStringLengthModified);
    }
    /// <summary>
    /// Removal relies on delegate equality by target and method, like the other detach methods.
    /// </summary>
    private void DetachFromField(Field TheField)
    {
      TheField.OnNameChanged -= new ItemCommonPropertiesEventHandler(Field_OnNameModified);
      TheField.OnCommentChanged -= new ItemCommonPropertiesEventHandler(Field_OnCommentModified);
      TheField.OnAccessModeChanged -= new FieldEventHandler(Field_OnAccessModeModified);
      TheField.OnAddressChanged -= new FieldEventHandler(Field_OnAddressModified);
      TheField.OnBitsDefinitionChanged -= new FieldEventHandler(Field_OnBitsDefinitionModified);
      TheField.OnDataTypeChanged -= new FieldEventHandler(Field_OnDataTypeModified);
      TheField.OnDataTypeKindChanged -= new FieldEventHandler(Field_OnDataTypeKindModified);
      TheField.OnStringLengthChanged -= new FieldEventHandler(Field_OnStringLengthModified);
    }

    private void Field_OnNameModified(IItemCommonProperties TheItem)
    {
      // The new field name is written as-is.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field Name Modified : " + TheItem.Name);
    }

    private void Field_OnCommentModified(IItemCommonProperties TheItem)
    {
      // The comment is written through its ToString.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field Comment Modified : " + TheItem.Comment.ToString());
    }

    private void Field_OnAccessModeModified(Field TheItem)
    {
      // The access mode is written by its PrimaryName.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field Access Mode Modified : " + TheItem.Access.PrimaryName());
    }

    private void Field_OnAddressModified(Field TheItem)
    {
      // The address is written through its ToString.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field Address Modified : " + TheItem.Address.ToString());
    }

    private void Field_OnBitsDefinitionModified(Field TheItem)
    {
      // The null-conditional call writes a null BitsDefinition as empty text.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field BitsDefinition Modified : " + TheItem.BitsDefinition?.ToString());
    }

    private void Field_OnStringLengthModified(Field TheItem)
    {
      // The string length is written through its ToString.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field String Length Modified : " + TheItem.StringLength.ToString());
    }

    private void Field_OnDataTypeModified(Field TheItem)
    {
      // A null AttachedType gets its own line. Otherwise the attached type's FullName is written.
      if (TheItem.AttachedType == null)
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field DataType Modified  to null");
      else
        _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field Attached Type Modified : " + TheItem.AttachedType.FullName);
    }

    private void Field_OnDataTypeKindModified(Field TheItem)
    {
      // The field's DataTypeKind is written by its PrimaryName.
      _DisplayOutputForm.AddToDisplay(TheItem.ID + " Field DataTypeKind Modified : " + TheItem.DataTypeKind.PrimaryName());
    }

    private void Enumeration_OnSizeChanged(DataTypeBase TheDataType)
    {
      // Casts to EnumerationDataType, because only enumerations are subscribed to this event.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " Size Modified : " + (TheDataType as EnumerationDataType).Size.ToString());
    }
    private void Enumeration_OnUnitChanged(DataTypeBase TheDataType)
    {
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " Unit Modified : " + (TheDataType as EnumerationDataType).Unit.ToString());
    }

    private void Enumeration_OnBaseTypeChanged(DataTypeBase TheDataType)
    {
      // The enumeration's BaseOfType is written by its PrimaryName.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " BaseType Modified : " + (TheDataType as EnumerationDataType).BaseOfType.PrimaryName());
    }
    private void Enumeration_OnBitsDefinitionChanged(DataTypeBase TheDataType)
    {
      // The null-conditional call writes a null BitsDefinition as empty text.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " BitsDefinition Modified : " + (TheDataType as EnumerationDataType).BitsDefinition?.ToString());
    }
    private void Enumeration_OnEnumerationChanged(DataTypeBase TheDataType)
    {
      // The enumeration content change is logged without listing its values.
      _DisplayOutputForm.AddToDisplay(TheDataType.ID + " Enumeration Modified");
    }

    private void NamedBasic_OnBitsDefinitionChanged(DataTypeBase TheDataType)
    {
      // The null-conditional call writes a null BitsDefinition as empty text.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " BitsDefinition Modified : " + (TheDataType as NamedBasicDataType).BitsDefinition?.ToString());
    }
    private void NamedBasic_OnOverridenTypeChanged(DataTypeBase TheDataType)
    {
      // The overridden type is written by its PrimaryName.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " OverridenType Modified : " + (TheDataType as NamedBasicDataType).OverridenType.PrimaryName());
    }
    private void NamedBasic_OnRangeDefinitionChanged(DataTypeBase TheDataType)
    {
      // The range definition is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " RangeDefinition Modified : " + (TheDataType as NamedBasicDataType).RangeDefinition.ToString());
    }

    private void NamedBasic_OnStringLengthChanged(DataTypeBase TheDataType)
    {
      // The string length is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " StringLength Modified : " + (TheDataType as NamedBasicDataType).StringLength.ToString());
    }
    private void NamedBasic_OnUserVisibleTypeNameChanged(DataTypeBase TheDataType)
    {
      // The user-visible type name is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " UserVisibleTypeName Modified : " + (TheDataType as NamedBasicDataType).UserVisibleTypeName.ToString());
    }


    private void Array_OnDataTypeKindChanged(DataTypeBase TheDataType)
    {
      // The element kind of the array is written by its PrimaryName.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " DataTypeKind Modified : " + (TheDataType as ArrayDataType).DataTypeKind.PrimaryName());
    }

    private void Array_OnAttachedTypeChanged(DataTypeBase TheDataType)
    {
      // Writes the attached type through its own ToString, whereas the symbol handler writes the
      // type's ID and Name.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " AttachedType Modified : " + (TheDataType as ArrayDataType).AttachedType?.ToString());
    }
    private void Array_OnBitsDefinitionChanged(DataTypeBase TheDataType)
    {
      // The null-conditional call writes a null BitsDefinition as empty text.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " BitsDefinition Modified : " + (TheDataType as ArrayDataType).BitsDefinition?.ToString());
    }

    private void Array_OnBlockModeChanged(DataTypeBase TheDataType)
    {
      // IsBlockMode is written as its boolean text.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " IsBlockMode Modified : " + (TheDataType as ArrayDataType).IsBlockMode.ToString());
    }
    private void Array_OnUserVisibleTypeNameChanged(DataTypeBase TheDataType)
    {
      // The user-visible type name is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " UserVisibleTypeName Modified : " + (TheDataType as ArrayDataType).UserVisibleTypeName.ToString());
    }
    private void Array_OnStringLengthChanged(DataTypeBase TheDataType)
    {
      // The string length is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " StringLength Modified : " + (TheDataType as ArrayDataType).StringLength.ToString());
    }
    private void Array_OnNumberOfDimensionsChanged(DataTypeBase TheDataType)
    {
      // The new dimension count is written through its ToString.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " NumberOfDimensions Modified : " + (TheDataType as ArrayDataType).NumberOfDimensions.ToString());
    }
    private void Array_OnDimensionChanged(DataTypeBase TheDataType)
    {
      // A dimension change is logged without saying which dimension changed.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " Dimension Modified ");
    }
    private void Array_ElementUserVisibleTypeNameChanged(DataTypeBase TheDataType)
    {
      // Reports the element's user-visible type name, separately from the array's own name.
      this._DisplayOutputForm.AddToDisplay(TheDataType.ID + " ElementUserVisibleTypeName Modified : " + (TheDataType as ArrayDataType).ElementUserVisibleTypeName.ToString());
    }
    #endregion 
    #endregion

    }
}
