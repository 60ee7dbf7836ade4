/*
 * Extends List<T> with events for added, removed and replaced elements by hiding the base mutators
 * with new. Because these members hide rather than override the base ones, calls made through a
 * List<T> reference skip the events. Bulk operations pass default(T) to the handlers instead of
 * the individual elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JaldeMex.SymbolSharing
{
    [DebuggerDisplay("Count = {Count}")]
    public class EventedList<T> : List<T>
    {
        public delegate void ListEventHandler(EventedList<T> TheList, T TheElement);
        public event ListEventHandler OnElementAdded;
        public event ListEventHandler OnElementRemoved;
        public event ListEventHandler OnElementModified;

        public EventedList():base()
        {
        }

        public new T this[int Index]
        {
            get { return base[Index]; }
            set
            {
                base[Index] = value;
                // Raised after the assignment, with the element now stored at Index.
                OnElementModified?.Invoke(this, base[Index]);
            }
        }

        public new void Add(T TheItem)
        {
            base.Add(TheItem);
            OnElementAdded?.Invoke(this, TheItem);
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
            // Passes default(T) because a range has no single element, and is raised even when the
            // range is empty.
            OnElementAdded?.Invoke(this, default(T));
        }

        public new void Clear()
        {
            bool removed = (Count > 0);
            base.Clear();
            // Fires only if the list held elements before it was cleared.
            if ((OnElementRemoved != null) & removed)
            {
                OnElementRemoved.Invoke(this, default(T));
            }
        }

        public new void Insert(int TheIndex, T TheItem)
        {
            base.Insert(TheIndex, TheItem);
            OnElementAdded?.Invoke(this, TheItem);
        }

        public new void InsertRange(int TheIndex, IEnumerable<T> Collection)
        {
            base.InsertRange(TheIndex, Collection);
            OnElementAdded?.Invoke(this, default(T));
        }

        public new int RemoveAll(Predicate<T> Match)
        {
            var result = base.RemoveAll(Match);
            // Raised once, and only when at least one element matched.
            if ((result > 0) && (OnElementRemoved != null))
            {
                OnElementRemoved.Invoke(this, default(T));
            }
            return result;
        }

        public new void RemoveAt(int TheIndex)
        {
            // Raised before the removal so handlers can still read the element at TheIndex.
            OnElementRemoved?.Invoke(this, base[TheIndex]);
            base.RemoveAt(TheIndex);
        }

        [System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public new bool Remove(T TheItem)
        {
            // Raised before base.Remove runs, with the requested item as the element.
            OnElementRemoved?.Invoke(this, TheItem);
            return base.Remove(TheItem);
        }

        public new void RemoveRange(int TheIndex, int CountValue)
        {
            int origincount = Count;
            base.RemoveRange(TheIndex, CountValue);
            // Compares counts so that a zero-length range raises no event.
            if ((origincount > Count) && (OnElementRemoved != null))
            {
                OnElementRemoved.Invoke(this, default(T));
            }
        }
    }
}
