namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Keys of the error messages; each value equals its own identifier.
    /// </summary>
    internal static class ErrorMessageResourceKeys
    {
        public const string ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT = nameof(ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT);
    }
}
