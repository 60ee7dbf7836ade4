/*
 * Holds integer minimum and maximum bounds for properties, described by object type, subtype and
 * full property name, in a static string-keyed lookup that callers assign and read.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class IntegerPropertyDefinitionLimits
    {
        public ObjectType Type { get; set; }

        public string SubType { get; set; }

        public string PropertyFullName { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }
    }

    public static class PropertyDefinitionLimits
    {
        /// <summary>
        /// Integers the property limit look up.
        /// </summary>
        public static Dictionary<string, IntegerPropertyDefinitionLimits> IntegerPropertyLimitLookup { get; set; }
    }
}
