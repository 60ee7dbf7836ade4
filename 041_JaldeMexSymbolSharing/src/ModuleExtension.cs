using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    // Delegate to handle OnError event
    /// <summary>
    /// Delegate for OnError event of the IModuleExtension interface
    /// </summary>
    /// <param name="TheModule">The reporting module</param>
    /// <param name="TheError">Error Code reporting to symbol sharing manager</param>
    /// <param name="Info">Text context about this error</param>
    public delegate void ModuleErrorHandler(IModuleExtension TheModule, ErrorCodes TheError, string Info);
    /// <summary>
    /// Delegate for OnSourceModified event of the IModuleExtension interface
    /// </summary>
    /// <param name="TheModule">The reporting module</param>
    public delegate void ModuleStateEventHandler(IModuleExtension TheModule);
    /// <summary>
    /// Delegate for OnRequestWriteAccess event of the IModuleExtension interface
    /// </summary>
    /// <param name="WriteMode">True if the module intend to go in write mode</param>
    public delegate void ModuleWriteModeOnLinkHandler(Boolean WriteMode);
    /// <summary>
    /// Delegate used intenally to handle Notify
    /// </summary>
    public delegate void LinkSateFromModuleHandler(SymbolsLinkState WithState);
    /// <summary>
    /// Delegate user to answer the request connection parameters
    /// </summary>
    /// <param name="ForList">List of connection parameters with their direction (see enumeration)</param>
    /// <param name="ParameterName">Parameter to set</param>
    /// <param name="WithValue">Value to set for this parameter</param>
    /// <returns>True if the parameter value has been set correctly</returns>
    public delegate Boolean QueryLinkConnectionParameterSetEventHander(ConnectionParametersList ForList, string ParameterName, object WithValue);
    /// <summary>
    /// Delegate for creation of a new link, in a specified link group
    /// </summary>
    /// <param name="WithID">ID of the requested link</param>
    /// <param name="WithSymbolsLinkGroup">Group which will be the refernce of the new link</param>
    /// <param name="WithFormatID">Format used for the requested link</param>
    /// <param name="WithAccess">Reserved for future use</param>
    /// <returns>The created link</returns>
    public delegate ISymbolsLink QueryLinkCreationEventHander(string WithID, SymbolsLinkGroup WithSymbolsLinkGroup, string WithFormatID, SymbolsFormatAccess WithAccess);
    /// <summary>
    /// Delegate for creation of a new link group
    /// </summary>
    /// <param name="WithID">ID of the requested group</param>
    /// <param name="WithName">Name of the requested group</param>
    /// <returns>The link group (null for group creation failed)</returns>
    public delegate SymbolsLinkGroup QueryLinksGroupCreationEventHander(string WithID, string WithName);
    /// <summary>
    /// Interface to be implemented to create a symbol sharing module
    /// </summary>
    public interface IModuleExtension : IDisposable
    {
        /// <summary>
        /// LinkFormat object which has "cloned" this module
        /// </summary>
        LinkFormat AssociatedLinkFormat { get; }
        /// <summary>
        /// Link attached to this module, expected in "Read" mode only because the module intend to create / update it (special informations reserved)
        /// </summary>
        IInternalSymbolsLink AssociatedLink { get; set;}
        /// <summary>
        /// Module connection informations, may be null in the Initialize method
        /// </summary>
        IConnectionTo ConnectionInfo { get; set; }
        /// <summary>
        /// Source Symbols Container used when connection has been set
        /// </summary>
        SymbolsContainerIdentifier SourceSymbolContainer { get; set; }
        /// <summary>
        /// List of data types user intend to create / Update (silently edited link in Read only mode), Intend to use only Add method of it and see doc of it ! : avoid consitency errors
        /// </summary>
        DataTypeList ListOfDataTypes { get; set; }
        /// <summary>
        /// List of symbols user intend to create / Update (silently edited link in Read only mode), Intend to use only Add method of it and see doc of it ! : avoid consitency errors
        /// </summary>
        SymbolList ListOfSymbols { get; set; }
        /// <summary>
        /// True if it''s mandatory to get all symbol sharing file exchanged between source and target...
        /// </summary>
        Boolean NeedAllIntermediateSourceFiles { get; }
        /// <summary>
        /// True if the module can only manage auto update or publish mode (dynamic link)
        /// </summary>
        Boolean IsOnlyDynamicUpdate { get; }

        /// <summary>
        /// Initialize module, and set link creation mode, Must be callable more than one time to re-init or set owner for symbol sharing extension object
        /// </summary>
        /// <param name="WithAssociatedLinkFormat">LinkFormat object which has "cloned" this module</param>
        void Initialize(LinkFormat WithAssociatedLinkFormat);
        /// <summary>
        /// Requests link's informations, the read in link mode, Manufacturer, AppVer, ToolName, AppID and SpecProp, If value are not available, the module intend to Abort ladder
        /// </summary>
        /// <returns>Symbols container informations, see SymbolsContainerIdentifierList doc</returns>
        SymbolsContainerIdentifierList GetSymbolsContainerInformation();
        /// <summary>
        /// Creates a new connection information to attach to a link, eg: file:// (read) -> filePublish:// (write) without open read/write, only connection parameter management
        /// </summary>
        /// <param name="WhishedAccess">Access required by new connection</param>
        /// <returns>New connection information</returns>
        IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess);
        /// <summary>
        /// Creates a new connection information to attach to a link based on another connection
        /// </summary>
        /// <param name="BasedOnThisConnection">Already created/tested connection. the new connection will be &ldquo;like&ldquo; this connection but with PublisherOnly or SubscriberOnly if the module support Publisher and Subscriber</param>
        /// <returns>New connection information</returns>
        IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection);
        /// <summary>
        /// Reads the link content from its source connection
        /// </summary>
        /// <returns>The result of the read process</returns>
        SubscribeResult Read();
        /// <summary>
        /// Update a link with modifications refered to source (use detection activation from connection setting), only link less version 4 of symbol sharing
        /// </summary>
        /// <returns>(if detection activation) Check with the source to see if the link intend to update data, and then process the connection statements for file source modification else return Ok</returns>
        SubscribeResult Update();
        /// <summary>
        /// Update a link with a cached file specified
        /// </summary>
        /// <param name="FileName">The cached file to load</param>
        /// <returns>True if the cached file has been successfuly loaded</returns>
		Boolean UpdateWithCachedFile(string FileName);
        /// <summary>
        /// Intend to create the the result file or back file from the created/edited link
        /// </summary>
        /// <returns>(Create Source file from the link in the type required by the connection) Write the source from the union with the element of the ListOfDataTypes and ListOfSymbols</returns>
        PublishResult Publish();
        /// <summary>
        /// Publish the current link to a new connection, used by the Backup publish action in the IModuleExtension and by the "BackUp" method as well 
        /// </summary>
        /// <param name="WithConnection">Connection to connect to requested to write the link</param>
        /// <returns>PublishResult enum, results are as follow, Completed at the end of the process identically to "Publish"</returns>
        PublishResult Publish(IConnectionTo WithConnection);
        /// <summary>
        /// Suspend all aevents of the module to avoid catching events (editing, seinging link) of the external elements like HMIs
        /// </summary>
        void SuspendEvents();
        /// <summary>
        /// End the suspension of the events of the module
        /// </summary>
        void ResumeEvents();
        /// <summary>
        /// Shut down the module
        /// </summary>
        void Close();
        /// <summary>
        /// OnSourceModified event to call when an unexpected module state occures, please, set a correct state to avoid an unexpected behaviour of the link
        /// in the case of non write mode: the link will be invalidate and an on demand update mode will be set
        /// in the case of write mode link (user is in write mode)
        /// </summary>
        event ModuleStateEventHandler OnSourceModified;
        /// <summary>
        /// OnError event to track report error to the symbol sharing manager
        /// </summary>
        event ModuleErrorHandler OnError;
        /// <summary>
        /// OnRequestWriteAccess to request a write mode acccess of the link
        /// </summary>
        event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
        /// <summary>
        /// Lets the module ask the link to switch to a given SymbolsLinkState, instead of the
        /// module setting the state itself.
        /// </summary>
        event LinkSateFromModuleHandler OnRequestStateSetFromModule;
        /// <summary>
        /// Lets the module ask for a link to be created; the handler receives the ID, group, format
        /// ID and access, and returns the created link.
        /// </summary>
        event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
    }
}
