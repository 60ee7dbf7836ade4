namespace Domain.Core.Scripting
{
    /// <summary>
    /// Operator values of the array and search-string blocks, as stored in their Operator property.
    /// SetTo and CopyTo are the same texts the array operation generator reads.
    /// </summary>
    internal static class OperatorsAndSubTypes
    {
        public const string SetTo = nameof(SetTo);
        public const string CopyTo = nameof(CopyTo);
        public const string Contains = nameof(Contains);
        public const string Matches = nameof(Matches);
    }
}
