using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// This class complies with <see cref="IObjectPropertiesExtension"/> for <see cref="IItemExtension"/> :  
    /// </summary>
    /// <seealso cref="IObjectPropertiesExtension"/>
    /// <seealso cref="JaldeMex.SymbolSharing.DataExtension.ExtensionNameValue"/>
    public class DefaultObjectExtensionProperties : ItemExtensionBase, IObjectPropertiesExtension, ICollection, IDisposable
    {
        #region FIELDS

        /// <summary>
        /// Entries are unique by Name, which Add, Insert and RequestNameChange enforce. The list
        /// order is kept and is used by Equals.
        /// </summary>
        private List<ExtensionNameValue> _InternalList;

        /// <summary>
        /// Start Char for serialization of IObjectPropertiesExtension
        /// </summary>
        const char _StartSequenceElement = '{';

        /// <summary>
        /// End Char for serialization of IObjectPropertiesExtension
        /// </summary>
        const char _EndSequenceElement = '}';

        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        public DefaultObjectExtensionProperties() :
            base()
        {
            _SupportedExtension = IItemExtensionType.Properties;
            _InternalList = new List<ExtensionNameValue>();
        }

        /// <summary>
        /// Constructor with direct link to an object
        /// </summary>
        /// <param name="WithOwner">associated owner of the IObjectPropertiesExtension</param>
        public DefaultObjectExtensionProperties(IItemCommonProperties WithOwner) :
            base(WithOwner)
        {
            _SupportedExtension = IItemExtensionType.Properties;
            _InternalList = new List<ExtensionNameValue>();
        }

        /// <summary>
        /// The finalizer clears the list without unsubscribing. After Dispose has set the field to
        /// null, there is nothing left to clear.
        /// </summary>
        ~DefaultObjectExtensionProperties()
        {
            if (_InternalList != null)
                _InternalList.Clear();
            _InternalList = null;
        }

        #endregion


        #region interface ICollection

        /// <summary>
        /// ICollection implementation
        /// </summary>
        public int Count
        {
            get { return _InternalList.Count; }
        }

        /// <summary>
        /// ICollection implementation
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// ICollection implementation
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        #endregion


        #region IEnumerable, IEnumerator

        /// <summary>
        /// Provides IEnumerator
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }

        /// <summary>
        /// CopyTo Prohibited on <see cref="IObjectPropertiesExtension"/>
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        /// <exception cref="ArgumentException">CopyTo Prohibited on <see cref="IObjectPropertiesExtension"/></exception>
        public void CopyTo(Array array, int index)
        {
            // CopyTo always throws, so ICollection consumers that copy into an array cannot use
            // this class.
            throw new ArgumentException();
        }

        #endregion


        #region interface IObjectPropertiesExtension

        /// <summary>
        /// Define whether collection contains a <see cref="ExtensionNameValue"/>
        /// </summary>
        /// <param name="TheItem"></param>
        /// <returns>true if exists</returns>
        public bool Contains(ExtensionNameValue TheItem)
        {
            return _InternalList.Contains(TheItem);
        }

        /// <summary>
        /// Get the index of a <see cref="ExtensionNameValue"/> in the IObjectPropertiesExtension
        /// </summary>
        /// <param name="TheItem"><see cref="ExtensionNameValue"/> to get index</param>
        /// <returns>Index of the property</returns>
        public int IndexOf(ExtensionNameValue TheItem)
        {
            return _InternalList.IndexOf(TheItem);
        }

        /// <summary>
        /// Provides an indexer allowing by number getting access to <see cref="ExtensionNameValue"/>
        /// </summary>
        public IExtensionNameValue this[int Index]
        {
            get { return _InternalList[Index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Provides an indexer allowing by value name getting access to <see cref="ExtensionNameValue"/>
        /// </summary>
        public IExtensionNameValue this[string Name]
        {
            get
            {
                ExtensionNameValue requestedValue = null;

                // This is a linear, case-sensitive search by name. It returns null when no entry
                // matches.
                foreach (ExtensionNameValue nameValue in _InternalList)
                {
                    if (nameValue.Name == Name)
                    {
                        requestedValue = nameValue;
                        break;
                    }
                }

                return requestedValue;
            }
            set { throw new NotSupportedException(); }
        }
        
        /// <summary>
        /// Add a IObjectPropertiesExtension
        /// </summary>
        /// <param name="TupleNameValue">IObjectPropertiesExtension unformatted object to add</param>
        /// <exception cref="SymbolsSharingException">Tuple already exists in the list</exception>
        public void Add(ExtensionNameValue TupleNameValue)
        {
            // The duplicate check runs before anything is changed, so a rejected entry is neither
            // subscribed nor added.
            CheckWhetherTupleAlreadyExists(TupleNameValue);
            SubscribeTo(TupleNameValue);
            
            _InternalList.Add(TupleNameValue);

            HasBeenModified(TupleNameValue);
        }

        /// <summary>
        /// Inserts an element into the list at a given index
        /// </summary>
        /// <param name="Index">The index</param>
        /// <param name="TupleNameValue">The item to insert</param>
        public void Insert(int Index, ExtensionNameValue TupleNameValue)
        {
            CheckWhetherTupleAlreadyExists(TupleNameValue);
            SubscribeTo(TupleNameValue);

            _InternalList.Insert(Index, TupleNameValue);

            HasBeenModified(TupleNameValue);
        }

        /// <summary>
        /// Removes the element from the List
        /// </summary>
        /// <param name="TupleNameValue">the property to remove</param>
        public void Remove(ExtensionNameValue TupleNameValue)
        {
            if (!Contains(TupleNameValue))
            {
                return;
            }

            // Here the handlers and the modification events run before the entry leaves the list,
            // so handlers still see it in the collection.
            Unsubscribe(TupleNameValue);
            HasBeenModified(TupleNameValue);

            _InternalList.Remove(TupleNameValue);
        }

        /// <summary>
        /// Clear internal List
        /// </summary>
        public void Clear()
        {
            if (_InternalList.Count == 0)
            {
                return;
            }
            
            // Handlers are detached before clearing, so entries held elsewhere no longer reach
            // this collection.
            UnsubscribeToAllTupleChangedEvent ();
            
            _InternalList.Clear();

            // A null item in OnListModified means the whole list changed.
            HasBeenModified(null);
        }

        /// <summary>
        /// Dispose 
        /// </summary>
        public void Dispose()
        {
            UnsubscribeToAllTupleChangedEvent();

            _InternalList.Clear();
            _InternalList = null;
        }

        #endregion


        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj">object to check equality with</param>
        /// <returns>true if equal</returns>
        public override bool Equals(object obj)
        {
            DefaultObjectExtensionProperties _ExtObj = obj as DefaultObjectExtensionProperties;
            if (_ExtObj == null) return false;
            // Equality depends on order: the same entries in a different order are not equal.
            if (_InternalList.Count != _ExtObj._InternalList.Count) return false;

            for (int i = 0; i < _InternalList.Count; i++)
            {
                if (!_InternalList[i].Equals(_ExtObj._InternalList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -289543791;
            // The hash comes from the list reference, while Equals compares contents. Two equal
            // instances can therefore give different hash codes.
            hashCode = hashCode * -1521134295 + EqualityComparer<List<ExtensionNameValue>>.Default.GetHashCode(_InternalList);
            return hashCode;
        }

        /// <summary>
        /// Provides IItemExtension whos has implementation for specific extension to query
        /// </summary>
        /// <param name="SupportedExtension">extension to query</param>
        /// <returns><see cref="IItemExtension"/> or 'null' if no implementation provider</returns>
        public sealed override IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension)
        {
            if (SupportedExtension == IItemExtensionType.Properties)
                return this;

            return null;
        }

        /// <summary>
        /// Provide Cloning for the Extension
        /// </summary>
        /// <param name="Source">source of cloned values</param>
        public override void CloneFrom(IItemExtension Source)
        {
            if ((Source.SupportedExtension & IItemExtensionType.Properties) > 0)
            {
                base.CloneFrom(Source);

                IObjectPropertiesExtension ext = Source as IObjectPropertiesExtension;
                // Existing entries are cleared first, and each source entry is copied into a new
                // ExtensionNameValue. The copies do not share events with the source.
                Clear();

                foreach (ExtensionNameValue nameVal in ext)
                {
                    Add(new ExtensionNameValue(nameVal.Name, nameVal.Value));   
                }
            }
            else
            {
                throw new CloneOperationException("Source do not supports IItemExtensionType.Properties type");
            }
        }

        /// <summary>
        /// Create a clone of this extension
        /// </summary>
        public override IItemExtension GetNewClone()
        {
            DefaultObjectExtensionProperties theClone = new DefaultObjectExtensionProperties();

            theClone.CloneFrom(this);

            return theClone;
        }

        #region SERIALIZER METHODS

        /// <summary>
        /// Provides values extension from Serialize String
        /// </summary>
        /// <param name="Data">data to apply</param>
        /// <param name="ExtensionType">type of the extension to apply data</param>
        public override void FromSerializer(string Data, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.Properties)
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DefaultObjectExtensionProperties for requested Extension Type");
            }
            else
            {
                // with format [Name:Value,Name:Value, ...]

                string filteredData = Data.Substring(Data.IndexOf('[') + 1, Data.LastIndexOf(']') - Data.IndexOf('[') - 1);
                // Split runs on filteredData, and the loop takes the pieces in pairs.
                // For the ToSerializer output the "Name" pieces sit at even indexes, each followed by its "Value" piece.
                string[] filterByProperty = filteredData.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (int idx = 0; idx < filterByProperty.Length; idx++, idx++)
                {
                    string subExpr = filterByProperty[idx];
                    string valueExpr = filterByProperty[idx + 1];
                    int wIdx = subExpr.IndexOf(':');
                    int vIdx = valueExpr.IndexOf(':');

                    if (wIdx > 0 && vIdx > 0)
                    {
                        // The name is taken after the colon and its opening quote, dropping the
                        // closing quote.
                        string propertyName = subExpr.Substring(wIdx + 2, subExpr.Length - wIdx - 3);
                        // The value skips the colon and its opening quote, then drops two trailing
                        // characters. For example, "Value:\"ab\"}" gives "ab".
                        string propertyValue = valueExpr.Substring(vIdx + 2, valueExpr.Length - vIdx - 4);

                        ExtensionNameValue anExtensionNameValue = new ExtensionNameValue();
                        anExtensionNameValue.Name = propertyName;
                        anExtensionNameValue.Value = propertyValue;

                        Add(anExtensionNameValue);
                    }
                    else
                    {
                        throw new SymbolsSharingException("Bad Data format in FromSerializer(String,IItemExtensionType) : " + subExpr);
                    }
                }
            }
        }

        /// <summary>
        /// Provides values extension from XmlNode
        /// </summary>
        /// <param name="FromNode"> <see cref="System.Xml.XmlNode"/> representation of information </param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public override void FromSerializer(XmlNode FromNode, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.Properties)
            {
                throw new SymbolsSharingException("Can't get IObjectPropertiesExtension for requested Extension Type");
            }

            // The list is cleared only after the owner check, so a refused read keeps the
            // existing entries.
            
            if (Owner != null && !Owner.AttachedToLink.ReadOnly)
            {
                Clear();
                XmlNode propertyNode = FromNode.SelectSingleNode("Properties");

                if (propertyNode != null)
                {
                   foreach (XmlNode value in propertyNode.SelectNodes("Property"))
                    {
                        // Property elements without a Name attribute are skipped silently. A
                        // repeated Name throws from Add.
                        XmlAttribute nameNode = value.Attributes["Name"];

                        if (nameNode != null)
                        {
                            ExtensionNameValue valueTuple = new ExtensionNameValue();
                            valueTuple.Name = nameNode.Value;
                            valueTuple.Value = value.InnerText;

                            Add(valueTuple);
                        }
                   }
                }
            }
            else
            {
                throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
            }
        }

        /// <summary>
        /// Provides serialized string from values
        /// </summary>
        /// <param name="ExtensionType">type of the extension to translate to serialized string</param>
        /// <returns>serialized string</returns>
        public override string ToSerializer(IItemExtensionType ExtensionType)
        {
            // idx counts the entries already written, so a comma goes between entries and not
            // after the last one.
            int idx = 0;

            if (ExtensionType != IItemExtensionType.Properties)
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DefaultObjectExtensionProperties for requested Extension Type");
            }

            string theSerialized = "";
            theSerialized += _StartSequenceElement.ToString();
            // The result has the form "{Properties:[{Name:\"a\",Value:\"b\"},...]}". An empty list
            // gives "{Properties:[]}".
            theSerialized += "Properties:[";

            foreach (ExtensionNameValue aNameValue in _InternalList)
            {
                 idx++;
                 theSerialized += aNameValue.ToString();

                 if (idx < _InternalList.Count)
                 {
                     theSerialized += ",";
                 }
            }

            theSerialized += "]" + _EndSequenceElement.ToString();

           return theSerialized;
        }

        /// <summary>
        /// Provides serialized result in a XmlNode container
        /// </summary>
        /// <param name="ToNode">container for extension property</param>
        /// <param name="ExtensionType">type of the extension to apply</param>
        public override void ToSerializer(XmlNode ToNode, IItemExtensionType ExtensionType)
        {
            if (ExtensionType != IItemExtensionType.Properties)
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DefaultObjectExtensionProperties for requested Extension Type");
            }

            if (ToNode != null)
            {
                // The Properties element is written even when the list is empty, so the XML reader
                // then finds an empty container.
                XmlNode propertyRootNode = ToNode.OwnerDocument.CreateElement("Properties");
                ToNode.AppendChild(propertyRootNode);

                foreach (ExtensionNameValue aNameValue in _InternalList)
                {
                    XmlNode propertyNode = ToNode.OwnerDocument.CreateElement("Property");
                    XmlAttribute nameAttribute = ToNode.OwnerDocument.CreateAttribute("Name");
                    nameAttribute.Value = aNameValue.Name;
                    
                    propertyNode.Attributes.Append(nameAttribute);
                    propertyNode.InnerText = aNameValue.Value;

                    propertyRootNode.AppendChild(propertyNode);
                }
            }
            else
            {
                throw new SymbolsSharingException("Can't provide ToSerialize on DefaultObjectExtensionProperties ; ToNode parameter is null");
            }
        }

        #endregion

        #region EVENT HANDLERS

        /// <summary>
        /// Event raised whenever the value has been changed
        /// </summary>
        public event ObjectPropertiesExtensionEventHandler OnValueChanged;

        /// <summary>
        /// Event raised whenever a IObjectPropertiesExtension has been changed i.e.added, removed, ...
        /// </summary>
        public event ObjectPropertiesExtensionEventHandler OnListModified;

        #endregion

        #region PRIVATE METHODS

        private void HasBeenModified(IExtensionNameValue ModifiedItem)
        {
            if (OnListModified != null)
            {
                OnListModified(Owner, ModifiedItem);
            }
            
            RaiseOnModified();
        }

        private void CheckWhetherTupleAlreadyExists(ExtensionNameValue Item)
        {
            // Names are compared exactly and case-sensitively.
            ExtensionNameValue result = _InternalList.Find(delegate(ExtensionNameValue NameValue) { return NameValue.Name == Item.Name; });

            if (result != null)
            {
                throw new SymbolsSharingException("An entry in the list for " + Item.Name + " already exists!");
            }
        }

        private void SubscribeTo(ExtensionNameValue Item)
        {
            Item.OnExtensionNameRequestNameChange += RequestNameChange;
            // SettingChanged is routed to HasBeenModified, so a name or value change on an entry
            // raises OnListModified.
            Item.OnExtensionNameValueSettingChanged += HasBeenModified;
            Item.OnExtensionNameValueValueChanged += WhenValueChanged;
        }

        private void Unsubscribe(ExtensionNameValue Item)
        {
            Item.OnExtensionNameRequestNameChange -= RequestNameChange;
            Item.OnExtensionNameValueSettingChanged -= HasBeenModified;
            Item.OnExtensionNameValueValueChanged -= WhenValueChanged;
        }

        private void UnsubscribeToAllTupleChangedEvent()
        {
            foreach (ExtensionNameValue Tuple in _InternalList)
            {
                Unsubscribe(Tuple);
            }
        }

        private void WhenValueChanged(IExtensionNameValue Sender)
        {
            if (OnValueChanged != null)
            {
                OnValueChanged(Owner, Sender);
            }
            RaiseOnModified();
        }

        /// <summary>
        /// This runs before the entry's name is changed. Throwing here stops the rename, because
        /// the setter only assigns after the request returns. The entry being renamed never
        /// matches, since equal names skip the request.
        /// </summary>
        private void RequestNameChange(IExtensionNameValue Sender, string ProposedName)
        {
            foreach (ExtensionNameValue nameValue in _InternalList)
            {
                if (nameValue.Name == ProposedName)
                {
                    string strAdState = "";

                    if (Owner != null)
                    {
                        strAdState = " for " + Owner.FullName;
                    }

                    throw new SymbolsSharingException(ProposedName + " already exists in " + this.GetType().ToString() + strAdState);
                }
            }
        }

        #endregion
    }
}
