using System;
using JaldeMex.SymbolSharing.DataExtension;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Delegate for ItemCommonProperties Event
    /// </summary>
    /// <param name="TheItem">The item calling the delegate</param>
    public delegate void ItemCommonPropertiesEventHandler(IItemCommonProperties TheItem);

    /// <summary>
    /// Delegate used internally to notify sub elements changes
    /// </summary>
    internal delegate void InternalSubElementEventHandler();

    /// <summary>
    /// Origin of an element
    /// </summary>
    public enum OriginType
    {
        /// <summary>
        /// The element has been defined by the user
        /// </summary>
        DefinedByUser,
        /// <summary>
        /// The element has been defined by the system
        /// </summary>
        DefinedBySystem,
        /// <summary>
        /// The element has been generated
        /// </summary>
        Generated
    }

    /// <summary>
    /// Interface of a symbol sharing engine compatible item
    /// </summary>
    public interface IItemCommonProperties : IDisposable
    {
        /// <summary>
        /// Link of this item, in a debug context this may be null
        /// </summary>
        ISymbolsLink AttachedToLink { get; }
        /// <summary>
        /// ID of this item in the context of the engine its ID must by unique (case sensitive) in its list, all elements (symbol, symbols group) can be accessed by this ID
        /// but GroupName, DataTypeName are reserved ID
        /// </summary>
        string ID { get; set; }
        /// <summary>
        /// Readable name of this element
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Full Name of the element, could be for exemple "GroupName1.Element1.Element2.Element3" or simpler "GroupName1.Element" (or just "ElementName" if it is not in a group
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Multi language comment associated to this item
        /// </summary>
        MultiLanguageString Comment { get; }
        /// <summary>
        /// True if the ModifiedFlag property has been set to true since the last actual code modification (attach to a link, update process or user building)
        /// </summary>
        bool ModifiedFlag { get; }
        /// <summary>
        /// Reference Tag, use it as you want, see ISymbolsListItem.ReferenceTag
        /// </summary>
        Object ReferenceTag { get; set;}
        /// <summary>
        /// Item extension created by an IItemExtensionProvider, Need to Dispose object before ReleaseExtensionFromNotifier
        /// </summary>
        IItemExtension ItemExtension { get; set; }
        /// <summary>
        /// Manage sub elements property
        /// </summary>
        bool ManageSubElements { get; }
        /// <summary>
        /// Indicates the element origin
        /// </summary>
        OriginType Origin { get; set; }
        /// <summary>
        /// Owner Is Changing
        /// </summary>
        bool OwnerIsChanging { get; }

        /// <summary>
        /// Opaque value compared by the engine; changes are reported through OnSignatureChanged.
        /// Its type is object, so any comparison depends on what the implementation stores in it.
        /// </summary>
        object Signature { get; set; }

        /// <summary>
        /// Notify the item origin changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnOriginChanged;
        /// <summary>
        /// Notify the item name changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnNameChanged;
        /// <summary>
        /// Notify the item comment changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnCommentChanged;
        /// <summary>
        /// Notify the item modified at least one time
        /// </summary>
        event ItemCommonPropertiesEventHandler OnItemModified;
        /// <summary>
        /// Notify the item signature changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnSignatureChanged;
        /// <summary>
        /// Notify the item Item Extension changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnItemExtensionChanged;
    }
}
