namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Readable negation for conditions written as chains.
    /// </summary>
    public static class BooleanExtensions
    {
        public static bool IsFalse(this bool value) => !value;
    }
}
