/*
 * Keeps an ordered list of ConnectionParameter items with unique names, sets itself as each item's
 * owner and relays their change notifications to its own listeners. Add and Insert reject
 * duplicate names, subscribe to the item's settings and value events, and then raise
 * OnConnectionParametersListChanged. Remove and Clear detach those handlers before items leave the
 * list. While the list is locked, every mutator returns without effect, and the Locked setter
 * pushes the same flag into each contained parameter. Lookups by name and by identifier flag, and
 * SetValueFor, all scan in order and take the first match.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Descriptor branch list of a link type
    /// </summary>
    public sealed class ConnectionParametersList : ICollection, IEnumerable<ConnectionParameter>, IDisposable
    {
        private List<ConnectionParameter> _InternalList;
        /// <summary>
        /// When true, Add, Insert, Remove and Clear return silently instead of throwing. It is set
        /// through Locked and reset by Dispose.
        /// </summary>
        private bool _IsLocked;
        public ConnectionParametersList()
        {
            _InternalList = new List<ConnectionParameter>();
        }

        /// <summary>
        /// Gets the number of connection parameters in the list
        /// </summary>
        public int Count => _InternalList.Count;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        /// <summary>
        /// Gets the connection parameter at the given index
        /// </summary>
        public ConnectionParameter this[int Index] => _InternalList[Index];

        /// <summary>
        /// Gets the connection parameter which has the given name (null if none match)
        /// </summary>
        public ConnectionParameter this[string Name]
        {
            get
            {
                var theConnectionParameter = null  as ConnectionParameter;
                // Scans in list order with string equality and returns the first match, or null
                // when no name matches. Because Add and Insert keep names unique, at most one
                // parameter can match.
                foreach ( var aConnectionParameter in _InternalList)
                {
                    if ( aConnectionParameter.Name == Name)
                    {
                        theConnectionParameter = aConnectionParameter;
                        break;
                    }
                }
                return theConnectionParameter;
            }
        }

        public IEnumerator<ConnectionParameter> GetEnumerator() => _InternalList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Copying through the non-generic ICollection interface is not supported, and any call
        /// throws ArgumentException.
        /// </summary>
        public void CopyTo(Array array, int index) => throw new ArgumentException();

        /// <summary>
        /// Gets a value indicating if the given branch is included in the list
        /// </summary>
        /// <param name="TheItem"></param>
        /// <returns></returns>
        public bool Contains(ConnectionParameter TheItem) => _InternalList.Contains(TheItem);

        /// <summary>
        /// Determines the index of a connection parameter in the list
        /// </summary>
        /// <param name="TheItem"></param>
        /// <returns></returns>
        public int IndexOf(ConnectionParameter TheItem) => _InternalList.IndexOf(TheItem);

        /// <summary>
        /// Adds a connection parameter in the list
        /// </summary>
        /// <param name="Item"></param>
        public void Add(ConnectionParameter Item)
        {
            if ( _IsLocked)
            {
                return;
            }
            // The duplicate check runs before any state changes, so a rejected item gets no owner
            // or subscriptions and the list stays as it was. For example, with "Port" already
            // present, adding another "Port" throws ArgumentException.
            CheckWhetherConnectionParameterAlreadyExists(Item);
            Item._Owner = this;
            // With these subscriptions, a settings change on the item re-raises
            // OnConnectionParametersListChanged and a value change re-raises
            // OnConnectionParameterValueChanged.
            Item.OnConnectionParameterSettingsChanged += HasBeenModified;
            Item.OnConnectionParameterValueChanged += WhenConnectionParameterValueChanged;
            _InternalList.Add(Item);
            // Listeners are notified after the item is in the list, so they can already find it by
            // index or by name.
            HasBeenModified(Item);
        }

        /// <summary>
        /// Inserts a connection parameter in the list at the specified index
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Item"></param>
        public void Insert(int Index, ConnectionParameter Item)
        {
            if (_IsLocked)
            {
                return;
            }
            // Uses the same checks and wiring as Add. Index follows List<T>.Insert rules, so 0
            // through Count is valid and Count appends.
            CheckWhetherConnectionParameterAlreadyExists(Item);
            Item._Owner = this;
            Item.OnConnectionParameterSettingsChanged += HasBeenModified;
            Item.OnConnectionParameterValueChanged += WhenConnectionParameterValueChanged;
            _InternalList.Insert(Index, Item);
            HasBeenModified(Item);
        }

        /// <summary>
        /// Remopves a connection parameter from the list
        /// </summary>
        /// <param name="Item"></param>
        public void Remove(ConnectionParameter Item)
        {
            if ( _IsLocked)
            {
                return;
            }
            // An item that is not in the list, as judged by Contains, is ignored and raises no
            // notification.
            if ( !Contains(Item))
            {
                return;
            }
            Unsubscribe(Item);
            // The change event fires before the item leaves the list, so handlers still see it at
            // its old position.
            HasBeenModified(Item);
            _InternalList.Remove(Item);
        }

        public void Clear()
        {
            if (_IsLocked)
            {
                return;
            }
            // Clearing an empty list raises no event.
            if ( _InternalList.Count == 0)
            {
                return;
            }
            UnsubscribeToAllConnectionParameterChangedEvent();
            _InternalList.Clear();
            // Null is passed as the modified item because the change affects the whole list, not a
            // single parameter.
            HasBeenModified(null);
        }

        /// <summary>
        /// Remove owner references
        /// </summary>
        public void Dispose()
        {
            // Unlocks the list first. If the list holds items, each is detached from its owner and
            // events and the inner list is dropped. If it is empty, the method returns early and
            // the inner list is kept.
            _IsLocked = false;
            if ( _InternalList.Count == 0 )
            {
                return;
            }
            UnsubscribeToAllConnectionParameterChangedEvent();
            _InternalList.Clear();
            _InternalList = null;
        }


        /// <summary>
        /// Defines whether the list should be locked (not modifiable)
        /// </summary>
        internal bool Locked
        {
            set
            {
                // Only a real change of the flag is propagated, so setting the same value again
                // leaves the parameters untouched.
                if (_IsLocked != value)
                {
                    _IsLocked = value;
                    foreach (var aConnectionParameter in _InternalList)
                    {
                        aConnectionParameter.Locked = _IsLocked;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the connection parameter the identifier provider function should be connected to
        /// </summary>
        /// <returns></returns>
        public ConnectionParameter GetIdentifierProviderParameter()
        {
            // Returns the first parameter whose IsConnectionIdentifier is true, or null if there
            // is none.
            foreach ( ConnectionParameter aConnectionParameter in this )
            {
                if ( aConnectionParameter.IsConnectionIdentifier)
                {
                    return aConnectionParameter;
                }
            }
            return null;
        }

        public override bool Equals(object obj)
        {
            var otherList = obj as ConnectionParametersList;
            if ( otherList == null )
            {
                return false;
            }
            // Lists are equal when they have the same count and ConnectionParameter.Equals holds
            // at every position, so order matters: [A, B] and [B, A] are not equal. The lock state
            // is not compared.
            if ( otherList._InternalList.Count != _InternalList.Count )
            {
                return false;
            }
            for (var i = 0; i < _InternalList.Count; i++)
            {
                var aConnectionParameter = _InternalList[i];
                if ( !aConnectionParameter.Equals(otherList._InternalList[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = -289543791;
            // Combines the default hash of the inner list object with the lock flag using the
            // multiply-add pattern.
            hashCode = hashCode * -1521134295 + EqualityComparer<List<ConnectionParameter>>.Default.GetHashCode(_InternalList);
            hashCode = hashCode * -1521134295 + _IsLocked.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Sets the value of the specified connection parameter
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <param name="WithValue"></param>
        /// <returns></returns>
        internal bool SetValueFor(string ParameterName, object WithValue)
        {
            // A null value is rejected up front. Any other value is stored as its ToString text,
            // so 8080 becomes "8080".
            if ( WithValue == null )
            {
                throw new ArgumentNullException("WithValue");
            }
            ConnectionParameter aParameter = null ;
            foreach (ConnectionParameter aConnectionParameter in this)
            {
                if ( aConnectionParameter.Name == ParameterName)
                {
                    aParameter = aConnectionParameter;
                    break;
                }
            }
            if ( aParameter != null )
            {
                // Writes through InternalSetValue on the first parameter whose name equals
                // ParameterName.
                aParameter.InternalSetValue = WithValue.ToString();
            }
            // Returns true when a parameter with that name was found and set, and false otherwise.
            return aParameter != null;
        }


        /// <summary>
        /// Raised with the parameter whose value changed, relayed from any contained item.
        /// </summary>
        public event ConnectionParameterEventHandler OnConnectionParameterValueChanged;
        /// <summary>
        /// Raised with the item that was added, inserted, removed or whose settings changed, or
        /// with null after Clear.
        /// </summary>
        public event ConnectionParameterEventHandler OnConnectionParametersListChanged;

        /// <summary>
        /// Checks whether the connection parameter already exists in the list
        /// </summary>
        /// <param name="Item"></param>
        private void CheckWhetherConnectionParameterAlreadyExists(ConnectionParameter Item)
        {
            if (_InternalList.Find(connectionParameter => connectionParameter.Name == Item.Name) != null)
            {
                // The duplicate name is passed as the exception's paramName argument.
                throw new ArgumentException("The same ConnectionParameter already exists!", Item.Name);
            }
        }

        /// <summary>
        /// Validates a batch in two steps: first that its names are pairwise distinct, then that
        /// none of them clashes with a name already in the list.
        /// </summary>
        private void CheckWhetherConnectionParametersAlreadyExist(IEnumerable<ConnectionParameter> Collection)
        {
            CheckWhetherPassedCollectionItemsAreDistinct(Collection);
            foreach (var aConnectionParameter in Collection)
            {
                CheckWhetherConnectionParameterAlreadyExists(aConnectionParameter);
            }
        }

        private void CheckWhetherPassedCollectionItemsAreDistinct(IEnumerable<ConnectionParameter> Collection)
        {
            var listCollection = Collection.ToList();
            // Compares the names of every pair with i < j. For example, the names A, B, A fail at
            // i = 0, j = 2.
            for (var i = 0; i < Collection.Count(); i++)
            {
                for (int j = i + 1; j < Collection.Count(); j++)
                {
                    if ( listCollection[i].Name == listCollection[j].Name)
                    {
                        throw new ArgumentException("Collection items are not distinct!", "Collection");
                    }
                }
            }
        }


        private void HasBeenModified(ConnectionParameter ModifiedItem)
        {
            OnConnectionParametersListChanged?.Invoke(ModifiedItem);
        }

        private void WhenConnectionParameterValueChanged(ConnectionParameter Sender)
        {
            OnConnectionParameterValueChanged?.Invoke(Sender);
        }


        /// <summary>
        /// Reverses the wiring done by Add and Insert and clears the owner back-reference.
        /// </summary>
        private void Unsubscribe(ConnectionParameter Item)
        {
            Item._Owner = null;
            Item.OnConnectionParameterSettingsChanged -= HasBeenModified;
            Item.OnConnectionParameterValueChanged -= WhenConnectionParameterValueChanged;
        }

        /// <summary>
        /// Only detaches the items; the caller clears the list afterwards.
        /// </summary>
        private void UnsubscribeToAllConnectionParameterChangedEvent()
        {
            foreach ( var aConnectionParameter in _InternalList )
            {
                Unsubscribe(aConnectionParameter);
            }
        }
    }
}
