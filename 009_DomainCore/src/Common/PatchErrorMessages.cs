namespace Domain.Core.Common
{
    /// <summary>
    /// Message texts for patch errors. The formatting methods use the current culture when
    /// inserting the value.
    /// </summary>
    internal static class PatchErrorMessages
    {
        /// <summary>
        /// Target must be IList and must not be fixed size/readonly. Provided value is {0}.
        /// </summary>
        public static string TargetMustBeList(object param)
        {
            return string.Format("Target must be IList and must not be fixed size/readonly. Provided value is {0}.", param);
        }

        /// <summary>
        /// Index must be a positive number. Provided value is '{0}'.
        /// </summary>
        public static string InvalidIndex(object param)
        {
            // Callers pass the rejected index text as given, so the message shows exactly what was
            // in the path.
            return string.Format("Index must be a positive number. Provided value is '{0}'.", param);
        }

        /// <summary>
        /// Count must be a positive number. Provided value is '{0}'.
        /// </summary>
        public static string InvalidCount(object param)
        {
            return string.Format("Count must be a positive number. Provided value is '{0}'.", param);
        }

        /// <summary>
        /// Property '{0}' not found.
        /// </summary>
        public static string PropertyNotFound(object param)
        {
            return string.Format("Property '{0}' not found.", param);
        }

        /// <summary>
        /// Property '{0}' is not editable.
        /// </summary>
        public static string PropertyNotEditable(object param)
        {
            return string.Format("Property '{0}' is not editable.", param);
        }

        /// <summary>
        /// Property '{0}' is not readable.
        /// </summary>
        public static string PropertyNotReadable(object param)
        {
            return string.Format("Property '{0}' is not readable.", param);
        }

        /// <summary>
        /// Path cannot be empty.
        /// </summary>
        public static readonly string PathCannotBeEmpty = "Path cannot be empty.";

        /// <summary>
        /// Expression not supported.
        /// </summary>
        public static readonly string ExpressionNotSupported = "Expression not supported.";
    }
}
