namespace Domain.Core.Scripting
{
    /// <summary>
    /// SubType values of a condition block. Each value is the name itself, as stored in the block's
    /// SubType property.
    /// </summary>
    internal static class ScriptSubBlockTypes
    {
        public const string ComparisonCondition = nameof(ComparisonCondition);
        public const string LogicalCondition = nameof(LogicalCondition);
        public const string ListOperatorCondition = nameof(ListOperatorCondition);
        public const string SearchStringCondition = nameof(SearchStringCondition);
        public const string ArrayOperatorCondition = nameof(ArrayOperatorCondition);
    }
}
