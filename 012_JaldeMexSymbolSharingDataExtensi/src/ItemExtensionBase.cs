using System;
using System.Xml;

namespace JaldeMex.SymbolSharing.DataExtension
{
    // Inside the namespace, so the alias comes before the engine's Symbol class.
    using Symbol = JaldeMex.SymbolSharing;

    /// <summary>
    /// This class is a basic implementation of <see cref="JaldeMex.SymbolSharing.DataExtension.IItemExtension"/> for <see cref="JaldeMex.SymbolSharing.IItemCommonProperties"/> 
    /// </summary>
    public class ItemExtensionBase : IItemExtension
    {
        #region FIELDS
        
        /// <summary>
        /// Extension type supported by this instance of IItemExtension
        /// </summary>
        protected IItemExtensionType _SupportedExtension;

        private Symbol.IItemCommonProperties _Owner;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Owner of the IItemExtension
        /// </summary>
        public Symbol.IItemCommonProperties Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        /// <summary>
        /// Supported extension of this IItemExtension
        /// </summary>
        public IItemExtensionType SupportedExtension
        {
            get { return _SupportedExtension; }
        }

        #endregion

        #region EVENTS HANDLERS

        /// <summary>
        /// Handler used to report modification in values in the extension
        /// </summary>
        public event Symbol.ItemCommonPropertiesEventHandler OnModified;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor inherit 
        /// </summary>
        protected ItemExtensionBase()
        {

        }

        /// <summary>
        /// Constructor inherit 
        /// </summary>
        /// <param name="WithOwner">owner of this item extension</param>
        protected ItemExtensionBase(Symbol.IItemCommonProperties WithOwner)
        {
            _Owner = WithOwner;
            // Constructing with an owner also sets this extension on the owner. Passing null
            // throws here.
            _Owner.ItemExtension = this;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Provides IItemExtension whos has implementation for specific extension to query
        /// </summary>
        /// <param name="SupportedExtension">extension to query</param>
        /// <returns><see cref="IItemExtension"/> or 'null' if no implementation provider</returns>
        public virtual IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension)
        {
            return null;
        }

        /// <summary>
        /// Provide Cloning for the Extension
        /// </summary>
        /// <param name="Source">source of cloned values</param>
        public virtual void CloneFrom(IItemExtension Source)
        {
            // Cloning shares the source's owner and does not set owner.ItemExtension, so the owner
            // keeps pointing to its original extension.
            _Owner = Source.Owner;
        }

        /// <summary>
        /// Create a clone of this extension
        /// </summary>
        public virtual IItemExtension GetNewClone()
        {
            return null;
        }

        #endregion

        #region SERIALIZER METHODS

        /// <summary>
        /// Provides values extension from Serialize String
        /// </summary>
        /// <param name="Data">data to apply</param>
        /// <param name="ExtensionType">type of the extension to apply data</param>
        public virtual void FromSerializer(string Data, IItemExtensionType ExtensionType)
        {
            throw new JaldeMex.SymbolSharing.SymbolsSharingException("Can't call FromSerializer from ItemExtensionBase");
        }

        /// <summary>
        /// Provides values extension from XmlNode
        /// </summary>
        /// <param name="FromNode"> <see cref="System.Xml.XmlNode"/> representation of information </param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public virtual void FromSerializer(XmlNode FromNode, IItemExtensionType ExtensionType)
        {
            throw new JaldeMex.SymbolSharing.SymbolsSharingException("Can't call FromSerializer from ItemExtensionBase");
        }

        /// <summary>
        /// Provides serialized string from values
        /// </summary>
        /// <param name="ExtensionType">type of the extension to translate to serialized string</param>
        /// <returns>serialized string</returns>
        public virtual string ToSerializer(IItemExtensionType ExtensionType)
        {
            throw new JaldeMex.SymbolSharing.SymbolsSharingException("Can't call ToSerializer from ItemExtensionBase");
        }

        /// <summary>
        /// Provides serialized result in a XmlNode container
        /// </summary>
        /// <param name="ToNode"><see cref="System.Xml.XmlNode"/> container for extension property</param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public virtual void ToSerializer(XmlNode ToNode, IItemExtensionType ExtensionType)
        {
            throw new JaldeMex.SymbolSharing.SymbolsSharingException("Can't call ToSerializer from ItemExtensionBase");
        }

        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// Provides a method raised whenever data has been changed 
        /// </summary>
        protected void RaiseOnModified()
        {
            if (OnModified != null)
            {
                // OnModified passes the owner, which is null for an extension built without one.
                OnModified(_Owner);
            }
        }

        #endregion
    }
}
