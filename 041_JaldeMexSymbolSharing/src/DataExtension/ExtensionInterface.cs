using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// Delegate for handling extension list name change events
    /// </summary>
    /// <param name="Sender">The object triggering notification</param>
    public delegate void ExtensionNameValueEventHandler(IExtensionNameValue Sender);
    /// <summary>
    /// Delegate for requesting a name change, the receiver can provide to the csller a newname or modify the request
    /// </summary>
    /// <param name="Sender">The name-value item object</param>
    /// <param name="ProposedName">The name proposed to the sender</param>
    public delegate void ExtensionNameNameChangeRequestedEventHandler(IExtensionNameValue Sender, string ProposedName);

    /// <summary>
    /// The object properties extension delegate
    /// </summary>
    /// <param name="Item">The object for which the extension is notifying changes</param>
    /// <param name="Sender">The object sending the notification</param>
    public delegate void ObjectPropertiesExtensionEventHandler(IItemCommonProperties Item, IExtensionNameValue Sender);

    #region Extension Name Value
    /// <summary>
    /// Named value interface
    /// </summary>
    public interface IExtensionNameValue
    {
        /// <summary>
        /// The name value name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The name value value object
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Event triggered when the name has been modified
        /// </summary>
        event ExtensionNameNameChangeRequestedEventHandler OnExtensionNameRequestNameChange;
        /// <summary>
        /// Event triggered when the value has been set but the value object as not changed
        /// </summary>
        event ExtensionNameValueEventHandler OnExtensionNameValueSettingChanged;
        /// <summary>
        /// Event triggered when the name has been set with a diferente object pointer
        /// </summary>
        event ExtensionNameValueEventHandler OnExtensionNameValueValueChanged;
    }
    #endregion

    #region Value Provider
    /// <summary>
    /// Quality of a value
    /// </summary>
    public enum DataQuality : int
    {
        /// <summary>
        /// The quality information is not supported
        /// </summary>
        NotSupported = 0,
        /// <summary>
        /// The value is not accessible
        /// </summary>
        NotAccessible = 1,
        /// <summary>
        /// No answer has been obtained for the value
        /// </summary>
        NoAnswer = 2,
        /// <summary>
        /// The value is good
        /// </summary>
        Good = 3,
        // Names the format modules use for these values (one value where two names mean one thing).
        none = NotSupported
    }

    /// <summary>
    /// Extension to add a value to symbol sharing item
    /// </summary>
    public interface IValueProvider : IItemExtension
    {
        /// <summary>
        /// Value of the object if the object is a value container
        /// </summary>
        object Value { get; set; }
        /// <summary>
        /// Data quality of the value
        /// </summary>
        DataQuality DataQuality { get; set; }
        /// <summary> 
        /// Event triggered when the data value has been modified
        /// </summary>
        event SymbolsListItemEventHandler OnValueChanged;
        /// <summary>
        /// Event triggered when the quality has been modified
        /// </summary>
        event SymbolsListItemEventHandler OnDataQualityChanged;
    }
    #endregion

    #region IDataStateProvider
    /// <summary>
    /// Addapted state scope of the information (for all non filled types)
    /// </summary>
    public enum DataStateQuality : int
    {
        /// <summary>
        /// The data state informationn is not supported in this context or by this provider
        /// </summary>
        NotSupported = 0,
        /// <summary>
        /// The data is invalid
        /// </summary>
        InvalidData = 1,
        /// <summary>
        /// Data generated but not compiled
        /// </summary>
        DataNotCompiled = 2,
        /// <summary>
        /// Data not generated
        /// </summary>
        DataNotGenerated = 3,
        /// <summary>
        /// Data is validated and has no awaiting state like coding etc...
        /// </summary>
        Good = 4
    }

    /// <summary>
    /// Extension to obtain data state of an element (if not compiled for exemple)
    /// </summary>
    public interface IDataStateProvider : IItemExtension
    {
        /// <summary>
        /// Quality of the data set
        /// </summary>
        DataStateQuality DataQuality { get; set; }
        /// <summary>
        /// Event triggered when data state quuality has been modified
        /// </summary>
        event SymbolsListItemEventHandler OnDataQualityChanged;
    }
    #endregion

    #region Mapping Reference Information
    /// <summary>
    /// Extension to obtain mapping reference informations
    /// </summary>
    public interface IMappingReferenceExtension : IItemExtension
    {
        /// <summary>
        /// The mapping referential ID
        /// </summary>
        string ReferenceID { get; set; }
        /// <summary>
        /// Event triggerred when the ID has changed
        /// </summary>
        event ItemCommonPropertiesEventHandler OnReferenceIDChanged;
    }
    #endregion

    #region Object Properties
    #region Object Properties Extension (named list)
    /// <summary>
    /// Object propertyies extension (named list), (notification by name not index yet)
    /// </summary>
    public interface IObjectPropertiesExtension : IItemExtension, System.Collections.ICollection, IDisposable
    {
        /// <summary>
        /// The extension properties by it's index
        /// </summary>
        /// <param name="Index">The index of the properties to obtain</param>
        /// <returns>The named value at the specified index</returns>
        IExtensionNameValue this[int Index] { get; set; }
        /// <summary>
        /// The extension properties by it's name
        /// </summary>
        /// <param name="Name">The name of the value to obtain (case sensitive)</param>
        /// <returns>The named value with the specified name</returns>
        IExtensionNameValue this[string Name] { get; set; }
        /// <summary>
        /// Event triggered when the value of the named value has changed
        /// </summary>
        event ObjectPropertiesExtensionEventHandler OnValueChanged;
        /// <summary>
        /// Triggered when it's list that has been modified
        /// </summary>
        event ObjectPropertiesExtensionEventHandler OnListModified;
    }
    #endregion
    #endregion

    #region Remote Control Extension
    /// <summary>
    /// Result of a remote control request. Success only means the request has been made, not that
    /// the remote side found or applied it; for example, GoToSourceDefinition may return Success
    /// while the source definition does not exist. NotAvailable and NotSupported tell apart a
    /// missing remote object from an action the remote side does not offer, and Failed covers any
    /// other error. After a result other than Success, LastActionErrorMessage holds the detail.
    /// IRemoteFeedbackExtension.GetBindings pairs this result with the binding array, so callers
    /// should check the result before using the array.
    /// </summary>
    public enum RemoteControlExtensionActionResult
    {
        /// <summary>
        /// Object is not available
        /// </summary>
        NotAvailable,
        /// <summary>
        /// The requested action is not supported
        /// </summary>
        NotSupported,
        /// <summary>
        /// The requested action failed
        /// </summary>
        Failed,
        /// <summary>
        /// The request was sucessful
        /// </summary>
        Success
    }

    /// <summary>
    /// Extension to declare remote control action on a remote symbol sharing link
    /// </summary>
    public interface IRemoteControlExtension : IItemExtension
    {
        /// <summary>
        /// If there is any error in the last obtained result
        /// </summary>
        string LastActionErrorMessage { get; }
        /// <summary>
        /// Tells the remove application to go to the source definition of the information
        /// </summary>
        /// <returns>If the request has been made (it doesnt mean that the source has been found and exists)</returns>
        RemoteControlExtensionActionResult GoToSourceDefinition();
        /// <summary>
        /// Tells the remote application to add a source path for an item
        /// </summary>
        /// <param name="WithInformation">Binding information with manufactuer specific information inside</param>
        /// <returns>If the request has been made</returns>
        RemoteControlExtensionActionResult AddBinding(BindingInformation WithInformation);
        /// <summary>
        /// Tells the remote application to remove a source path for an item
        /// </summary>
        /// <param name="WithInformation">Binding information with manufactuer specific information inside</param>
        /// <returns>If the request has been made</returns>
        RemoteControlExtensionActionResult RemoveBinding(BindingInformation WithInformation);
        /// <summary>
        /// Tells the remote application to clear all binding fo the item
        /// </summary>
        /// <returns>If the request has been made</returns>
        RemoteControlExtensionActionResult ClearBindings();
        /// <summary>
        /// Tells the remote application to declare this information as the orignal one if multiple definition exists
        /// </summary>
        /// <param name="WithInformation">Binding information with manufactuer specific information inside</param>
        /// <returns>If the request has been made</returns>
        RemoteControlExtensionActionResult DeclareItemConflic(BindingInformation WithInformation);
    }
    #endregion

    #region Remote Feedback Extension
    /// <summary>
    /// Remote feedback extension (to request from remote system)
    /// </summary>
    public interface IRemoteFeedbackExtension : IItemExtension
    {
        /// <summary>
        /// Gets the list of binding as described the manufacturer
        /// </summary>
        /// <returns>Array of binding and the result of the request</returns>
        System.Tuple<RemoteControlExtensionActionResult, BindingInformation[]> GetBindings();
    }
    #endregion

    /// <summary>
    /// Types of extensions which can be associated to items
    /// </summary>
    [Flags]
    public enum IItemExtensionType
    {
        /// <summary>
        /// Value of the item from the maker
        /// </summary>
        Value = 1,
        /// <summary>
        /// Other properties from the maker, can be a set of properties
        /// </summary>
        Properties = 2,
        /// <summary>
        /// Remote control interface
        /// </summary>
        RemoteControl = 4,
        /// <summary>
        /// Remote feedback interface
        /// </summary>
        RemoteFeedBack = 8,
        /// <summary>
        /// Mapping reference information
        /// </summary>
        MappingReference = 16,
        /// <summary>
        /// Data State like Data Building / compiling etc...
        /// </summary>
        DataState = 32,
        /// <summary>
        /// User defined extension to everan editor specific interface and the associated extension provider
        /// </summary>
        User = 64,
        /// <summary>
        /// Reserved
        /// </summary>
        Reserved = 128,
        // Names the format modules use for these values (one value where two names mean one thing).
        None = 0,
        NoExtension = None, IItemExtensionType_UNAVAILABLE = None,
        ValueExtension = Value, Variant = Value, ForSingleLineFormat = Value,
        ObjectPropertiesExtension = Properties,
        RemoteControlExtension = RemoteControl,
        RemoteFeedbackExtension = RemoteFeedBack,
        MappingReferenceExtension = MappingReference,
        UserExtension = User,
        ReservedExtension = Reserved,
        DataSource = 256,
        StaticData = 512,
        Symbologie = 1024,
        MetaData = 2048
    }

    /// <summary>
    /// Extension interface (a basic list element)
    /// </summary>
    public interface IItemExtension
    {
        /// <summary>
        /// The owner of the extension, null when not attached, filled by the parent item
        /// </summary>
        IItemCommonProperties Owner { get; set; }
        /// <summary>
        /// The extension type
        /// </summary>
        IItemExtensionType SupportedExtension { get; }
        /// <summary>
        /// Get the extension interface of this object
        /// </summary>
        /// <param name="SupportedExtension">Item extension type to return</param>
        /// <returns>Return an extension of the same type, but not the same object instance</returns>
        IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension);
        /// <summary>
        /// Clones the destintation object
        /// </summary>
        /// <param name="Source">The object source</param>
        void CloneFrom(IItemExtension Source);
        /// <summary>
        /// Clones the destintation object
        /// </summary>
        /// <returns>The cloned object</returns>
        IItemExtension GetNewClone();
        #region Serializer interfaces
        /// <summary>
        /// Upload data from serialized string
        /// </summary>
        /// <param name="Data">String data, must be conform to what the extension is waiting for</param>
        /// <param name="ExtensionType">The extension datatype</param>
        void FromSerializer(string Data, IItemExtensionType ExtensionType);
        /// <summary>
        /// Upload data from XML element, path must be created to Data from this node
        /// </summary>
        /// <param name="FromNode">Parent of data root</param>
        /// <param name="ExtensionType">The extension datatype</param>
        void FromSerializer(XmlNode FromNode, IItemExtensionType ExtensionType);
        /// <summary>
        /// Gets strinng serializer 
        /// </summary>
        /// <param name="ExtensionType">The extension datatype</param>
        /// <returns>The extension serialized string</returns>
        string ToSerializer(IItemExtensionType ExtensionType);
        /// <summary>
        /// Serializes extension to the specified XML node
        /// </summary>
        /// <param name="ToNode">The destination node, where Path extension after in XML view</param>
        /// <param name="ExtensionType">The extension datatype</param>
        void ToSerializer(XmlNode ToNode, IItemExtensionType ExtensionType);
        #endregion
        /// <summary>
        /// Event triggered when the data has been modified
        /// </summary>
        event ItemCommonPropertiesEventHandler OnModified;
    }
}
