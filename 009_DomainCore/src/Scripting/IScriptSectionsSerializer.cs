/*
 * Converts a ScriptSectionCollection to a file path, a stream or a string, and back from a path, a
 * stream or a list of property dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Domain.Core.Serialization;

namespace Domain.Core.Scripting
{
	internal interface IScriptSectionsSerializer
	{
		Task SerializeAsync(
			string filePath,
			ScriptSectionCollection sections,
			PropertyObjectSerializationOptions options = null);

		Task SerializeAsync(
			Stream stream,
			ScriptSectionCollection sections,
			PropertyObjectSerializationOptions options = null);

		/// <summary>
		/// Only the string form accepts ScriptSectionAdditionalData, and no overload deserializes
		/// from a string.
		/// </summary>
		Task<string> SerializeAsStringAsync(
			ScriptSectionCollection sections,
			PropertyObjectSerializationOptions options = null, 
			ScriptSectionAdditionalData scriptSectionAdditionalData = null);

		Task<ScriptSectionCollection> DeserializeAsync(
			string filePath,
			PropertyObjectDeserializationOptions options = null);

		Task<ScriptSectionCollection> DeserializeAsync(
			Stream stream,
			PropertyObjectDeserializationOptions options = null);

		/// <summary>
		/// Each dictionary in the list holds one serialized object's named values.
		/// </summary>
		Task<ScriptSectionCollection> DeserializeAsync(
			IList<Dictionary<string, object>> serializedObject,
			PropertyObjectDeserializationOptions options = null);
	}
}
