/*
 * Loads script block definitions from JSON files with the .scriptdef extension found anywhere
 * under the application's property definition folder. Loading happens once, on first use, and the
 * definitions are then served by block type and name. Each file's block type comes from the
 * subfolder it sits in below a ScriptDefinitions folder, and its name comes from the file name.
 * The JSON is read with two custom converters that turn compact strings into connection point and
 * connection info collections. Each definition then receives its property definitions from the
 * property definition store and is frozen before it is stored.
 */
using Domain.Core.PropertySystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Domain.Core.Common;
using Bellero.Shared.Extensions;

namespace Domain.Core.Scripting
{
    public class ScriptDefinitionStore : IScriptDefinitionStore
    {
        private const string FileExtension = ".scriptdef";
        private readonly IAppEnvService _appEnvService;
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        /// <summary>
        /// Keyed by block type and name with default string equality, so name lookups are
        /// case-sensitive; it is filled by LoadDefinitions the first time Value is read.
        /// </summary>
        private readonly Lazy<Dictionary<(ScriptBlockType type, string name), ScriptBlockDefinition>> _lazyLoader;

        public ScriptDefinitionStore(IAppEnvService appEnvService, IPropertyDefinitionStore propertyDefinitionStore)
        {
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            _propertyDefinitionStore = propertyDefinitionStore ?? throw new ArgumentNullException(nameof(propertyDefinitionStore));
            // Nothing is read from disk here. With the default Lazy mode only one thread runs
            // LoadDefinitions, and any exception it throws is cached and rethrown on every later
            // access.
            _lazyLoader = new Lazy<Dictionary<(ScriptBlockType type, string name), ScriptBlockDefinition>>(LoadDefinitions);
        }

        public ICollection<ScriptBlockDefinition> GetScriptDefinitions()
        {
            return _lazyLoader.Value.Values;
        }

        public ScriptBlockDefinition GetScriptDefinition(ScriptBlockType type, string name)
        {
            if (_lazyLoader.Value.TryGetValue((type, name), out var result))
            {
                return result;
            }

            return null;
        }

        private Dictionary<(ScriptBlockType type, string name), ScriptBlockDefinition> LoadDefinitions()
        {
            // Definitions are searched, including every nested folder, under the same root path
            // the property definitions use.
            var dir = _appEnvService.PropertyDefinitionPath;
            if (!Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException($"Folder '{dir}'  does not exists.");
            }

            // A duplicate type and name pair, such as two files with the same name that both
            // resolve to Operations, makes ToDictionary throw and stops the whole load.
            return Directory.EnumerateFiles(dir, "*" + FileExtension, SearchOption.AllDirectories)
                .Select((file) => (GetTypeAndSubType(file, dir, "ScriptDefinitions"), DeserializeFile(file)))
                .ToDictionary((x) => x.Item1, (x) => CreateDefinition(x.Item1.type, x.Item1.name, x.Item2));
        }

        /// <summary>
        /// Folders are tested in the order Triggers, Operations, Values, Logic, Expression, and the
        /// first match decides the type; a file under none of them throws and aborts the load.
        /// </summary>
        private static (ScriptBlockType type, string name) GetTypeAndSubType(string file, string propertyDefinitionPath, string scriptParentDirectoryName)
        {
            file = PathHelper.RemoveOrderFromFile(file, propertyDefinitionPath);
            var name = Path.GetFileNameWithoutExtension(file);
            if (PathHelper.IsUnder(file, propertyDefinitionPath, scriptParentDirectoryName, "Triggers"))
            {
                return (ScriptBlockType.Trigger, name);
            }

            if (PathHelper.IsUnder(file, propertyDefinitionPath, scriptParentDirectoryName, "Operations"))
            {
                return (ScriptBlockType.Operation, name);
            }

            if (PathHelper.IsUnder(file, propertyDefinitionPath, scriptParentDirectoryName, "Values"))
            {
                return (ScriptBlockType.Value, name);
            }

            if (PathHelper.IsUnder(file, propertyDefinitionPath, scriptParentDirectoryName, "Logic"))
            {
                return (ScriptBlockType.Logic, name);
            }

            if (PathHelper.IsUnder(file, propertyDefinitionPath, scriptParentDirectoryName, "Expression"))
            {
                return (ScriptBlockType.Expression, name);
            }

            throw new InvalidOperationException("Unable to identify block type.");
        }

        private static ScriptBlockDefinition DeserializeFile(string filePath)
        {
            // A new serializer is built for each file with both converters below, so connection
            // properties stored as single strings deserialize into collections.
            var serializer = JsonSerializer.CreateDefault();
            serializer.Converters.Add(new ConnectionPointsSerializationConverter());
            serializer.Converters.Add(new ConnectionInfoSerializationConverter());
            using (var reader = new StreamReader(filePath))
            using (var jsonTextReader = new JsonTextReader(reader))
            {
                return serializer.Deserialize<ScriptBlockDefinition>(jsonTextReader);
            }
        }

        private ScriptBlockDefinition CreateDefinition(ScriptBlockType scriptType, string name, ScriptBlockDefinition definition)
        {
            // The deserialized object is updated in place: it gets the Block property definitions
            // found under the type name joined with the block name, and is frozen only after that.
            definition.Properties = _propertyDefinitionStore.GetPropertyDefinitions(ObjectType.Block,
                PropertyExtensions.JoinPropertyNames(scriptType.ToString(), name));
            definition.Freeze();
            return definition;
        }
    }

    /// <summary>
    /// Writes a connection point collection as a comma-separated string of position names, such as
    /// "Left,Top"; the inward flag is not written and is derived again from each position when
    /// read.
    /// </summary>
    internal class ConnectionPointsSerializationConverter : JsonConverter<ConnectionPointCollection>
    {
        public override bool CanWrite => true;

        public override bool CanRead => true;

        public override void WriteJson(JsonWriter writer, ConnectionPointCollection value, JsonSerializer serializer)
        {
            writer.WriteValue(string.Join(",", value.Select((v) => v.Position.ToString())));
        }

        public override ConnectionPointCollection ReadJson(JsonReader reader, Type objectType, ConnectionPointCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (existingValue == null)
            {
                existingValue = new ConnectionPointCollection();
            }

            // Any token other than a string yields the supplied or a new empty collection
            // unchanged.
            if (reader.TokenType != JsonToken.String)
            {
                return existingValue;
            }

            return ReadFromString(reader, existingValue);
        }

        private static ConnectionPointCollection ReadFromString(JsonReader reader, ConnectionPointCollection existingValue)
        {
            var value = PrimitiveValueConverter.ConvertToString(reader.Value);
            if (string.IsNullOrEmpty(value))
            {
                return existingValue;
            }
            foreach (var str in PropertySystem.PropertyExtensions.EnumerateSubstring(value, ','))
            {
                // A piece that does not parse as a ConnectionPointPosition fails the whole read
                // with FormatException.
                if (str.TryParseToEnum<ConnectionPointPosition>(out var position))
                {
                    switch (position)
                    {
                        case ConnectionPointPosition.Left:
                            existingValue.Add(new ConnectionPoint(position, inward: true));
                            break;

                        // Only Top and Unknown are outward; Left and every other position are
                        // inward. Example: "Left,Top" adds Left as inward and Top as outward.
                        case ConnectionPointPosition.Top:
                        case ConnectionPointPosition.Unknown:
                            existingValue.Add(new ConnectionPoint(position, inward: false));
                            break;
                        default:
                            existingValue.Add(new ConnectionPoint(position, inward: true));
                            break;
                    }
                    continue;
                }
                throw new FormatException("Unsupported format.");
            }

            return existingValue;
        }
    }


    /// <summary>
    /// Writes entries separated by ';', each a block type optionally followed by ':' and a comma
    /// list of subtypes, with '!' before every subtype when the entry excludes them. Example: Value
    /// with A and B excluded becomes "Value:!A,!B".
    /// </summary>
    internal class ConnectionInfoSerializationConverter : JsonConverter<ConnectionInfoCollection>
    {
        public override bool CanWrite => true;

        public override bool CanRead => true;

        public override void WriteJson(JsonWriter writer, ConnectionInfoCollection value, JsonSerializer serializer)
        {
            var stringBuilder = new StringBuilder();
            foreach (var item in value)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(";");
                }

                // An entry with no subtypes is written as its type alone, so its Exclude flag is
                // dropped and reads back as false.
                if (item.SubTypes.Count == 0)
                {
                    stringBuilder.Append(item.Type);
                    continue;
                }

                stringBuilder.Append(item.Type);
                stringBuilder.Append(":");
                var isFirst = true;
                foreach (var type in item.SubTypes)
                {
                    if (!isFirst)
                    {
                        stringBuilder.Append(",");
                    }
                    else
                    {
                        isFirst = false;
                    }

                    if (item.Exclude)
                    {
                        stringBuilder.Append("!");
                    }
                    stringBuilder.Append(type);
                }
            }

            writer.WriteValue(stringBuilder.ToString());
        }

        public override ConnectionInfoCollection ReadJson(JsonReader reader, Type objectType, ConnectionInfoCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (existingValue == null)
            {
                existingValue = new ConnectionInfoCollection();
            }

            if (reader.TokenType != JsonToken.String)
            {
                return existingValue;
            }

            return ReadFromString(reader, existingValue);
        }

        private static ConnectionInfoCollection ReadFromString(JsonReader reader, ConnectionInfoCollection existingValue)
        {
            var val = reader.Value?.ToString();
            if (string.IsNullOrEmpty(val))
            {
                return existingValue;
            }

            var values = val.Split(';');

            // Blank entries are skipped, so "Trigger;;Value" gives two entries; parsed entries are
            // appended to whatever the collection already holds.
            existingValue.AddRange(values.Where((p) => !string.IsNullOrWhiteSpace(p)).Select(ParseConnectionInfo));
            return existingValue;
        }

        private static ConnectionInfo ParseConnectionInfo(string str)
        {
            // More than one ':' is a FormatException; the type part is trimmed and must name a
            // ScriptBlockType, otherwise NotSupportedException is thrown.
            var parts = str.Split(':');
            if (parts.Length > 2)
            {
                throw new FormatException("Invalid connection info format.");
            }

            if (!parts[0].Trim().TryParseToEnum<ScriptBlockType>(out var type))
            {
                throw new NotSupportedException("Type not supported.");
            }

            // The entry has no subtypes and Exclude stays false; "Value:" with nothing after the
            // colon ends the same way through the loop below.
            if (parts.Length == 1)
            {
                return new ConnectionInfo { Type = type };
            }

            var subtypeParts = parts[1].Split(',');
            var isExclude = false;
            var result = new ConnectionInfo { Type = type };
            var isFirst = true;
            // The first non-blank subtype sets the mode and every later one must match it;
            // subtypes are not trimmed, so only a '!' as the very first character counts. Example:
            // "Logic:!If,!IfElse" excludes If and IfElse, while "Logic:!If,Else" throws.
            foreach (var subType in subtypeParts.Where((p) => !string.IsNullOrWhiteSpace(p)))
            {
                if (isFirst)
                {
                    isFirst = false;
                    isExclude = subType.StartsWith("!", StringComparison.OrdinalIgnoreCase);
                }

                if (isExclude != subType.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Both inclusion and exclusion cannot be specified.");
                }

                result.SubTypes.Add(isExclude ? subType.Substring(1) : subType);
            }
            result.Exclude = isExclude;
            return result;
        }
    }
}
