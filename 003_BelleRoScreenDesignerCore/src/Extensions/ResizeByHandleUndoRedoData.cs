/*
 * Undo/redo record that restores an element's location and size together, leaving its angle
 * untouched.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class ResizeByHandleUndoRedoData : UndoRedoData
    {
        /// <summary>
        /// Declared names are dotted Location paths plus Width and Height; the changed names
        /// reported after applying are the four plain property names.
        /// </summary>
        private static readonly IList<string> AffectedProperties =
            Array.AsReadOnly(new[]
            {
                nameof(IElement.Location) + "." + nameof(IElement.Location.Left),
                nameof(IElement.Location) + "." + nameof(IElement.Location.Top),
                nameof(IElement.Width),
                nameof(IElement.Height),
            });

        private readonly int? _left;
        private readonly int? _top;
        private readonly int? _width;
        private readonly int? _height;

        public ResizeByHandleUndoRedoData(Guid elementId, int? left, int? top, int? width, int? height)
            : base(elementId)
        {
            _left = left;
            _top = top;
            _width = width;
            _height = height;
        }

        public override IList<string> GetAffectedPropertyNames()
        {
            return AffectedProperties;
        }

        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            if (element == null)
            {
                // Subclasses can call this protected method directly, so it checks for null itself
                // as well as relying on ApplyData.
                throw new ArgumentNullException(nameof(element));
            }

            // Location is written before size, and a null in any stored value is assigned as null.
            element.Left = _left;
            element.Top = _top;
            element.Width = _width;
            element.Height = _height;

            changedProperties = new[]
            {
                nameof(IElement.Left),
                nameof(IElement.Top),
                nameof(IElement.Width),
                nameof(IElement.Height),
            };
        }

        protected override bool Equals(UndoRedoData other)
        {
            return Equals(other as ResizeByHandleUndoRedoData);
        }

        /// <summary>
        /// All four nullable values must match under lifted equality, e.g. (10, 20, null, 50)
        /// equals (10, 20, null, 50) but not (10, 20, 0, 50); ElementId is ignored.
        /// </summary>
        private bool Equals(ResizeByHandleUndoRedoData other)
        {
            return other != null
                && _left == other._left
                && _top == other._top
                && _width == other._width
                && _height == other._height;
        }

        protected override int GetHashCodeInternal()
        {
            // Hashes exactly the compared fields so Equals and GetHashCode agree.
            return HashCode.Combine(_left, _top, _width, _height);
        }
    }
}
