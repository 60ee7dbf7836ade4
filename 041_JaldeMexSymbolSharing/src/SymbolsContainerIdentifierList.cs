/*
 * Keeps an ordered list of SymbolsContainerIdentifier items whose names stay unique when added
 * through Add or Insert. Callers can read items by index, enumerate them, look one up by name, or
 * replace the whole content from another list. The ICollection members report no synchronization,
 * SyncRoot is the list object itself, and CopyTo always throws. Dispose and Clear both just empty
 * the list, which stays usable afterward.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class describing project in the current local user
    /// </summary>
    public class SymbolsContainerIdentifierList : System.Collections.ICollection, System.Collections.Generic.IEnumerable<SymbolsContainerIdentifier>, IDisposable
    {
        /// <summary>
        /// Items keep insertion order, and Insert can place an item at any position.
        /// </summary>
        System.Collections.Generic.List<SymbolsContainerIdentifier> _InternalList;

        public SymbolsContainerIdentifierList()
        {
            _InternalList = new System.Collections.Generic.List<SymbolsContainerIdentifier>();
        }

        public int Count
        {
            get
            {
                return _InternalList.Count;
            }
        }




        #region ICollection implementation

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// This indexer is read-only; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from the inner List.
        /// </summary>
        public SymbolsContainerIdentifier this[int Index]
        {
            get
            {
                return (_InternalList[Index]);
            }
        }



        #region IEnumerable implementation

        public System.Collections.Generic.IEnumerator<SymbolsContainerIdentifier> GetEnumerator()
        {
            // Changing the list while this enumerator is in use makes its next MoveNext throw
            // InvalidOperationException.
            return _InternalList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            _InternalList.Clear();
        }

        #endregion

        #region ICollection implementation

        public void CopyTo(Array array, int index)
        {
            // Code that copies through ICollection.CopyTo gets an exception for any arguments, so
            // callers must enumerate instead.
            throw new InvalidOperationException();
        }

        #endregion

        public void Add(SymbolsContainerIdentifier Item)
        {
            if (Item == null)
            {
                throw new ArgumentNullException(
                    "Item", "SymbolsContainerIdentifier argument cannot be null!");
            }

            // Project already exits ?
            foreach (SymbolsContainerIdentifier ss in this._InternalList)
            {
                // Names are compared ordinally and case-sensitively, so 'Main' and 'main' can both
                // be added. Each Add scans the whole list.
                if (ss.Name == Item.Name)
                {
                    throw new InvalidOperationException(
                    "A container with name '" + Item.Name + "' already exists in container list");
                }
            }
            _InternalList.Add(Item);
        }

        public void Insert(SymbolsContainerIdentifier Item, ushort AtIndex)
        {
            if (Item == null)
            {
                throw new ArgumentNullException(
                    "Item", "SymbolsContainerIdentifier argument cannot be null!");
            }

            // Project already exits ?
            foreach (SymbolsContainerIdentifier ss in this._InternalList)
            {
                if (ss.Name == Item.Name)
                {
                    throw new InvalidOperationException(
                    "A container with name '" + Item.Name + "' already exists in container list");
                }
            }
            // The duplicate-name check runs before the index is used. AtIndex equal to Count
            // appends, and an index above Count makes List.Insert throw
            // ArgumentOutOfRangeException. The ushort type caps the index at 65535.
            _InternalList.Insert(AtIndex, Item);
        }

        public bool Contains(SymbolsContainerIdentifier TheContainer)
        {
            if (TheContainer == null)
            {
                throw new ArgumentNullException(
                    "TheContainer", "TheContainer argument cannot be null!");
            }

            foreach (SymbolsContainerIdentifier ss in _InternalList)
            {
                // Membership uses the item's Equals, not the name test that Add and Insert apply.
                if (ss.Equals(TheContainer))
                {
                    return true;
                }
            }
            return false;
        }

        public SymbolsContainerIdentifier FindByIdentifier(string IdentifierName)
        {
            foreach (SymbolsContainerIdentifier ss in _InternalList)
            {
                // Returns the first item with exactly this name, or null when none matches.
                if (ss.Name == IdentifierName)
                {
                    return ss;
                }
            }
            return null;
        }

        public void CloneFrom(SymbolsContainerIdentifierList FromList)
        {
            if (FromList == null)
            {
                throw new ArgumentNullException(
                    "FromList", "FromList argument cannot be null!");
            }

            // Items are shared, not copied, and no duplicate check runs. Passing this same list
            // clears it before it is enumerated, which leaves it empty.
            _InternalList.Clear();
            foreach (SymbolsContainerIdentifier ss in FromList)
            {
                _InternalList.Add(ss);
            }
        }

        /// <summary>
        /// Resets this instance to its default state (no key)
        /// </summary>
        public void Clear()
        {
            if (this.Count == 0)
            {
                return;
            }


            this._InternalList.Clear();
        }
    }
}
