/*
 * Maps data-type names to sets of address choices parsed from "value|name|key" strings. AddChoices
 * registers one parsed set under each comma-separated type name, and a later call overwrites the
 * set for a repeated key. AddDefaultChoices then gives every VariableTypes name that still has no
 * entry the set of a default type, so it should run after the specific AddChoices calls.
 * GetOptions and GetDefaultValue look up by exact key and throw KeyNotFoundException for
 * unregistered types.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class DeviceAddressChoiceSelector
    {
        private readonly Dictionary<string, DeviceAddressChoice> _addressChoices = new Dictionary<string, DeviceAddressChoice>();

        internal void AddChoices(string variableDataType, IEnumerable<string> choices, string defaultValue)
        {
            var choice = new DeviceAddressChoice(choices, defaultValue);
            // Parts are not trimmed, so "A, B" registers "A" and " B" with the leading space.
            var keys = variableDataType.Split(new []{','});
            foreach (var key in keys)
            {
                _addressChoices[key] = choice;
            }
        }

        internal void AddDefaultChoices(string defaultDataType)
        {
            // Does nothing when the default type itself was never registered.
            if (!_addressChoices.TryGetValue(defaultDataType, out DeviceAddressChoice value))
                return;
            
            foreach (var name in Enum.GetNames(typeof(VariableTypes)))
            {
                if (!_addressChoices.ContainsKey(name))
                    _addressChoices[name] = value;
            }
        }

        public IList<EnumValueDefinition> GetOptions(string dataType)
        {
            return _addressChoices[dataType].Options;
        }

        public EnumValueDefinition GetDefaultValue(string dataType)
        {
            return _addressChoices[dataType].DefaultValue;
        }

        private sealed class DeviceAddressChoice
        {
            public DeviceAddressChoice(IEnumerable<string> choices, string defaultValue)
            {
                Options = new List<EnumValueDefinition>();
                foreach (var choice in choices)
                {
                    // Entries with fewer than two parts are skipped. For "1|High|k", Value is "1",
                    // Name is "High" and LocalizationKey is "k".
                    var parts = choice.Split(new [] {'|'});
                    if (parts.Length > 1)
                    {
                        var item = new EnumValueDefinition
                        {
                            Name = parts[1],
                            Value = parts[0],
                            LocalizationKey = parts.Length > 2 ? parts[2] : null
                        };

                        // The default is matched by value. If several entries match, the last one
                        // wins, and if none match, DefaultValue stays null.
                        if (parts[0] == defaultValue)
                        {
                            DefaultValue = item;
                        }

                        Options.Add(item);
                    }
                }
            }

            public IList<EnumValueDefinition> Options { get; }

            public EnumValueDefinition DefaultValue { get; }
        }
    }
}
