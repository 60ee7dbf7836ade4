/*
 * Holds the settings of a scale as plain properties. They are filled either directly or from any
 * source PropertyAccessor can read, and the indexer exposes them by name through reflection.
 */
using System.Reflection;

namespace BRASANO.Core.Internals
{
    public sealed class Scale : IScale
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Scale"/> class.
        /// </summary>
        public Scale()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Scale"/> class.
        /// </summary>
        /// <param name="obj">The object.</param>
        public Scale(object obj)
            : this()
        {
            // Each of the eleven values goes through GetValue, so a missing or unconvertible entry
            // leaves 0 or false instead of throwing.
            var featureTable = PropertyAccessor.Create(obj);
            Type = featureTable.GetValue<int>("Type");
            MajorDivisions = featureTable.GetValue<int>("MajorDivisions");
            MinorDivisions = featureTable.GetValue<int>("MinorDivisions");
            MajorLength = featureTable.GetValue<int>("MajorLength");
            MinorLength = featureTable.GetValue<int>("MinorLength");
            HideEndIndicator = featureTable.GetValue<bool>("HideEndIndicator");
            HideStartIndicator = featureTable.GetValue<bool>("HideStartIndicator");
            ShowAxis = featureTable.GetValue<bool>("ShowAxis");
            AxisPosition = featureTable.GetValue<int>("AxisPosition");
            AxisPositionHtype = featureTable.GetValue<int>("AxisPositionHtype");
            AxisPositionVtype = featureTable.GetValue<int>("AxisPositionVtype");
        }

        public int AxisPosition { get; set; }
        public int AxisPositionHtype { get; set; }
        public int AxisPositionVtype { get; set; }
        public bool HideEndIndicator { get; set; }
        public bool HideStartIndicator { get; set; }
        public int MajorDivisions { get; set; }
        public int MajorLength { get; set; }
        public int MinorDivisions { get; set; }
        public int MinorLength { get; set; }
        public bool ShowAxis { get; set; }
        public int Type { get; set; }

        public object this[string lookup]
        {
            get
            {
                // Lookup uses the exact, case-sensitive public property name, and an unknown name
                // returns null.
                return GetType().GetProperty(lookup)?.GetValue(this);
            }
            set
            {
                var propertyInfo = GetType().GetProperty(lookup);
                // Unknown or read-only names are ignored without error. SetValue does no numeric
                // conversion, so the value must already have the property's type; a boxed long for
                // an int property throws ArgumentException.
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(this, value);
                }
            }
        }
    }
}
