/*
 * Holds display and layout settings for script properties, kept in a collection keyed by property
 * name. Every setter goes through the freezable base's SetProperty, and freezing a metadata item
 * also freezes its connection info collection.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    [Serializable]
    public class ScriptPropertyMetadataCollection : KeyedFreezableCollection<string, ScriptPropertyMetadata>
    {
        public ScriptPropertyMetadataCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor; restoring the state is left to the base collection.
        /// </summary>
        protected ScriptPropertyMetadataCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The key is the item's PropertyName, so a null item throws instead of being keyed.
        /// </summary>
        protected override string GetKey(ScriptPropertyMetadata value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value.PropertyName;
        }

        /// <summary>
        /// Ordinal comparison makes keys case-sensitive, so "Width" and "width" are separate
        /// entries.
        /// </summary>
        protected override System.Collections.Generic.IEqualityComparer<string> GetKeyComparer()
        {
            return StringComparer.Ordinal;
        }
    }

    public class ScriptPropertyMetadata : FreezableBase
    {
        private bool _wrap;
        private bool _showPropertyName;
        private string? _propertyName;
        private string? _unit;
        /// <summary>
        /// Created once and exposed without a setter, so callers change its contents rather than
        /// replace it.
        /// </summary>
        private readonly ConnectionInfoCollection _connectionInfo = new ConnectionInfoCollection();
        private double _margin;
        private double _minWidth;
        private double _maxWidth;
        private double _minLabelWidth;
        private double _maxLabelWidth;

        public string? PropertyName
        {
            get { return _propertyName; }
            set { SetProperty(ref _propertyName, value); }
        }

        public bool Wrap
        {
            get { return _wrap; }
            set { SetProperty(ref _wrap, value); }
        }

        public bool ShowPropertyName
        {
            get { return _showPropertyName; }
            set { SetProperty(ref _showPropertyName, value); }
        }

        public double Margin
        {
            get { return _margin; }
            set { SetProperty(ref _margin, value); }
        }

        public double MinLabelWidth
        {
            get { return _minLabelWidth; }
            set { SetProperty(ref _minLabelWidth, value); }
        }

        public double MaxLabelWidth
        {
            // A stored value of zero or less means no upper limit and reads back as int.MaxValue.
            // For example, a stored 0 returns 2147483647, while a stored 120 returns 120. The
            // setter still stores the raw value.
            get { return _maxLabelWidth <= 0 ? int.MaxValue : _maxLabelWidth; }
            set { SetProperty(ref _maxLabelWidth, value); }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set { SetProperty(ref _minWidth, value); }
        }

        public double MaxWidth
        {
            // Uses the same rule as MaxLabelWidth: a maximum of zero or less reads as
            // int.MaxValue.
            get { return _maxWidth <= 0 ? int.MaxValue : _maxWidth; }
            set { SetProperty(ref _maxWidth, value); }
        }

        public string? Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }

        public ConnectionInfoCollection ConnectionInfo => _connectionInfo;

        /// <summary>
        /// Extends freezing to the owned connection info collection.
        /// </summary>
        protected override void FreezeOverride()
        {
            _connectionInfo.Freeze();
        }
    }
}
