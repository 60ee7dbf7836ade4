/*
 * Holds the resource keys that the screen validation functions report, as plain strings. Because
 * every value comes from nameof, the text of each key is the identifier itself, so renaming a
 * constant also changes the key that is looked up, and the resource entry has to be renamed with
 * it.
 */
namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Resource keys of the messages the screen validation functions report; each value is the
    /// key's own name.
    /// </summary>
    internal static class ErrorMessages
    {
        /// <summary>
        /// The key string is the same as the one behind ERROR_MESSAGE_TYPE_MISMATCH in the property
        /// system's resources, so both resource sets are looked up under one name.
        /// </summary>
        public const string ERROR_MESSAGE_TYPE_MISMATCH = nameof(ERROR_MESSAGE_TYPE_MISMATCH);
        public const string ERROR_REQUIRED = nameof(ERROR_REQUIRED);
        public const string ERROR_MESSAGE_INVALID_FORMAT = nameof(ERROR_MESSAGE_INVALID_FORMAT);
        public const string ERROR_MESSAGE_SOURCE_TWOWAYBINDING = nameof(ERROR_MESSAGE_SOURCE_TWOWAYBINDING);
        public const string ERROR_INVALID_WORDSTATERANGE_VARIABLE = nameof(ERROR_INVALID_WORDSTATERANGE_VARIABLE);
        public const string ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT = nameof(ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT);
        public const string ERROR_INVALID_IPADDRESS = nameof(ERROR_INVALID_IPADDRESS);
        /// <summary>
        /// The prefixes (WARNING_, SECURITY_, BUILD_ERROR_) are part of the key text, because each
        /// value is the whole identifier. Changing a prefix therefore changes the resource that the
        /// message is read from.
        /// </summary>
        public const string WARNING_MESSAGE_ENABLEINPUT = nameof(WARNING_MESSAGE_ENABLEINPUT);
        public const string ERROR_MESSAGE_DISABLEINPUT = nameof(ERROR_MESSAGE_DISABLEINPUT);
        public const string SECURITY_MESSAGE_STRING_VALIDATION = nameof(SECURITY_MESSAGE_STRING_VALIDATION);
        public const string SECURITY_MESSAGE_STRING_MODE_VALIDATION = nameof(SECURITY_MESSAGE_STRING_MODE_VALIDATION);
        public const string ERROR_MESSAGE_FLOATSCIENTIFIC_FORMAT = nameof(ERROR_MESSAGE_FLOATSCIENTIFIC_FORMAT);
        public const string ERROR_MESSAGE_RANGE_FORMAT = nameof(ERROR_MESSAGE_RANGE_FORMAT);
        public const string ERROR_MESSAGE_STORAGE = nameof(ERROR_MESSAGE_STORAGE);
        public const string INVALID_STATECONDITION = nameof(INVALID_STATECONDITION);
        public const string BUILD_ERROR_MESSAGE_TRENDGRAPH_SET_LOGGING_GROUP_NOT_CONTAIN_VARIABLE = nameof(BUILD_ERROR_MESSAGE_TRENDGRAPH_SET_LOGGING_GROUP_NOT_CONTAIN_VARIABLE);
        public const string ERROR_MESSAGE_OVER_LEFT_SCROLL_HEIGHT = nameof(ERROR_MESSAGE_OVER_LEFT_SCROLL_HEIGHT);
        public const string ERROR_MESSAGE_OVER_ICON_SCROLL_HEIGHT = nameof(ERROR_MESSAGE_OVER_ICON_SCROLL_HEIGHT);
        /// <summary>
        /// Used as written: the key is the identifier character for character, and nothing here
        /// splits it or maps it to another form.
        /// </summary>
        public const string ERROR_MASTERPAGE_HEADER_FOOTER_PELTETRO = nameof(ERROR_MASTERPAGE_HEADER_FOOTER_PELTETRO);
        public const string ERROR_MASTERPAGE_HEADER_FOOTER_EOTE = nameof(ERROR_MASTERPAGE_HEADER_FOOTER_EOTE);
    }
}
