using System;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    /// <summary>
    /// Extensions for <see cref="SerializationInfo"/>.
    /// </summary>
    internal static class SerializationInfoExtensions
    {
        /// <summary>
        /// Gets the value stored under the name as the given type, or <c>null</c> when no such entry
        /// was written (where <see cref="SerializationInfo.GetValue"/> throws).
        /// </summary>
        public static object GetValueOrNull(this SerializationInfo info, string name, Type type)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                    return info.GetValue(name, type);
            }

            return null;
        }
    }
}
