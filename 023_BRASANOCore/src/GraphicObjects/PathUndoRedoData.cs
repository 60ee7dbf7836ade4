/*
 * Records property values of one element under their full property names, so they can be written
 * back as an undo or redo step. Values are collected through AddPropertyValue and combined with
 * other records through Merge. OnApplyData writes them to an element and reports the same names as
 * changed. Equality and hashing look only at the stored name-value pairs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BRASANO.Core.GraphicObjects
{
    public sealed class PathUndoRedoData : UndoRedoData
    {
        public PathUndoRedoData(Guid elementId) : base(elementId)
        {
        }
        public bool HasData => (_propertyValues.Count > 0);
        readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();
        internal void AddPropertyValue(string propertyFullName, object value)
        {
            _ = propertyFullName ?? throw new ArgumentNullException(nameof(propertyFullName));
            // A repeated name replaces the earlier value, so the last value added for a property
            // wins.
            _propertyValues[propertyFullName] = value;
        }
        public override IList<string> GetAffectedPropertyNames()
            => new List<string>(_propertyValues.Keys);
        protected override void OnApplyData(IElement element, out ICollection<string> changedProperties)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            foreach (var item in this._propertyValues)
                element.SetValue(item.Key, item.Value);
            // The dictionary's key view is handed out rather than a copy, so it reflects any later
            // additions to this instance.
            changedProperties = _propertyValues.Keys;
        }
        protected override bool Equals(UndoRedoData other) => Equals(other as PathUndoRedoData);
        public bool Equals(PathUndoRedoData other)
        {
            if (other is null)
                return false;
            // With equal counts, finding every key of this instance in the other with an equal
            // value means both hold exactly the same pairs.
            if (other._propertyValues.Count != this._propertyValues.Count)
                return false;
            foreach (var item in this._propertyValues)
            {
                if (!other._propertyValues.TryGetValue(item.Key, out object otherValue))
                    return false;
                if (!object.Equals(item.Value, otherValue))
                    return false;
            }
            return true;
        }
        public void Merge(PathUndoRedoData from, bool isRedoData)
        {
            _ = from ?? throw new ArgumentNullException(nameof(from));
            foreach (var item in from._propertyValues)
            {
                // For redo data the incoming value overwrites, so the latest state wins. For undo
                // data an existing entry is kept, so the earliest state survives and only new
                // names are added. Example: this holds X=1 and from holds X=2, Y=3; redo gives
                // X=2, Y=3, while undo gives X=1, Y=3.
                if (isRedoData)
                    _propertyValues[item.Key] = item.Value;
                else
                {
                    if (!_propertyValues.ContainsKey(item.Key))
                        _propertyValues[item.Key] = item.Value;
                }
            }
        }
        /// <summary>
        /// The hash is built from every key and value without regard to order, so two instances
        /// that compare equal give the same hash.
        /// </summary>
        protected override int GetHashCodeInternal()
            => _propertyValues.Aggregate(0, (hash, item) =>
                unchecked(hash + ((item.Key.GetHashCode() * 397) ^ (item.Value?.GetHashCode() ?? 0))));
    }
}
