/*
 * Undo/redo record that restores an element's visibility from one stored flag.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class MaskObjectUndoRedoData : UndoRedoData
    {
        /// <summary>
        /// The shared read-only list of names this record declares it affects; OnApplyData reports
        /// its own list of changed names separately.
        /// </summary>
        private static readonly IList<string> AffectedProperties =
            Array.AsReadOnly(new[]
            {
                "Options",
            });

        private readonly bool _isVisible;

        public MaskObjectUndoRedoData(Guid elementId, bool isVisible)
            : base(elementId)
        {
            _isVisible = isVisible;
        }

        public override IList<string> GetAffectedPropertyNames()
        {
            return AffectedProperties;
        }

        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            // The element is non-null here because ApplyData rejects null before calling this.
            element.IsVisible = _isVisible;

            changedProperties = new[]
            {
                nameof(IElement.IsVisible),
            };
        }

        protected override bool Equals(UndoRedoData other)
        {
            return Equals(other as MaskObjectUndoRedoData);
        }

        /// <summary>
        /// Equality compares only the stored flag, not ElementId, so records for two elements that
        /// both hold false are equal; GetHashCodeInternal hashes the same flag to stay consistent.
        /// </summary>
        private bool Equals(MaskObjectUndoRedoData other)
        {
            return other != null
                && _isVisible == other._isVisible;
        }

        protected override int GetHashCodeInternal()
        {
            return _isVisible.GetHashCode();
        }
    }
}
