/*
 * Holds plain name/value pairs and a collection of them that can be applied to a
 * ConnectionParametersList. Add and Insert reject a second setting whose name already exists, so
 * names stay unique within the list. MapTo then pushes each pair to the target through SetValueFor
 * and reports whether every one was accepted.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    public class ConnectionParameterSetting
    {

        public ConnectionParameterSetting()
        {

        }

        public string Name { get; set; } 

        public string Value { get; set; }
    }

    public sealed class ConnectionParameterSettingList : ICollection, IDisposable
    {
        private List<ConnectionParameterSetting> _InternalList;

        public ConnectionParameterSettingList()
        {
            _InternalList = new List<ConnectionParameterSetting>();
        }

        public int Count
        {
            get { return _InternalList.Count; }
        }

        /// <summary>
        /// No locking is done inside; SyncRoot is the collection itself for callers that lock
        /// externally.
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; ; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }

        /// <summary>
        /// Always throws, so ICollection consumers that copy the collection fail; enumerate it
        /// instead.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            throw new ArgumentException();
        }

        //Copy content of current list to TheList merging by parameters names
        public bool MapTo(ConnectionParametersList TheList)
        {
            if (TheList == null)
                throw new ArgumentException("List to Map to is null or empty");

            bool _Result = true;

            if (TheList.Count >= 0)
            {
                // Every setting is attempted even after one fails, and the result is false if
                // SetValueFor returned false for any of them. An empty settings list returns true.
                foreach (ConnectionParameterSetting _ConnectionParameterSetting in _InternalList)
                {
                    if (!TheList.SetValueFor(_ConnectionParameterSetting.Name, _ConnectionParameterSetting.Value))
                    {
                        _Result = false;
                    }
                }
            }

            return _Result;
        }

        /// <summary>
        /// ConnectionParameterSetting does not override Equals, so Contains and IndexOf match by
        /// reference: a different object with the same name is not found.
        /// </summary>
        public bool Contains(ConnectionParameterSetting TheItem)
        {
            return _InternalList.Contains(TheItem);
        }

        public int IndexOf(ConnectionParameterSetting TheItem)
        {
            return _InternalList.IndexOf(TheItem);
        }

        /// <summary>
        /// Returns the Value at a certain index.
        /// </summary>
        public ConnectionParameterSetting this[int Index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
            // list.
            get { return _InternalList[Index]; }
        }

        /// <summary>
        /// Add an item to the list
        /// </summary>
        /// <param name="Item"></param>
        public void Add(ConnectionParameterSetting Item)
        {
            // Throws ArgumentException before adding if an existing setting has the same Name, so
            // the list is left unchanged.
            CheckWhetherConnectionParameterAlreadyExists(Item);
            _InternalList.Add(Item);
        }

        /// <summary>
        /// Insert an item at the defined index.
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Item"></param>
        public void Insert(int Index, ConnectionParameterSetting Item)
        {
            CheckWhetherConnectionParameterAlreadyExists(Item);
            _InternalList.Insert(Index, Item);
        }

        /// <summary>
        /// Remove an item from the list
        /// </summary>
        /// <param name="Item"></param>
        public void Remove(ConnectionParameterSetting Item)
        {
            // Removing an item that is not in the list is a silent no-op.
            if (!Contains(Item))
                return;

            _InternalList.Remove(Item);
        }

        public void Clear()
        {
            _InternalList.Clear();
        }

        /// <summary>
        /// Afterwards the internal list is null, so later calls to members that use it, including a
        /// second Dispose, throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _InternalList.Clear();
            _InternalList = null;
        }

        private void CheckWhetherConnectionParameterAlreadyExists(ConnectionParameterSetting Item)
        {
            // Names are compared with string ==, which is ordinal and case-sensitive, and two null
            // names count as duplicates.
            if (_InternalList.Find((ConnectionParameterSetting) => { return ConnectionParameterSetting.Name == Item.Name; }) != null)
                throw new ArgumentException("The same ConnectionParameterSetting already exists!", "Item");
        }

        /// <summary>
        /// Validates a batch: first that its own names are distinct, then that none clashes with a
        /// name already in the list.
        /// </summary>
        private void CheckWhetherConnectionParametersAlreadyExist(IEnumerable<ConnectionParameterSetting> Collection)
        {
            CheckWhetherPassedCollectionItemsAreDistinct(Collection);

            foreach (ConnectionParameterSetting _ConnectionParameterSetting in Collection)
            {
                CheckWhetherConnectionParameterAlreadyExists(_ConnectionParameterSetting);
            }
        }


        /// <summary>
        /// Compares every pair once; e.g. names {"A","B","A"} fail at i=0, j=2.
        /// </summary>
        private void CheckWhetherPassedCollectionItemsAreDistinct(IEnumerable<ConnectionParameterSetting> Collection)
        {
            List<ConnectionParameterSetting> _ListOfConnectionParameterSetting = Collection.ToList();

            for (int i = 0; i < Collection.Count(); i++)
            {
                for (int j = i + 1; j < Collection.Count(); j++)
                {
                    if (_ListOfConnectionParameterSetting[i].Name == _ListOfConnectionParameterSetting[j].Name)
                        throw new ArgumentException("Collection items are not distinct!", "Collection");
                }
            }
        }
    }
}
