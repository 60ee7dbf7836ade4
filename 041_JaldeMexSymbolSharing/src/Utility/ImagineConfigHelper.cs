/*
 * Loads a brand-specific JSON config from the module folder and answers which formats or system
 * modes a piece of equipment supports. It also filters the manager's supported-file information
 * against a fixed set of format IDs. Each public lookup calls GetSymbolFileConfigInfo, which
 * deserializes through JsonToDictionaryConverter. That converter turns JSON objects into
 * Dictionary<string, object> and arrays into List<object>, so the lookups can cast sections to
 * IDictionary<string, object> and entries to IList<object>. Null input, a missing file, a parse
 * failure or a missing key all end in a null result rather than an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace Utility
{
    public static class ImagineConfigHelper
    {
        private const string ZallanexBrand = "Zallanex";
        private const string SupportedSystemModeFileFilter = "SupportedSystemModeFileFilter";
        private const string SupportedEquipmentsFileFilter = "SupportedEquipmentsFileFilter";
        private const string EoteConfig = "EOTEConfig.json";
        private const string BlueConfig = "BLUEConfig.json";

        /// <summary>
        /// The equipment name is looked up first in the SupportedEquipmentsFileFilter section. If
        /// it is absent there, or its entry is not an array, the same name is tried in the
        /// SupportedSystemModeFileFilter section.
        /// </summary>
        public static IList<string> GetSupportedFormatsFromConfig(string BrandName, string EquipmentName)
        {

            if (BrandName == null || EquipmentName == null)
            {
                return null;
            }

            var ConfigData = GetSymbolFileConfigInfo(BrandName);

            if (ConfigData == null)
            {
                return null;
            }

            // The TryGetValue result is ignored on purpose: a missing key leaves the out value
            // null, the as-cast then yields null, and the next check skips this section.
            ConfigData.TryGetValue(SupportedEquipmentsFileFilter, out object SupportedEquipments);
            var SupportedEquipmentsDictionary = SupportedEquipments as IDictionary<string, object>;

            if (SupportedEquipmentsDictionary != null && SupportedEquipmentsDictionary.TryGetValue(EquipmentName, out object SupportedEquipmentsList))
            {
                if (SupportedEquipmentsList is IList<object> ReturnList)
                {
                    // OfType<string> drops non-string elements, so a config array ["EM031", 5,
                    // true] yields a list holding only "EM031".
                    return ReturnList.OfType<string>().ToList();
                }
            }

            // This fallback is reached when the equipments section is missing, lacks this name, or
            // holds a non-array value for it.
            ConfigData.TryGetValue(SupportedSystemModeFileFilter, out object SupportedSystemModes);
            var SupportedSystemModesDictionary = SupportedSystemModes as IDictionary<string, object>;

            if (SupportedSystemModesDictionary != null && SupportedSystemModesDictionary.TryGetValue(EquipmentName, out object SupportedSystemModeList))
            {
                if (SupportedSystemModeList is IList<object> ReturnList)
                {
                    return ReturnList.OfType<string>().ToList();
                }
            }

            // Didn't find, returns null
            return null;
        }

        /// <summary>
        /// Same lookup as the fallback above, but against the system mode section alone; the
        /// equipments section is never consulted.
        /// </summary>
        public static IList<string> GetSupportedSystemModeInfo(string BrandName, string EquipmentName)
        {
            if (BrandName == null || EquipmentName == null)
            {
                return null;
            }

            var ConfigData = GetSymbolFileConfigInfo(BrandName);

            if (ConfigData == null)
            {
                return null;
            }

            ConfigData.TryGetValue(SupportedSystemModeFileFilter, out object SupportedSystemModes);
            var SupportedSystemModesDictionary = SupportedSystemModes as IDictionary<string, object>;

            // A missing section, or a section that is not a JSON object, returns null before the
            // equipment name is tried.
            if (SupportedSystemModesDictionary == null)
            {
                return null;
            }

            if (SupportedSystemModesDictionary.TryGetValue(EquipmentName, out object SupportedSystemModeList))
            {
                if (SupportedSystemModeList is IList<object> ReturnList)
                {
                    return ReturnList.OfType<string>().ToList();
                }
            }

            // Didn't find, returns null
            return null;
        }

        /// <summary>
        /// Only the exact, case-sensitive brand "Zallanex" picks EOTEConfig.json; every other brand
        /// name, including "zallanex", falls back to BLUEConfig.json.
        /// </summary>
        private static IDictionary<string, object> GetSymbolFileConfigInfo(string BrandName)
        {
            var IsZallanexBrand = BrandName == ZallanexBrand;
            var ConfigFile = IsZallanexBrand ? EoteConfig : BlueConfig;
            // The file is resolved under the manager's module folder, so only the file name varies
            // by brand.
            var FileName = Path.Combine(SymbolsSharingManager.ModuleFolder, ConfigFile);

            // A missing file is logged and reported as null, which the callers pass on as "not
            // found".
            if (!File.Exists(FileName))
            {
                var Error = $"Config File {ConfigFile} not found";
                LogHelper.Error(Error);
                return null;
            }

            try
            {
                // The StreamReader below takes ownership of this stream and disposes it with
                // itself. Any exception from opening or parsing is swallowed, and the method
                // returns null.
                var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);

                using (StreamReader Reader = new System.IO.StreamReader(stream))
                using (JsonReader jsonTextReader = new JsonTextReader(Reader))
                {
                    var Settings = new JsonSerializerSettings();
                    // Without this converter, object-typed values would come back as JObject or
                    // JArray, and the dictionary and list casts in the lookups would all fail.
                    Settings.Converters.Add(new JsonToDictionaryConverter());
                    var Serializer = JsonSerializer.CreateDefault(Settings);

                    // The requested type Dictionary<string, object> satisfies the converter's
                    // CanConvert, so the whole document, including nested values, is read by
                    // ReadValue.
                    var DeserializedConfig = Serializer.Deserialize<Dictionary<string, object>>(jsonTextReader);

                    return DeserializedConfig;
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Formats whose file-support list is null are skipped, and the remaining lists are
        /// flattened and kept only when their owner's ID is accepted. The query is deferred, so it
        /// reads ListOfSupportedFormat each time it is enumerated.
        /// </summary>
        public static IEnumerable<FileSupportInformation> GetImagineSupportedSymbolFileInfo()
        {
            return SymbolsSharingManager.ListOfSupportedFormat
                                .Where(FileInfo => FileInfo.ListOfFileSupportInformation != null)
                                .SelectMany(FileInfo => FileInfo.ListOfFileSupportInformation)
                                .Where(FileSupportInfo => IsFileSupported(FileSupportInfo.Owner));
        }

        /// <summary>
        /// The comparison is ordinal and case-insensitive, so an owner ID of "em031" matches
        /// "EM031".
        /// </summary>
        private static bool IsFileSupported(LinkFormat Owner)
        {
            var SupportedFormat = new List<string>()
            {
                "EM031",
                "EM021",
                "EM032",
                "ES010_1",
                "EM080",
                "EM060",
                "EM062",
                "EM030",
                "EM092",
                "ES021_1"
            };

            return SupportedFormat.Any(Link => Link.Equals(Owner.ID, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The converter is read-only: it is used only to deserialize untyped JSON into plain
    /// dictionaries and lists.
    /// </summary>
    internal class JsonToDictionaryConverter : Newtonsoft.Json.JsonConverter
    {
        public static readonly Type DictionaryType = typeof(Dictionary<string, object>);
        private static readonly Type ListType = typeof(List<object>);

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type ObjectType)
        {
            if (ObjectType == null)
            {
                throw new ArgumentNullException("ObjectType");
            }

            // This is true when the target is Dictionary<string, object>, List<object>, or a type
            // derived from either.
            return DictionaryType.IsAssignableFrom(ObjectType) || ListType.IsAssignableFrom(ObjectType);
        }

        public override void WriteJson(JsonWriter Writer, object Value, JsonSerializer Serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// ObjectType and ExistingValue are ignored; a fresh value is always built from the current
        /// token.
        /// </summary>
        public override object ReadJson(JsonReader Reader, Type ObjectType, object ExistingValue, JsonSerializer Serializer)
        {
            if (Reader == null)
            {
                throw new ArgumentNullException("Reader");
            }

            return ReadValue(Reader);
        }
        private object ReadValue(JsonReader Reader)
        {
            // Leading comments are skipped, and running out of tokens while skipping them is
            // treated as truncated input.
            while (Reader.TokenType == JsonToken.Comment)
            {
                if (!Reader.Read())
                {
                    throw DeserializationException(null);
                }
            }

            switch (Reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(Reader);
                case JsonToken.StartArray:
                    return ReadArray(Reader);
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Undefined:
                case JsonToken.Null:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    // Scalars are returned as the reader produced them; with Json.NET defaults, an
                    // integer arrives as a long and a float as a double.
                    return Reader.Value;
                default:
                    throw DeserializationException(string.Format("Unexpected token when converting IDictionary<string, object>: {0}.", Reader.TokenType));
            }
        }

        /// <summary>
        /// The reader starts on StartArray. A nested object or array is consumed through its own
        /// end token by ReadValue, so the next Read continues with the following element.
        /// </summary>
        private object ReadArray(JsonReader Reader)
        {
            List<object> list = new List<object>();
            while (Reader.Read())
            {
                switch (Reader.TokenType)
                {
                    case JsonToken.Comment:
                        break;
                    default:
                        object value = ReadValue(Reader);
                        list.Add(value);
                        break;
                    case JsonToken.EndArray:
                        return list;
                }
            }

            // Input that ends before EndArray is treated as truncated.
            throw DeserializationException(null);
        }

        /// <summary>
        /// Each PropertyName is followed by a Read onto its value. Duplicate keys are stored
        /// through the indexer, so the last occurrence wins, e.g. {"a":1,"a":2} gives a = 2.
        /// </summary>
        private object ReadObject(JsonReader Reader)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            while (Reader.Read())
            {
                switch (Reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        // A property name with no value cannot become a dictionary key, so it is
                        // rejected.
                        if (Reader.Value == null)
                        {
                            throw DeserializationException(null);
                        }
                        string key = Reader.Value.ToString();
                        if (!Reader.Read())
                        {
                            throw DeserializationException(null);
                        }
                        object value = ReadValue(Reader);
                        obj[key] = value;
                        break;
                    case JsonToken.EndObject:
                        return obj;
                    case JsonToken.Comment:
                        break;
                }
            }

            // Input that ends before EndObject is treated as truncated.
            throw DeserializationException(null);
        }

        /// <summary>
        /// Callers pass null for truncated input, which selects the default end-of-input message.
        /// </summary>
        private static Exception DeserializationException(string Message = null)
        {
            return new JsonSerializationException(Message ?? "Unexpected end when reading IDictionary<string, object>.");
        }
    }


}
