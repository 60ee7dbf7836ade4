/*
 * Type-driven value conversion for deserialization, either from strings or from a value plus the
 * existing value.
 */
using System;

namespace Domain.Core.Serialization
{
	public interface IDeserializationValueConverter
	{
		bool CanCovert(Type type);

		bool CanCovertFromString(Type type);

		object CovertFromString(Type type, string value);

		object Convert(Type type, object value, object existingValue);
	}
}
