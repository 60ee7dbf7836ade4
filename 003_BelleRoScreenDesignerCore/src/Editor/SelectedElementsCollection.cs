/*
 * An observable list of selected elements owned by a ScreenCanvas. It keeps several things in step
 * with its contents: each element's attached IsSelected flag, counts of immovable and resizable
 * items, and the owner's SelectedItem. Every mutation except SetItem first calls the owner's
 * FinishPendingDrag. Clear, SelectOnly and AddRange wrap their work in a SelectionMonitor, which
 * silences change events while its counter is above zero and then raises one Reset, plus Count and
 * Item[] notifications, when the outermost monitor is disposed. IsUpdatingCollection is set during
 * each change and then restored to its earlier value, so nested calls leave it true until the
 * outer call ends.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;
using System.Linq;
using System.ComponentModel;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class SelectedElementsCollection : ObservableCollection<IElement>
    {
        /// <summary>
        /// Nesting depth of active SelectionMonitor instances; property and collection events pass
        /// through only while this is zero.
        /// </summary>
        private int _selectionCounter;
        private readonly ScreenCanvas _owner;
        /// <summary>
        /// True only during AddRange, which makes HasNonSiblingsSelected report false while items
        /// are being appended.
        /// </summary>
        private bool _disableSiblingCheck;

        /// <summary>
        /// Number of selected items whose IsMovable is false. It goes up on insert, down on remove,
        /// is adjusted on replace and is reset to zero on clear.
        /// </summary>
        public int ImmovableObjectCount { get; private set; }
        public int ResizableObjectCount { get; private set; }
        internal bool IsUpdatingCollection { get; private set; }


        internal SelectedElementsCollection(ScreenCanvas owner) => _owner = owner ?? throw new ArgumentNullException(nameof(owner));

        protected override void ClearItems()
        {
            // An empty selection returns here before any drag is finished and before any Reset
            // event is raised.
            if (Count == 0) return; //nothing selected

            using (new SelectionMonitor(this))
            {
                _owner.FinishPendingDrag();
                // The earlier value is restored in finally, so a Clear nested inside AddRange or
                // SelectOnly does not end the outer update early.
                var curVal = IsUpdatingCollection;

                try
                {
                    IsUpdatingCollection = true;
                    // Flags are cleared before base.ClearItems because the items must still be in
                    // the list to be enumerated.
                    foreach (var element in this)
                    {
                        ScreenCanvas.SetIsSelected(element, false);
                    }
                    ImmovableObjectCount = 0;
                    ResizableObjectCount = 0;
                    base.ClearItems();
                    _owner.SelectedItem = null;
                }
                finally
                {
                    IsUpdatingCollection = curVal;
                }
            }
        }

        /// <summary>
        /// Replaces the selection with items. The comparison is order-sensitive: if the selection
        /// is [A,B] and items is [B,A], the two are not equal, so the selection is cleared and
        /// rebuilt as [B,A]. Because everything runs inside one monitor, listeners see a single
        /// Reset.
        /// </summary>
        public void SelectOnly(IList<IElement> items)
        {
            if (items is null) throw new ArgumentNullException(nameof(items));
            using (new SelectionMonitor(this))
            {
                _owner.FinishPendingDrag();

                if (items.Count == 0)
                {
                    Clear();
                }
                else
                {
                    if (!items.SequenceEqual(this))
                    {
                        Clear();
                        // AddRange drops any item whose parent differs from the first item's
                        // parent, so the rebuilt selection can be smaller than items.
                        AddRange(items);
                    }
                }
            }
        }

        public void AddRange(IEnumerable<IElement> items)
        {
            if (items is null) throw new ArgumentNullException(nameof(items));
            using (new SelectionMonitor(this))
            {
                _owner.FinishPendingDrag();
                var curVal = IsUpdatingCollection;

                try
                {
                    IsUpdatingCollection = true;
                    _disableSiblingCheck = true;

                    var first = true;
                    IContainerElement? parent = null;

                    // Parents are compared with the first item in items, not with the existing
                    // selection. Example: for [A under P, B under Q, C under P], A and C are
                    // appended and B is skipped.
                    foreach (var item in items)
                    {
                        if (first)
                        {
                            parent = item.GetParent();
                            first = false;
                        }

                        else if (!Equals(parent, item.GetParent()))
                            continue;


                        // Calling InsertItemInternal rather than InsertItem lets SelectedItem be
                        // set once after the loop instead of after every item.
                        InsertItemInternal(Count, item);
                    }

                    // SelectedItem is the lone element when exactly one is selected, and null for
                    // zero or several.
                    _owner.SelectedItem = Count == 1 ? this[0] : null;
                }
                finally
                {
                    _disableSiblingCheck = false;
                    IsUpdatingCollection = curVal;
                }
            }
        }

        /// <summary>
        /// Reached through Add and Insert. No monitor is used here, so the base class raises a
        /// normal Add event unless an outer monitor is active.
        /// </summary>
        protected override void InsertItem(int index, IElement item)
        {
            if (item is null) throw new ArgumentNullException(nameof(item));
            _owner.FinishPendingDrag();
            var curVal = IsUpdatingCollection;

            try
            {
                IsUpdatingCollection = true;
                InsertItemInternal(index, item);
                _owner.SelectedItem = Count == 1 ? this[0] : null;
            }
            finally
            {
                IsUpdatingCollection = curVal;
            }
        }

        private void InsertItemInternal(int index, IElement item)
        {
            ScreenCanvas.SetIsSelected(item, true);

            // An index past the start of an empty list is turned into 0, so base.InsertItem gets a
            // valid position.
            if (index > 0 && Count == 0)
                index = 0;


            if (!item.IsMovable)
                ImmovableObjectCount++;

            if (item.IsResizable)
                ResizableObjectCount++;


            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _owner.FinishPendingDrag();
            var curVal = IsUpdatingCollection;

            try
            {
                IsUpdatingCollection = true;
                var item = this[index];
                ScreenCanvas.SetIsSelected(item, false);

                if (!item.IsMovable)
                    ImmovableObjectCount--;

                if (item.IsResizable)
                    ResizableObjectCount--;


                base.RemoveItem(index);
                // After the removal, a single remaining item becomes SelectedItem; otherwise it is
                // null.
                _owner.SelectedItem = Count == 1 ? this[0] : null;
            }
            finally
            {
                IsUpdatingCollection = curVal;
            }
        }

        /// <summary>
        /// The replaced item's contributions to both counts are taken away and the new item's are
        /// added, so the totals stay matched to the list's contents.
        /// </summary>
        protected override void SetItem(int index, IElement item)
        {
            if (item is null) throw new ArgumentNullException(nameof(item));
            var curVal = IsUpdatingCollection;

            try
            {
                IsUpdatingCollection = true;
                var prev = this[index];
                if (!prev.IsMovable) ImmovableObjectCount--;

                if (prev.IsResizable) ResizableObjectCount--;


                ScreenCanvas.SetIsSelected(prev, false);
                ScreenCanvas.SetIsSelected(item, true);

                if (index > 0 && Count == 0) index = 0;

                if (!item.IsMovable) ImmovableObjectCount++;

                if (item.IsResizable) ResizableObjectCount++;


                base.SetItem(index, item);
                _owner.SelectedItem = Count == 1 ? this[0] : null;
            }
            finally
            {
                IsUpdatingCollection = curVal;
            }
        }

        /// <summary>
        /// Clears the whole selection when any selected element has a parent other than element's.
        /// Example: with children of P selected, passing a child of Q empties the selection.
        /// </summary>
        internal void ClearIfCollectionHasNonSiblings(IElement element)
        {
            if (HasNonSiblingsSelected(element))
                Clear();
        }

        private bool HasNonSiblingsSelected(IElement element)
        {
            // Returns false while AddRange is running, so a sibling check made during that time
            // never triggers a clear.
            if (_disableSiblingCheck) return false;
            var parent = element.GetParent();
            return this.Any(i => !Equals(i.GetParent(), parent));
        }

        /// <summary>
        /// While any monitor is active these events are dropped; the monitor's Dispose raises
        /// replacements for them.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_selectionCounter == 0)
                base.OnPropertyChanged(e);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_selectionCounter == 0)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Used in using blocks: the constructor increments the owner's counter and Dispose
        /// decrements it. Nested monitors therefore produce notifications only when the last one is
        /// disposed.
        /// </summary>
        private sealed class SelectionMonitor : System.IDisposable
        {
            private readonly SelectedElementsCollection _collection;

            public SelectionMonitor(SelectedElementsCollection collection)
            {
                _collection = collection;
                collection._selectionCounter++;
            }

            public void Dispose()
            {
                _collection._selectionCounter--;
                if (_collection._selectionCounter == 0)
                {
                    // The individual events were dropped, so a Reset, together with Count and
                    // Item[] changes, tells listeners to re-read the whole list.
                    _collection.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    _collection.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    _collection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }
    }
}
