namespace Bellero.Core
{
    /// <summary>
    /// Provides the boxed enumerator of an asynchronous enumerable result.
    /// </summary>
    internal interface IAsyncEnumerableWrapper
    {
        /// <summary>
        /// Takes the result as object so callers need not know its element type; the return value
        /// is the boxed enumerator.
        /// </summary>
        object GetBoxedEnumerator(object result);
    }
}
