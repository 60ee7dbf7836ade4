namespace Domain.Core.Common
{
    /// <summary>
    /// Either success, or failure carrying a message key and its format arguments, which are both
    /// null on success.
    /// </summary>
    public class GenerationResult
    {
        public bool IsSuccess { get; }

        /// <summary>
        /// Represents a success response of an operation.
        /// </summary>
        /// <returns>An instance of <see cref="GenerationResult"/>.</returns>
        public static GenerationResult Success() => new GenerationResult();

        /// <summary>
        /// Represents a failed response.
        /// </summary>
        /// <returns>An instance of <see cref="GenerationResult"/>.</returns>
        public static GenerationResult Failure(string errorMessageKey, params object[] messageParams) => new GenerationResult(errorMessageKey, messageParams);

        private GenerationResult()
        {
            IsSuccess = true;
        }

        /// <summary>
        /// messageParams is kept as the same array that was passed in, not a copy.
        /// </summary>
        private GenerationResult(string errorMessageKey, params object[] messageParams)
        {
            ErrorMessageKey = errorMessageKey;
            MessageParams = messageParams;
            IsSuccess = false;
        }

        public string ErrorMessageKey { get; }

        public object[] MessageParams { get; }
    }
}
