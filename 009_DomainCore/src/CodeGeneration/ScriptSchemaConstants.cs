namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Property names of script blocks as the block schema defines them.
    /// </summary>
    internal static class ScriptSchemaConstants
    {
        internal static class Properties
        {
            internal const string Target = nameof(Target);
            internal const string Input = nameof(Input);
            internal const string Input1 = nameof(Input1);
            internal const string Input2 = nameof(Input2);
            internal const string Condition = nameof(Condition);

            /// <summary>
            /// The shared script every array operation runs and the action handle its actions
            /// carry.
            /// </summary>
            internal const string ArrayVariableAction = nameof(ArrayVariableAction);
            internal const string Array = nameof(Array);
        }

        internal static class Logic
        {
            internal const string Operator = nameof(Operator);
            internal const string Operand = nameof(Operand);
            internal const string LeftOperand = nameof(LeftOperand);
            internal const string RightOperand = nameof(RightOperand);

            /// <summary>
            /// The logic block type that takes a single operand.
            /// </summary>
            internal const string Not = nameof(Not);
        }

        internal static class ArrayProperty
        {
            internal const string All = nameof(All);
            internal const string Count = nameof(Count);
        }

        internal static class DataTypeProperties
        {
            internal const string CastDataType = nameof(CastDataType);
        }

        internal static class JTokenType
        {
            internal const string LanguageTextId = nameof(LanguageTextId);
        }
    }
}
