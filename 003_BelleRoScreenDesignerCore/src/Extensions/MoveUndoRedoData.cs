/*
 * Undo/redo record that restores an element's Left and Top, either of which may be null.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class MoveUndoRedoData : UndoRedoData
    {
        /// <summary>
        /// Declared names use dotted Location paths, while OnApplyData reports the plain Left and
        /// Top names.
        /// </summary>
        private static readonly IList<string> AffectedProperties =
            Array.AsReadOnly(new[]
            {
                nameof(IElement.Location) + "." + nameof(IElement.Location.Left),
                nameof(IElement.Location) + "." + nameof(IElement.Location.Top)
            });

        private readonly int? _left;
        private readonly int? _top;

        public MoveUndoRedoData(Guid elementId, int? left, int? top)
            : base(elementId)
        {
            _left = left;
            _top = top;
        }

        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A null stored value is assigned as null rather than leaving the old coordinate in
            // place.
            element.Left = _left;
            element.Top = _top;

            changedProperties = new[]
            {
                nameof(IElement.Left),
                nameof(IElement.Top)
            };
        }

        public override IList<string> GetAffectedPropertyNames()
        {
            return AffectedProperties;
        }

        protected override bool Equals(UndoRedoData other)
        {
            return Equals(other as MoveUndoRedoData);
        }

        /// <summary>
        /// Lifted nullable comparison: null equals null, and null never equals a number, so (null,
        /// 10) matches (null, 10) but not (0, 10). ElementId is not compared.
        /// </summary>
        private bool Equals(MoveUndoRedoData other)
        {
            return other != null
                && _left == other._left
                && _top == other._top;
        }

        protected override int GetHashCodeInternal()
        {
            // Combines both values, the same fields Equals compares, so equal records hash alike.
            return HashCode.Combine(_left, _top);
        }
    }
}
