/*
 * Undo/redo record that restores an element's full placement in one step: location, size and
 * rotation angle. It is sealed, and its fields are set once in the constructor and never changed.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public sealed class PositionalUndoRedoData : UndoRedoData
    {
        /// <summary>
        /// Location is declared as dotted paths while size and angle use plain names; OnApplyData
        /// reports all five as plain names.
        /// </summary>
        private static readonly IList<string> AffectedProperties =
            Array.AsReadOnly(new[]
            {
                nameof(IElement.Location) + "." + nameof(IElement.Location.Left),
                nameof(IElement.Location) + "." + nameof(IElement.Location.Top),
                nameof(IElement.Width),
                nameof(IElement.Height),
                nameof(IElement.Angle),
            });

        private readonly int? _left;
        private readonly int? _top;
        private readonly int? _width;
        private readonly int? _height;
        /// <summary>
        /// Unlike the other four values the angle cannot be null, so applying always sets a
        /// concrete angle.
        /// </summary>
        private readonly int _angle;

        public PositionalUndoRedoData(Guid elementId, int? left, int? top, int? width, int? height, int angle)
            : base(elementId)
        {
            _left = left;
            _top = top;
            _width = width;
            _height = height;
            _angle = angle;
        }

        public override IList<string> GetAffectedPropertyNames()
        {
            return AffectedProperties;
        }

        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // All five are written in turn even when unchanged; a null width, for example, is
            // assigned as null.
            element.Left = _left;
            element.Top = _top;
            element.Width = _width;
            element.Height = _height;
            element.Angle = _angle;

            changedProperties = new[]
            {
                nameof(IElement.Left),
                nameof(IElement.Top),
                nameof(IElement.Width),
                nameof(IElement.Height),
                nameof(IElement.Angle),
            };
        }

        protected override bool Equals(UndoRedoData other)
        {
            return Equals(other as PositionalUndoRedoData);
        }

        /// <summary>
        /// Every field must match; a width of 100 against a null width fails even if the rest
        /// agree. ElementId is not part of the comparison.
        /// </summary>
        private bool Equals(PositionalUndoRedoData other)
        {
            return other != null
                && _left == other._left
                && _top == other._top
                && _width == other._width
                && _height == other._height
                && _angle == other._angle;
        }

        protected override int GetHashCodeInternal()
        {
            // Hashes the same five fields Equals compares, so equal records always produce the
            // same hash.
            return HashCode.Combine(_left, _top, _width, _height, _angle);
        }
    }
}
