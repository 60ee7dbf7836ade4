/*
 * Keeps an ordered list of link groups, each with a distinct ID, and wraps the list operations so
 * that adding a group subscribes this list to its name-change event and raises OnGroupAdded.
 * Removing a group first detaches every symbol link that belongs to it, unsubscribes, and raises
 * OnGroupRemoving. Which links belong to a group comes from the shared link list on
 * SymbolsSharingManager, and that manager's EventsAreSuspended flag silences both events. New IDs
 * come from UniqueIDGenerator, which ID lookups also consult. Replacing or clearing groups
 * disposes them, while Remove and RemoveAt leave the group undisposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// The members marked new hide the List&lt;T&gt; versions only when called through this type.
    /// Calls made through a List&lt;SymbolsLinkGroup&gt; or IList reference reach the base methods
    /// and skip these checks and events.
    /// </summary>
    public class SymbolsLinkGroupList : List<SymbolsLinkGroup>, IDisposable
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SymbolsLinkGroupList()
            : base()
        {

        }

        #region Public Events
        /// <summary>
        /// Raised from PrepareRemoving while the group is still in the list, after its links have
        /// been detached.
        /// </summary>
        internal event SymbolsLinkGroupListEventHandler OnGroupRemoving;
        /// <summary>
        /// Raised after the base insertion, so handlers already find the group in the list.
        /// </summary>
        internal event SymbolsLinkGroupListEventHandler OnGroupAdded;
        #endregion

        #region Public Properties
        public SymbolsLinkGroup this[int Index]
        {
            get
            {
                if (Index < 0 || Index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException("Index", "Index out of SymbolsLinkGroupList range!");
                }

                return base[Index];
            }
            set
            {
                if (Index < 0 || Index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException("Index", "Index out of SymbolsLinkGroupList range!");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("Index", "Index value cannot be null!");
                }
                // The ID check covers every slot, including the one being replaced, so the new
                // group's ID must differ from all current IDs, the outgoing group's as well.
                if (this.Exists(delegate(SymbolsLinkGroup AGroup) { return AGroup.ID == value.ID; }))
                {
                    throw new ItemIDException("A group with ID " + value.ID + "already exist within the List");
                }
                // All checks have passed by this point, so a throw above leaves the list and the
                // old group untouched.
                SymbolsLinkGroup aSymbolLinkGroup = base[Index];
                this.PrepareRemoving(aSymbolLinkGroup);

                aSymbolLinkGroup.Dispose();

                base[Index] = value;

                // The incoming group is subscribed, but OnGroupAdded is not raised here.
                this.SubscribeToSymbolLinkGroupModifiedEvents(value);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The name is built from the ID: if the generator returns "7", the group is named
        /// "LinkGroup7". Add throws ItemIDException if that ID is already in the list.
        /// </summary>
        public SymbolsLinkGroup CreatesNewGroup()
        {
            String aNewGroupID = GetFreeID();
            SymbolsLinkGroup aGroup = new SymbolsLinkGroup(aNewGroupID, "LinkGroup" + aNewGroupID);

            this.Add(aGroup);

            return aGroup;
        }

        /// <summary>
        /// Clear disposes every group, so no group remains usable after Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Clear();
        }

        public String GetFreeID()
        {
            return UniqueIDGenerator.GetNextSymbolsLinkGroupID();
        }


        /// <summary>
        /// PrepareRemoving raises OnGroupRemoving inside the loop, and a handler that changed this
        /// list would make the enumerator throw. base.Clear runs only after every group has been
        /// detached and disposed.
        /// </summary>
        public new void Clear()
        {
            foreach (SymbolsLinkGroup aGroup in this)
            {
                this.PrepareRemoving(aGroup);
                aGroup.Dispose();
            }

            base.Clear();
        }

        /// <summary>
        /// The result depends on the shared link list held by SymbolsSharingManager, not on this
        /// list's contents.
        /// </summary>
        public IEnumerable<ISymbolsLink> GetSymbolLinksBelongingToGroup(SymbolsLinkGroup TheGroup)
        {
            return SymbolsSharingManager.LinkList.GetSymbolLinksBelongingToGroup(TheGroup);
        }

        /// <summary>
        /// A null or empty ID returns null without consulting the generator. Otherwise the lookup
        /// goes to UniqueIDGenerator instead of searching this list.
        /// </summary>
        public SymbolsLinkGroup GetGroupAssociatedWithID(String WithID)
        {
            if (String.IsNullOrEmpty(WithID))
            {
                return null;
            }

            SymbolsLinkGroup aGroupFound = UniqueIDGenerator.GetLinkGroupAssociatedToID(WithID);
            return aGroupFound;
        }

        /// <summary>
        /// A group that is not in the list is ignored without error.
        /// </summary>
        public new void Remove(SymbolsLinkGroup TheGroup)
        {
            if (TheGroup == null)
            {
                throw new ArgumentNullException("TheGroup", "TheGroup argument cannot be null!");
            }

            if (this.Contains(TheGroup))
            {
                this.PrepareRemoving(TheGroup);
                base.Remove(TheGroup);
            }
        }

        /// <summary>
        /// The index is checked before base[TheIndex] is read, so PrepareRemoving never runs for a
        /// missing slot.
        /// </summary>
        public new void RemoveAt(int TheIndex)
        {
            if (TheIndex < 0 || TheIndex >= this.Count)
            {
                throw new ArgumentOutOfRangeException("TheIndex", "TheIndex out of SymbolsLinkGroupList range!");
            }

            SymbolsLinkGroup aGroup = base[TheIndex];
            this.PrepareRemoving(aGroup);

            base.RemoveAt(TheIndex);
        }

        public new void RemoveRange(int TheIndex, int WithCount)
        {
            // TheIndex + WithCount must not exceed Count, so a range may end at the last element.
            // For example, with Count 5, index 3 and count 2 removes the last two items.
            if (WithCount < 0 || WithCount > this.Count || TheIndex + WithCount > this.Count)
            {
                throw new ArgumentException("WithCount is invalid!", "WithCount");
            }
            if (TheIndex < 0 || TheIndex >= this.Count)
            {
                throw new ArgumentOutOfRangeException("TheIndex", "TheIndex out of SymbolsLinkGroupList range!");
            }

            // Each removal shifts later items down, so the same index is removed WithCount times.
            // With [A,B,C,D,E], index 1 and count 3 removes B, C and D, leaving [A,E].
            for (int i = 0; i < WithCount; i++)
            {
                this.RemoveAt(TheIndex);
            }
        }

        public new int RemoveAll(Predicate<SymbolsLinkGroup> Match)
        {
            int anEntriesRemovedNumber = 0;

            // Matches are collected first so that removing them does not disturb enumeration. Each
            // one goes through Remove, so its links are detached and the event is raised.
            List<SymbolsLinkGroup> aGroupListToRemove = this.FindAll(Match);
            if (aGroupListToRemove.Count >= 0)
            {
                foreach (SymbolsLinkGroup aLinkGroup in aGroupListToRemove)
                {
                    this.Remove(aLinkGroup);
                    anEntriesRemovedNumber++;
                }
            }

            return anEntriesRemovedNumber;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Order: validate, subscribe, store, then raise, so handlers see a group that is already
        /// wired and listed.
        /// </summary>
        internal new void Add(SymbolsLinkGroup TheGroup)
        {
            if (TheGroup == null)
            {
                throw new ArgumentNullException("Item", "Item argument cannot be null!");
            }
            if (this.Exists(delegate(SymbolsLinkGroup AGroup) { return AGroup.ID == TheGroup.ID; }))
            {
                throw new ItemIDException("A group with ID " + TheGroup.ID + " already exist within the List");
            }
            this.SubscribeToSymbolLinkGroupModifiedEvents(TheGroup);

            base.Add(TheGroup);

            this.RaiseOnGroupAdded(TheGroup);
        }

        /// <summary>
        /// Groups are added one at a time. If one fails the null or ID check, the groups before it
        /// stay in the list.
        /// </summary>
        internal new void AddRange(IEnumerable<SymbolsLinkGroup> TheCollection)
        {
            if (TheCollection == null)
            {
                throw new ArgumentNullException("Collection", "Collection argument cannot be null!");
            }

            foreach (SymbolsLinkGroup toAddGroup in TheCollection)
            {
                this.Add(toAddGroup);
            }

        }

        /// <summary>
        /// The index must be below Count, so this cannot append at the end, and on an empty list
        /// every call throws.
        /// </summary>
        internal new void Insert(int TheIndex, SymbolsLinkGroup TheGroup)
        {
            if (TheGroup == null)
            {
                throw new ArgumentNullException("Item", "Item argument cannot be null!");
            }
            if (TheIndex < 0 || TheIndex >= this.Count)
            {
                throw new ArgumentOutOfRangeException("TheIndex", "TheIndex out of SymbolsLinkGroupList range!");
            }
            if (this.Exists(delegate(SymbolsLinkGroup AGroup) { return AGroup.ID == TheGroup.ID; }))
            {
                throw new ItemIDException("A group with ID " + TheGroup.ID + " already exist within the List");
            }
            this.SubscribeToSymbolLinkGroupModifiedEvents(TheGroup);

            base.Insert(TheIndex, TheGroup);

            this.RaiseOnGroupAdded(TheGroup);
        }

        internal new void InsertRange(int TheIndex, IEnumerable<SymbolsLinkGroup> TheCollection)
        {
            if (TheCollection == null)
            {
                throw new ArgumentNullException("Collection", "Collection argument cannot be null!");
            }

            // Uses base.Insert directly, so the inserted groups get none of the checks,
            // subscriptions or events that Insert applies. The running index keeps the
            // collection's order: [X,Y] at index 2 puts X at 2 and Y at 3.
            int aCurrentIndex = TheIndex;

            foreach (SymbolsLinkGroup toInsertGroup in TheCollection)
            {
                base.Insert(aCurrentIndex, toInsertGroup);
                aCurrentIndex++;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Null is ignored. Steps run as detach links, unsubscribe, then raise, before the caller
        /// removes or disposes the group.
        /// </summary>
        private void PrepareRemoving(SymbolsLinkGroup TheSymbolsLinkGroup)
        {
            if (TheSymbolsLinkGroup != null)
            {
                IEnumerable<ISymbolsLink> aListOfSymbolsLinksBelongingToGroup = this.GetSymbolLinksBelongingToGroup(TheSymbolsLinkGroup);

                // The foreach casts each ISymbolsLink to InternalSymbolsLink, so a link of any
                // other type throws InvalidCastException.
                foreach (InternalSymbolsLink aSymbolsLink in aListOfSymbolsLinksBelongingToGroup)
                {
                    // Set to NULL the link 
                    aSymbolsLink.BelongToGroup = null;
                }

                // Unsubscribing before the event means handlers that rename the group no longer
                // reach this list.
                this.UnSubscribeToSymbolLinkGroupModifiedEvents(TheSymbolsLinkGroup);
                this.RaiseOnGroupRemoving(TheSymbolsLinkGroup);
            }
        }

        /// <summary>
        /// Called from Add, Insert and the indexer setter.
        /// </summary>
        private void SubscribeToSymbolLinkGroupModifiedEvents(SymbolsLinkGroup TheGroup)
        {
            TheGroup.OnNameChanged += WhenAGroupIsModified;
        }

        private void UnSubscribeToSymbolLinkGroupModifiedEvents(SymbolsLinkGroup TheGroup)
        {
            TheGroup.OnNameChanged -= WhenAGroupIsModified;
        }

        private void WhenAGroupIsModified(SymbolsLinkGroup TheGroup)
        {
        }

        private void RaiseOnGroupAdded(SymbolsLinkGroup TheGroup)
        {
            // While events are suspended, nothing is raised even if handlers are attached. The
            // null check covers the case where no handler is attached.
            if (!SymbolsSharingManager.EventsAreSuspended)
            {
                if (this.OnGroupAdded != null)
                {
                    this.OnGroupAdded(TheGroup);
                }
            }
        }

        private void RaiseOnGroupRemoving(SymbolsLinkGroup TheGroup)
        {
            // Uses the same suspension and null checks as RaiseOnGroupAdded.
            if (!SymbolsSharingManager.EventsAreSuspended)
            {
                if (this.OnGroupRemoving != null)
                {
                    this.OnGroupRemoving(TheGroup);
                }
            }
        }
        #endregion
    }
}
