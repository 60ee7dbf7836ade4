namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Names the generated actions use: the expressions object a block's result is read from, and
    /// the object and script types an action targets.
    /// </summary>
    internal static class ActionSchemaConstants
    {
        internal const string Expressions = nameof(Expressions);
        internal const string ResultValue = nameof(ResultValue);

        internal static class ObjectType
        {
            internal const string Scripts = nameof(Scripts);
        }

        internal static class ScriptType
        {
            internal const string ArrayVariableAction = nameof(ArrayVariableAction);
        }
    }
}
