/*
 * Engine-owned ordered collection of symbol links that accepts only `InternalSymbolsLink`
 * instances and refuses writes when read-only. Removal paths first run `PrepareRemoving`, which
 * raises `OnLinkRemoving`, lets the link prepare and unsubscribes it. They then dispose the link
 * while `SymbolsSharingManager.AllowLinkDispose` is raised, drop it under a lock on `SyncRoot`,
 * and raise `OnLinkRemoved`. The indexer setter and `Add` also require
 * `SymbolsSharingManager.AllowLinkAdd`. Seven change events of each stored link are forwarded as
 * `OnLinkModified`. Free IDs and ID lookups come from `UniqueIDGenerator`, not from the list
 * contents.
 */
using JaldeMex.SymbolSharing.Logging;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    public sealed class SymbolsLinkList : IEnumerable, IDisposable
    {
        #region Properties and Fileds

        /// <summary>
        /// Backing list. Writes happen under `lock (SyncRoot)`, while indexed reads and enumeration
        /// take no lock.
        /// </summary>
        private List<ISymbolsLink> _InternalList;
        private bool _IsReadOnly;
        /// <summary>
        /// Raised for the duration of `Clear`. `Remove` and `RemoveAt` return silently while it is
        /// set.
        /// </summary>
        private bool _ListClearing { get; set; }
        public int Count { get { return _InternalList.Count; } }
        public bool IsSynchronized { get { return false; } }
        /// <summary>
        /// The list object itself, so outside code locking on the list contends with the internal
        /// writes.
        /// </summary>
        public object SyncRoot { get { return this; } }
        public bool IsReadOnly { get { return _IsReadOnly; } }

        #endregion Properties and Fileds

        #region List members

        /// <summary>
        /// Replacing an entry runs the `Add` checks, then fully removes the old link before storing
        /// the new one. An out-of-range index throws on the read of the old link, before anything
        /// is disposed.
        /// </summary>
        public ISymbolsLink this[int Index]
        {
            get { return _InternalList[Index]; }
            set
            {
                //we need to check not only if the list is readonly but also if the assembly user is trying to modify the list.
                if (value == null)
                {
                    throw new ArgumentNullException("Index", "Index value cannot be null!");
                }
                else if (_IsReadOnly)
                {
                    throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
                }
                else if (!SymbolsSharingManager.AllowLinkAdd)
                {
                    throw new SymbolsSharingException("Adding link directly to the list is forbiden!");
                }

                CheckWhetherItemIsOfInternalSymbolsLinkType(value);                
                ISymbolsLink TheSymbolsLink = _InternalList[Index];
                PrepareRemoving(TheSymbolsLink);
                // Link disposal is permitted only while this flag is up, and it is lowered
                // straight after.
                SymbolsSharingManager.AllowLinkDispose = true;
                ((TheSymbolsLink as InternalSymbolsLink)).Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
                RaiseOnLinkRemovedEvent(TheSymbolsLink);
                lock (SyncRoot) _InternalList[Index] = value;
                // The new link is subscribed and reported as added, like Add and Insert.
                SubscribeToSymbolLinkModifiedEvents(value);
                RaiseOnLinkAddedEvent(value);
            }
        }

        public void Add(ISymbolsLink TheLink)
        {
            // `AllowLinkAdd` is checked before null, so a null add while adding is not allowed
            // reports `SymbolsSharingException`.
            if (!SymbolsSharingManager.AllowLinkAdd)
            {
                throw new SymbolsSharingException("Adding link directly to the list is forbiden!");
            }
            else if (TheLink == null)
            {
                throw new ArgumentNullException("TheLink", "TheLink argument cannot be null!");
            }
            else if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }
            CheckWhetherItemIsOfInternalSymbolsLinkType(TheLink);
            // The link is subscribed before it is stored, and `OnLinkAdded` is raised last.
            SubscribeToSymbolLinkModifiedEvents(TheLink);
            lock (SyncRoot) _InternalList.Add(TheLink);
            RaiseOnLinkAddedEvent(TheLink);
        }

        public void Remove(ISymbolsLink TheLink)
        {
            if (TheLink == null)
            {
                throw new ArgumentNullException("TheLink", "Item argument cannot be null!");
            }
            else if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }
            else if (_ListClearing)
            {
                return;
            }
            // Membership is not checked. A link not in the list is still prepared, disposed and
            // reported removed, and `List.Remove` then simply returns false.
            PrepareRemoving(TheLink);
            SymbolsSharingManager.AllowLinkDispose = true;
            // A `Dispose` failure is reported to the manager and logged, and the removal still
            // proceeds.
            try
            {
                TheLink.Dispose();
            }
            catch (Exception e)
            {
                SymbolsSharingManager.OnModuleError(null, ErrorCodes.InternalMissUseOfModuleInterface, $"Cant Dispose Extension module");
                LogHelper.Error(e.Message);
            }
            SymbolsSharingManager.AllowLinkDispose = false;
            lock (SyncRoot) _InternalList.Remove(TheLink);
            RaiseOnLinkRemovedEvent(TheLink);
        }

        public void RemoveAt(int TheIndex)
        {
            if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }
            else if (_ListClearing)
            {
                return;
            }
            // Unlike `Remove`, a `Dispose` exception propagates here, and the link stays in the
            // list.
            ISymbolsLink Link = _InternalList[TheIndex];
            PrepareRemoving(Link);
            SymbolsSharingManager.AllowLinkDispose = true;
            Link.Dispose();
            SymbolsSharingManager.AllowLinkDispose = false;
            lock (SyncRoot) _InternalList.RemoveAt(TheIndex);
            RaiseOnLinkRemovedEvent(Link);
        }

        /// <summary>
        /// Hands out the backing list's enumerator, so changing the list during a `foreach` makes
        /// the enumerator throw `InvalidOperationException`.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return (IEnumerator)_InternalList.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Copying out is not supported; every call throws.
            throw new InvalidOperationException();
        }

        public void Dispose()
        {
            // Disposal works only inside an engine operation that has raised `AllowLinkDispose`;
            // it then empties the list through `Clear`.
            if (!SymbolsSharingManager.AllowLinkDispose)
            {
                throw new SymbolsSharingException("Can't Dispose a SymbolsLinkList out of the Engine");
            }
            Clear();
        }

        public string GetFreeID()
        {
            // The ID comes from the global generator, independent of what this list holds.
            return UniqueIDGenerator.GetNextSymbolsLinkID();
        }

        public void Clear(SymbolsLinkGroup TheGroup)
        {
            if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }
            // A null group clears everything. Otherwise the loop walks backwards so each
            // `RemoveAt` shifts only indices already visited: with Count 3, it checks 2, 1, then
            // 0.
            if (TheGroup == null)
            {
                Clear();
            }
            else
            {
                for (int i = Count - 1; i >= 0; i--)
                {
                    if (this[i].BelongToGroup.ID == TheGroup.ID)
                    {
                        RemoveAt(i);
                    }
                }
            }
        }

        public IEnumerable<ISymbolsLink> GetSymbolLinksBelongingToGroup(SymbolsLinkGroup TheGroup)
        {
            // A null group returns the live backing list itself, while a group returns a `FindAll`
            // snapshot copy.
            return TheGroup == null ? (IEnumerable<ISymbolsLink>)_InternalList : _InternalList.FindAll((ISymbolsLink TheSymbolLink) =>
            {
                return TheSymbolLink.BelongToGroup.ID == TheGroup.ID;
            });
        }

        public ISymbolsLink GetLinkAssociatedWithID(string WithID)
        {
            // Null or empty IDs return null without consulting the generator.
            if (string.IsNullOrEmpty(WithID))
            {
                return null;
            }
            ISymbolsLink TmpLink = UniqueIDGenerator.GetSymbolLinkAssociatedToID(WithID);
            return TmpLink;
        }

        #endregion List members

        #region Events

        public event SymbolsLinkListEventHandler OnLinkRemoving;

        public event SymbolsLinkListEventHandler OnLinkModified;

        #endregion Events

        internal SymbolsLinkList()
        {
            _InternalList = new List<ISymbolsLink>();
        }

        /// <summary>
        /// Unlike `Add`, `Insert` does not check `AllowLinkAdd`. It raises `OnLinkAdded` before
        /// subscribing to the link's change events.
        /// </summary>
        internal void Insert(int TheIndex, ISymbolsLink TheLink)
        {
            //we need to check not only if the list is readonly but also if the assembly user is trying to modify the list.
            if (TheLink == null)
            {
                throw new ArgumentNullException("Item", "Item argument cannot be null!");
            }
            else if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }

            CheckWhetherItemIsOfInternalSymbolsLinkType(TheLink);
            
            lock (SyncRoot) _InternalList.Insert(TheIndex, TheLink);
            RaiseOnLinkAddedEvent(TheLink);
            SubscribeToSymbolLinkModifiedEvents(TheLink);
        }

        internal void Clear()
        {
            if (_IsReadOnly)
            {
                throw new LinkAccessException("SymbolsLinkList is read only and cannot be modified!");
            }
            else if (Count == 0)
            {
                return;
            }
            if (_ListClearing)
            {
                throw new InvalidOperationException("SymbolsLinkList is already clearing its content!");
            }
            _ListClearing = true;
            SymbolsSharingManager.AllowLinkDispose = true;
            try
            {
                // Enumeration stays valid because `Remove` and `RemoveAt` calls made from event
                // handlers return early while `_ListClearing` is set.
                foreach (ISymbolsLink l in this)
                {
                    PrepareRemoving(l);
                    l.Dispose();
                    if (this.OnLinkRemoved != null)
                    {
                        // Raised per link directly, with the same effect as
                        // `RaiseOnLinkRemovedEvent`.
                        this.OnLinkRemoved(this, l);
                    }
                }
                SymbolsSharingManager.AllowLinkDispose = false;
                // Items are dropped only after all links have been disposed. An exception inside the
                // loop leaves the list still filled, while both flags are always reset.
                lock (SyncRoot) _InternalList.Clear();
            }
            finally
            {
                SymbolsSharingManager.AllowLinkDispose = false;
                _ListClearing = false;
            }
        }

        internal event SymbolsLinkListEventHandler OnLinkRemoved;

        internal event SymbolsLinkListEventHandler OnLinkAdded;

        /// <summary>
        /// Null is ignored. `OnLinkRemoving` fires for any link type, while the link's own
        /// preparation and unsubscribing apply only to `InternalSymbolsLink`.
        /// </summary>
        private void PrepareRemoving(ISymbolsLink TheSymbolsLink)
        {
            if (TheSymbolsLink != null)
            {
                if (OnLinkRemoving != null)
                {
                    OnLinkRemoving(this, TheSymbolsLink);
                }
                if (TheSymbolsLink is InternalSymbolsLink)
                {
                    (TheSymbolsLink as InternalSymbolsLink).PrepareRemoving();
                    UnsubscribeFromSymbolLinkModifiedEvents(TheSymbolsLink);
                }
            }
        }

        private void RaiseOnLinkModifiedEvent(ISymbolsLink TheSymbolsLink)
        {
            if (this.OnLinkModified != null)
            {
                this.OnLinkModified(this, TheSymbolsLink);
            }
        }
        /// <summary>
        /// Matches the link events' (sender, link) signature and replaces the sender with this list
        /// before re-raising.
        /// </summary>
        private void RaiseOnLinkModifiedEvent(object Obj, ISymbolsLink LinkInfo)
        {
            if (this.OnLinkModified != null)
            {
                this.OnLinkModified(this, LinkInfo);
            }
        }
        private void RaiseOnLinkAddedEvent(ISymbolsLink TheSymbolsLink)
        {
            if (this.OnLinkAdded != null)
            {
                this.OnLinkAdded(this, TheSymbolsLink);
            }
        }

        private void RaiseOnLinkRemovedEvent(ISymbolsLink TheSymbolsLink)
        {
            if (this.OnLinkRemoved != null)
            {
                this.OnLinkRemoved(this, TheSymbolsLink);
            }
        }

        private void CheckWhetherItemIsOfInternalSymbolsLinkType(ISymbolsLink TheItem)
        {
            // Rejects any other `ISymbolsLink` implementation, which lets removal code cast to
            // `InternalSymbolsLink` safely.
            if (!(TheItem is InternalSymbolsLink))
            {
                throw new InvalidOperationException("Only InternalSymbolsList objects could be stored in the list");
            }
        }

        private void SubscribeToSymbolLinkModifiedEvents(ISymbolsLink TheSymbolLink)
        {
            // Each call adds handlers, so subscribing the same link twice forwards every change
            // twice. This list must stay in step with `UnsubscribeFromSymbolLinkModifiedEvents`.
            TheSymbolLink.OnLastUpdateDateChanged += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnLinkUpdated += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnNameChanged += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnSourceChanged += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnSourceFileDateChanged += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnStateChanged += RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnUpdateModeChanged += RaiseOnLinkModifiedEvent;
        }

        private void UnsubscribeFromSymbolLinkModifiedEvents(ISymbolsLink TheSymbolLink)
        {
            // Mirrors the seven subscriptions one for one, so a removed link no longer raises
            // `OnLinkModified`.
            TheSymbolLink.OnLastUpdateDateChanged -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnLinkUpdated -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnNameChanged -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnSourceChanged -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnSourceFileDateChanged -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnStateChanged -= RaiseOnLinkModifiedEvent;
            TheSymbolLink.OnUpdateModeChanged -= RaiseOnLinkModifiedEvent;
        }
    }
}
