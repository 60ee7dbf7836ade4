/*
 * A list of undo/redo records with constructors that presize its storage.
 */
using System;
using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class UndoRedoDataCollection : List<UndoRedoData>
    {
        public UndoRedoDataCollection()
        {
        }

        public UndoRedoDataCollection(int capacity)
            : base(capacity)
        {
        }

        public UndoRedoDataCollection(IEnumerable<UndoRedoData> items)
            : base(items)
        {
        }

        public UndoRedoDataCollection(int capacity, IEnumerable<UndoRedoData> items)
        {
            // Only an ICollection exposes a count without enumerating; for other sequences the
            // list grows as AddRange adds. With capacity 2 and an array of 5 items, Capacity
            // becomes 5.
            int itemCount = items is ICollection<UndoRedoData> collection
                ? collection.Count
                : 0;

            Capacity = Math.Max(capacity, itemCount);

            AddRange(items);
        }
    }
}
