namespace Domain.Core.Common
{
    /// <summary>
    /// Resource keys of the type errors reported by the script block checks. Each value is the key
    /// itself, as the error list looks it up.
    /// </summary>
    internal static class ErrorMessageConstants
    {
        public const string BUILD_ERROR_INVALIDTYPE_PARAMETERBLOCK = nameof(BUILD_ERROR_INVALIDTYPE_PARAMETERBLOCK);
        public const string BUILD_ERROR_MESSAGE_ARRAYCOPY_ISALL_RIGHTTYPE = nameof(BUILD_ERROR_MESSAGE_ARRAYCOPY_ISALL_RIGHTTYPE);
        public const string BUILD_ERROR_MESSAGE_ARRAYCOPY_RIGHTTYPE = nameof(BUILD_ERROR_MESSAGE_ARRAYCOPY_RIGHTTYPE);
        public const string BUILD_ERROR_MESSAGE_ARRAYSET_RIGHTTYPE = nameof(BUILD_ERROR_MESSAGE_ARRAYSET_RIGHTTYPE);
        public const string BUILD_ERROR_MESSAGE_INVALIDCOMPARISON = nameof(BUILD_ERROR_MESSAGE_INVALIDCOMPARISON);
        public const string BUILD_ERROR_MESSAGE_INVALIDTYPE = nameof(BUILD_ERROR_MESSAGE_INVALIDTYPE);
        public const string BUILD_ERROR_MESSAGE_TYPEMISMATCH = nameof(BUILD_ERROR_MESSAGE_TYPEMISMATCH);
        public const string BUILD_ERROR_UNSUPPORTED_BLOCKREF = nameof(BUILD_ERROR_UNSUPPORTED_BLOCKREF);
    }
}
