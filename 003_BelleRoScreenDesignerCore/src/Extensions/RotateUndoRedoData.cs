/*
 * Undo/redo record that restores only an element's rotation angle.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class RotateUndoRedoData : UndoRedoData
    {
        private static readonly IList<string> AffectedProperties = Array.AsReadOnly(new[] { "Angle" });

        private readonly int _angle;

        public RotateUndoRedoData(Guid elementId, int angle)
            : base(elementId)
        {
            _angle = angle;
        }

        public override IList<string> GetAffectedPropertyNames()
        {
            return AffectedProperties;
        }

        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            // No null check here: it relies on ApplyData having rejected a null element first.
            element.Angle = _angle;

            changedProperties = new[] { nameof(IElement.Angle) };
        }

        protected override bool Equals(UndoRedoData other)
        {
            return Equals(other as RotateUndoRedoData);
        }

        private bool Equals(RotateUndoRedoData other)
        {
            // Two records are equal when their angles match, whatever their ElementId.
            return other != null
                && _angle == other._angle;
        }

        protected override int GetHashCodeInternal()
        {
            // The angle itself serves as the hash, so an angle of 90 hashes to 90 and equal angles
            // always hash alike.
            return _angle;
        }
    }
}
