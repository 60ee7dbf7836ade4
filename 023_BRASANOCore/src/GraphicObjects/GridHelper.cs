/*
 * Builds undo/redo snapshots of the grid placement of elements taking part in a drag.
 * GetUndoRedoDataForDrag picks the snapshot kind from the grabbed handle. A resize handle records
 * row, column and both spans, the element-drag handle records only row and column, and any other
 * handle yields null. Each snapshot reads the element's values when it is created and writes them
 * back through the element's indexer in OnApplyData. Value equality over the captured fields lets
 * two snapshots be compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BRASANO.Core.GraphicObjects
{
    internal static class GridHelper
    {
        private sealed class MoveUndoRedoData : UndoRedoData
        {
            /// <summary>
            /// Lists Width and Height besides the two grid keys, while OnApplyData reports only row
            /// and column as changed.
            /// </summary>
            private static readonly IList<string> AffectedProperties = new[] {
                RowProperty,
                ColumnProperty,
                "Width",
                "Height"
            }.AsReadOnly();

            /// <summary>
            /// Nullable, so a missing value is captured as null and written back as null when
            /// applied.
            /// </summary>
            private readonly int? _row;
            private readonly int? _column;

            private MoveUndoRedoData(Guid elementId, int? row, int? column)
                : base(elementId)
            {
                _row = row;
                _column = column;
            }

            public override IList<string> GetAffectedPropertyNames()
                => AffectedProperties;

            /// <summary>
            /// Keeps only the element's Id, not the element, so applying needs the element to be
            /// passed in again.
            /// </summary>
            public static UndoRedoData FromElement(IElement element)
                => new MoveUndoRedoData(element.Id, element.GetValueOrNull<int>(RowProperty),
                        element.GetValueOrNull<int>(ColumnProperty));

            protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
            {
                element[RowProperty] = _row;
                element[ColumnProperty] = _column;
                changedProperties = new[] { RowProperty, ColumnProperty };
            }

            /// <summary>
            /// A snapshot of another UndoRedoData subtype casts to null here and compares unequal,
            /// so a move snapshot never equals a resize snapshot.
            /// </summary>
            protected sealed override bool Equals(UndoRedoData other)
                => Equals(other as MoveUndoRedoData);

            private bool Equals(MoveUndoRedoData other)
                => other is not null &&
                    Equals(_row, other._row) &&
                    Equals(_column, other._column);

            /// <summary>
            /// Hashes exactly the fields the private Equals compares, so equal snapshots hash
            /// alike.
            /// </summary>
            protected override int GetHashCodeInternal()
                => HashCode.Combine(_row, _column);
        }

        /// <summary>
        /// Snapshot for resize drags: the same as the move snapshot, but it also records both
        /// spans, which a resize can change.
        /// </summary>
        private class ResizeUndoRedoData : UndoRedoData
        {
            private static readonly IList<string> AffectedProperties = new[] {
                    RowProperty, ColumnProperty, RowSpanProperty, ColumnSpanProperty,
                    "Width", "Height"
                }.AsReadOnly();

            private readonly int? _row;
            private readonly int? _column;
            private readonly int? _rowSpan;
            private readonly int? _columnSpan;

            private ResizeUndoRedoData(Guid elementId, int? row, int? column, int? rowSpan, int? columnSpan)
                : base(elementId)
            {
                _row = row;
                _column = column;
                _rowSpan = rowSpan;
                _columnSpan = columnSpan;
            }

            public override IList<string> GetAffectedPropertyNames() => AffectedProperties;

            /// <summary>
            /// Captures all four grid values at once, so undo restores position and span together.
            /// </summary>
            public static UndoRedoData FromElement(IElement element)
                => new ResizeUndoRedoData(element.Id,
                        element.GetValueOrNull<int>(RowProperty), element.GetValueOrNull<int>(ColumnProperty),
                        element.GetValueOrNull<int>(RowSpanProperty), element.GetValueOrNull<int>(ColumnSpanProperty));

            protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
            {
                element[RowProperty] = _row;
                element[ColumnProperty] = _column;
                element[RowSpanProperty] = _rowSpan;
                element[ColumnSpanProperty] = _columnSpan;
                changedProperties = new[] { RowProperty, ColumnProperty, RowSpanProperty, ColumnSpanProperty };
            }

            protected sealed override bool Equals(UndoRedoData other) => Equals(other as ResizeUndoRedoData);

            private bool Equals(ResizeUndoRedoData other)
                => other is not null &&
                   Equals(_row, other._row) &&
                   Equals(_column, other._column) &&
                   Equals(_rowSpan, other._rowSpan) &&
                   Equals(_columnSpan, other._columnSpan);

            protected override int GetHashCodeInternal()
                => HashCode.Combine(_row, _column, _rowSpan, _columnSpan);
        }

        /// <summary>
        /// Dotted keys into the element indexer, shared by both snapshot classes for reading and
        /// writing.
        /// </summary>
        private const string RowProperty = "Location.Row";
        private const string ColumnProperty = "Location.Column";
        private const string RowSpanProperty = "Location.RowSpan";
        private const string ColumnSpanProperty = "Location.ColumnSpan";

        /// <summary>
        /// Gets the undo redo data for a drag operation.
        /// </summary>
        /// <param name="elements">The list of elements.</param>
        /// <param name="dragInfo">The drag information.</param>
        /// <returns>The undo redo data, or null if the drag operation should not provide data.</returns>
        public static UndoRedoDataCollection GetUndoRedoDataForDrag(IList<IElement> elements, DragInfo dragInfo)
        {
            // A null dragInfo and a null HitTestInfo raise the same ArgumentNullException.
            if (dragInfo?.HitTestInfo is null)
                throw new ArgumentNullException(nameof(dragInfo));

            // Example: three elements grabbed by a resize handle give a collection with capacity
            // 3, built from three ResizeUndoRedoData snapshots.
            if (dragInfo.HitTestInfo.HandleId.IsResizeHandle())
                return new UndoRedoDataCollection(elements.Count, elements.Select(ResizeUndoRedoData.FromElement));

            // Any handle that is neither a resize handle nor DragElement returns null, so that
            // drag records no undo data.
            return dragInfo.HitTestInfo.HandleId == HandleId.DragElement
                        ? new UndoRedoDataCollection(elements.Count, elements.Select(MoveUndoRedoData.FromElement))
                        : null;
        }
    }
}
