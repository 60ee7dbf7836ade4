using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing.DataExtension;

namespace JaldeMex.SymbolSharing
{
    #region QueryLinkConnectionParameterSet
    // Used to check connection checks
    /// <summary>
    /// Direction of the connection parameter set
    /// </summary>
    public enum ParameterDirection
    {
        /// <summary>
        /// Direction to the connection
        /// </summary>
        ToConnection,
        /// <summary>
        /// Direction from the connection
        /// </summary>
        FromConnection,
        // Names the format modules use for these values (one value where two names mean one thing).
        In = ToConnection, Input = ToConnection
    }
    #endregion

    /// <summary>
    /// Access supported or requested on a link format
    /// </summary>
    public enum SymbolsFormatAccess
    {
        /// <summary>
        /// No access
        /// </summary>
        None,
        /// <summary>
        /// Subscriber access (read)
        /// </summary>
        Subscriber,
        /// <summary>
        /// Publisher access (write)
        /// </summary>
        Publisher,
        /// <summary>
        /// Subscriber and publisher access
        /// </summary>
        SubscriberPublisher,
        // Names the format modules use for these values (one value where two names mean one thing).
        Subscribe = Subscriber, SubscriberFile = Subscriber, ForSubscribingOnly = Subscriber, Source = Subscriber,
        Publish = Publisher, PublisherFile = Publisher, ForPublishingOnly = Publisher, WRITE = Publisher, WriteOnly = Publisher,
        All = SubscriberPublisher, ReadWrite = SubscriberPublisher
    }

    /// <summary>
    /// Log detail levels of a module
    /// </summary>
    [Flags]
    public enum IntensiveLogLevel
    {
        /// <summary>
        /// Standard logging
        /// </summary>
        Standard = 0,
        /// <summary>
        /// Log state changes
        /// </summary>
        StateChanges = 1,
        /// <summary>
        /// Log connection changes
        /// </summary>
        ConnectionChange = 2,
        /// <summary>
        /// Log link events
        /// </summary>
        LinkEvents = 4,
        /// <summary>
        /// Log anything
        /// </summary>
        Any = 8,
        // Names the engine's links log under: Status for state changes, Configuration for
        // connection changes, Main for link events (format, update), Dump for anything else.
        Status = StateChanges,
        Configuration = ConnectionChange,
        Main = LinkEvents,
        Dump = Any
    }

    /// <summary>
    /// Interface of a symbols link
    /// </summary>
    public interface ISymbolsLink : ISymbolsLinkInformation, IDisposable
    {
        /// <summary>
        /// True if symbol names must be unique
        /// </summary>
        bool EnsureUniqueSymbolNames { get; set; }
        /// <summary>
        /// True if data type names must be unique
        /// </summary>
        bool EnsureUniqueDataTypeNames { get; set; }
        /// <summary>
        /// ID of the link
        /// </summary>
        string ID { get; }
        /// <summary>
        /// Group owning this link
        /// </summary>
        SymbolsLinkGroup BelongToGroup { get; }
        /// <summary>
        /// Format of the link
        /// </summary>
        LinkFormat Format { get; }
        /// <summary>
        /// Reference Tag, use it as you want
        /// </summary>
        object ReferenceTag { get; set; }
        /// <summary>
        /// True if the link is read only
        /// </summary>
        bool ReadOnly { get; }
        /// <summary>
        /// Update mode of the link
        /// </summary>
        SymbolsLinkUpdateMode UpdateMode { get; set; }
        /// <summary>
        /// State of the link
        /// </summary>
        SymbolsLinkState State { get; }
        /// <summary>
        /// Where the link content has been obtained
        /// </summary>
        SymbolsLinkSource Source { get; }
        /// <summary>
        /// Connection of the link
        /// </summary>
        IConnectionTo Connection { get; }
        /// <summary>
        /// True if the link is invalid
        /// </summary>
        bool IsInvalid { get; }
        /// <summary>
        /// Source symbols container of the link
        /// </summary>
        SymbolsContainerIdentifier SourceSymbolContainer { get; }
        /// <summary>
        /// Date of the source file
        /// </summary>
        DateTime SourceFileDate { get; }
        /// <summary>
        /// Date of the last update
        /// </summary>
        DateTime LastUpdateDate { get; }
        /// <summary>
        /// Data types of the link
        /// </summary>
        DataTypeList DataTypes { get; }
        /// <summary>
        /// Symbols of the link
        /// </summary>
        SymbolList Symbols { get; }
        /// <summary>
        /// Data errors of the link
        /// </summary>
        DataErrorList DataErrors { get; }

        /// <summary>
        /// Updates the link from its source
        /// </summary>
        /// <returns>True if the update succeeded</returns>
        bool UpdateNow();
        /// <summary>
        /// Changes the connection of the link
        /// </summary>
        /// <param name="WithConnection">The new connection</param>
        /// <returns>True if the connection has been changed</returns>
        bool ChangeConnection(IConnectionTo WithConnection);
        /// <summary>
        /// Publishes the link
        /// </summary>
        /// <returns>True if the link has been published</returns>
        bool Publish();
        /// <summary>
        /// Publishes the link to another connection
        /// </summary>
        /// <param name="WithConnection">The connection to publish to</param>
        /// <param name="ReplaceConnection">True to keep the new connection as the link connection</param>
        /// <returns>True if the link has been published</returns>
        bool PublishAs(IConnectionTo WithConnection, bool ReplaceConnection);
        /// <summary>
        /// Publishes the link to another connection with another format
        /// </summary>
        /// <param name="WithLinkFormat">The format to publish with</param>
        /// <param name="WithConnection">The connection to publish to</param>
        /// <param name="ReplaceFormatAndConnection">True to keep the new format and connection for the link</param>
        /// <returns>True if the link has been published</returns>
        bool PublishAs(LinkFormat WithLinkFormat, IConnectionTo WithConnection, bool ReplaceFormatAndConnection);
        /// <summary>
        /// Gets a new connection for the link format
        /// </summary>
        /// <param name="WishedAccess">Access required by the new connection</param>
        /// <returns>New connection information</returns>
        IConnectionTo GetVirginConnection(SymbolsFormatAccess WishedAccess = SymbolsFormatAccess.Subscriber);
        /// <summary>
        /// Gets a new connection for the specified format
        /// </summary>
        /// <param name="TheFormatToUse">The format of the connection</param>
        /// <param name="WhishedAccess">Access required by the new connection</param>
        /// <returns>New connection information</returns>
        IConnectionTo GetVirginConnection(LinkFormat TheFormatToUse, SymbolsFormatAccess WhishedAccess = SymbolsFormatAccess.Subscriber);
        /// <summary>
        /// Gets a new connection based on another connection
        /// </summary>
        /// <param name="BasedOnThisConnection">The connection to base on</param>
        /// <returns>New connection information</returns>
        IConnectionTo GetVirginConnection(IConnectionTo BasedOnThisConnection);
        /// <summary>
        /// Compares the content of this link with another link
        /// </summary>
        /// <param name="ComprareLink">The link to compare with</param>
        /// <param name="OnlyUserDefined">True to compare only user defined elements</param>
        /// <returns>True if both links have the same content</returns>
        bool HasSameContentThan(ISymbolsLink ComprareLink, bool OnlyUserDefined = false);
        /// <summary>
        /// Gets an enumerator on the flat structure of the symbols
        /// </summary>
        /// <returns>The symbols enumerator</returns>
        IEnumerator<Symbol> GetFlatStructureEnumerator();
        /// <summary>
        /// Gets an item of the link by its ID
        /// </summary>
        /// <param name="WithID">The ID of the item</param>
        /// <returns>The found item</returns>
        IItemCommonProperties GetItemByID(string WithID);

        /// <summary>
        /// Raised when SourceFileDate changes.
        /// </summary>
        event LinkEventHandler OnSourceFileDateChanged;
        /// <summary>
        /// Raised when LastUpdateDate changes.
        /// </summary>
        event LinkEventHandler OnLastUpdateDateChanged;
        /// <summary>
        /// Raised when UpdateMode changes between None, OnDemand and Dynamic.
        /// </summary>
        event LinkEventHandler OnUpdateModeChanged;
        /// <summary>
        /// Raised when State changes; a PublishResult.Pending or SubscribeResult.InProgress result
        /// is settled later through these events.
        /// </summary>
        event LinkEventHandler OnStateChanged;
        /// <summary>
        /// Raised when Source changes, for example from Connection to BackUp.
        /// </summary>
        event LinkEventHandler OnSourceChanged;
        /// <summary>
        /// Raised when a publish completes; PublishResult.Pending depends on this event to report
        /// the final result.
        /// </summary>
        event LinkEventHandler OnLinkPublished;
        /// <summary>
        /// Raised when an update completes; SubscribeResult.InProgress depends on this event to
        /// report the result.
        /// </summary>
        event LinkEventHandler OnLinkUpdated;
        /// <summary>
        /// Raised before the link closes, so subscribers can release their references while the
        /// link can still be read.
        /// </summary>
        event LinkEventHandler OnLinkClosing;
        /// <summary>
        /// Raised when one of the ISymbolsLinkInformation fields changes.
        /// </summary>
        event LinkEventHandler OnLinkInformationChanged;
        /// <summary>
        /// Raised when SymbolsLinkSourceApplicativeStatus changes.
        /// </summary>
        event LinkEventHandler OnSymbolsLinkSourceApplicativeStatusChanged;
        /// <summary>
        /// Raised when the SpecificLinkProperties content changes.
        /// </summary>
        event LinkEventHandler OnSpecificLinkPropertiesChanged;
        /// <summary>
        /// Raised when Name changes.
        /// </summary>
        event LinkEventHandler OnNameChanged;
    }
}
