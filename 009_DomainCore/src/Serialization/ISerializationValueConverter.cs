/*
 * Per-type serialization: either produce a string for a value or write it to a Utf8JsonWriter.
 */
using System;
using System.Text.Json;

namespace Domain.Core.Serialization
{
	public interface ISerializationValueConverter
	{
		bool CanConvert(Type type);

		bool CanConvertToString(Type type);

		string ConvertToString(Type type, object value);

		void Write(Utf8JsonWriter writer, Type type, object value);
	}
}
