namespace Domain.Core.Common
{
    /// <summary>
    /// Standard error texts for limit, null, format and type checks. Each argument is formatted
    /// with its ToString, so null appears as an empty value inside the quotes.
    /// </summary>
    internal static class ServiceErrorMessages
    {
        /// <summary>Application limit exceeded for '<paramref name="objectType"/>'. Maximum limit is '<paramref name="maxLimit"/>'.</summary>
        public static string ApplicationLimitExceededForModule(object objectType, object maxLimit)
        {
            return $"Application limit exceeded for '{objectType}'. Maximum limit is '{maxLimit}'.";
        }

        /// <summary>Application limit exceeded for '<paramref name="objectType"/>' in <paramref name="parent"/>. Maximum limit is '<paramref name="maxLimit"/>'.</summary>
        public static string ApplicationLimitExceededForModule(object objectType, object parent, object maxLimit)
        {
            // Unlike the other placeholders, the parent value is not wrapped in quotes.
            return $"Application limit exceeded for '{objectType}' in {parent}. Maximum limit is '{maxLimit}'.";
        }

        public static string ApplicationLimitExceededForProperty(object property, object objectType, object maxLimit)
        {
            // For example, property "Tags", type "Topic" and limit 50 give: Application limit
            // exceeded for 'Tags' List Property in 'Topic'. Maximum limit is '50'.
            return $"Application limit exceeded for '{property}' List Property in '{objectType}'. Maximum limit is '{maxLimit}'.";
        }

        /// <summary>Param '<paramref name="param"/>' instance cannot be null.</summary>
        public static string InstanceCannotBeNull(object param)
        {
            return $"'{param}' instance cannot be null.";
        }

        /// <summary>Param '<paramref name="param"/>' is not in the required format.</summary>
        public static string InvalidFormat(object param)
        {
            return $"'{param}' is not in the required format.";
        }

        /// <summary>Param '<paramref name="param"/>' is not of the expected type.</summary>
        public static string InvalidType(object param)
        {
            return $"'{param}' is not of the expected type.";
        }
    }
}
