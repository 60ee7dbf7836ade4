using System;

using System.Runtime.Serialization;


namespace Domain.Core.Common
{
		/// <summary>
		/// The DataMember names here are the stored names; renaming them breaks reading data saved
		/// earlier.
		/// </summary>
		[Serializable]

    public class ResourceValue:ICloneable
    {
        /// <summary>
        /// A file resource known only by its path, not yet registered: the path is its display
        /// value and it has no stored value.
        /// </summary>
        public ResourceValue(string displayValue)
            : this(displayValue, null, ResourceType.File)
        {
        }

        /// <summary>
        /// A static resource: a value with its display text and no file behind it.
        /// </summary>
        public ResourceValue(string displayValue, object value)
            : this(displayValue, value, ResourceType.StaticNumber)
        {
        }

        public ResourceValue(string displayValue, object value, ResourceType resourceType)
        {
            Value = value;
            Type = resourceType;
            DisplayValue = displayValue;
        }

				[DataMember(EmitDefaultValue = true, Name= "ResourceValueType")]
        public ResourceType Type { get; set; }

				[DataMember(Name = "ResourceValue")]
        public object Value { get; set; }

				[DataMember(Name = "ResourceDisplayValue")]
        public string? DisplayValue { get; set; }

        /// <summary>
        /// Combines the same three fields that Equals compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.DisplayValue, this.Value, this.Type);

        public override bool Equals(object? obj)
        {
            if(obj is not ResourceValue other)
            {
                return false;
            }

            return object.Equals(this.DisplayValue, other.DisplayValue)
                && object.Equals(this.Value, other.Value)
                && object.Equals(this.Type, other.Type);
        }

        public override string ToString() => this.Value?.ToString() ?? string.Empty;


		/// <summary>
		/// Shallow copy; Value is shared with the source rather than cloned.
		/// </summary>
		object ICloneable.Clone()
		{
				return new ResourceValue(this.DisplayValue, this.Value, this.Type);
		}
	}
}
