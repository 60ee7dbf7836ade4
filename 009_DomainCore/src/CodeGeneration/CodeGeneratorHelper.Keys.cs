namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Names the expression generator switches on and the keys of the dictionaries it hands on.
    /// The syntax names are Roslyn SyntaxKind names, because ScriptNode.Type holds
    /// node.Kind().ToString(); the keys are the field names the generated Lua tables carry.
    /// </summary>
    public static partial class CodeGeneratorHelper
    {
        #region Script node types

        internal const string SimpleMemberAccessExpression = "SimpleMemberAccessExpression";
        internal const string IdentifierName = "IdentifierName";
        internal const string ElementAccessExpression = "ElementAccessExpression";
        internal const string BracketArgumentList = "BracketedArgumentList";
        internal const string ParenthesizedExpression = "ParenthesizedExpression";
        internal const string InvocationExpression = "InvocationExpression";
        internal const string AddExpression = "AddExpression";
        internal const string SubtractExpression = "SubtractExpression";
        internal const string MultiplyExpression = "MultiplyExpression";
        internal const string DivideExpression = "DivideExpression";
        internal const string ModuloExpression = "ModuloExpression";
        internal const string ExclusiveOrExpression = "ExclusiveOrExpression";
        internal const string BitwiseAndExpression = "BitwiseAndExpression";
        internal const string BitwiseOrExpression = "BitwiseOrExpression";
        internal const string GreaterThanExpression = "GreaterThanExpression";
        internal const string LessThanExpression = "LessThanExpression";
        internal const string EqualsExpression = "EqualsExpression";
        internal const string NotEqualsExpression = "NotEqualsExpression";
        internal const string LogicalAndExpression = "LogicalAndExpression";
        internal const string LogicalOrExpression = "LogicalOrExpression";
        internal const string CoalesceExpression = "CoalesceExpression";
        internal const string CharacterLiteralExpression = "CharacterLiteralExpression";
        internal const string StringLiteralExpression = "StringLiteralExpression";
        internal const string NumericLiteralExpression = "NumericLiteralExpression";
        internal const string PreDecrementExpression = "PreDecrementExpression";
        internal const string PostDecrementExpression = "PostDecrementExpression";
        internal const string PreIncrementExpression = "PreIncrementExpression";
        internal const string PostIncrementExpression = "PostIncrementExpression";
        internal const string CastExpression = "CastExpression";

        #endregion Script node types

        #region Output keys

        /// <summary>
        /// An operand reference is { Object = {...}, Property = {...} }, the shape the Values
        /// entries of a formula take.
        /// </summary>
        internal const string ObjectKey = "Object";
        internal const string PropertyKey = "Property";

        /// <summary>
        /// A constant operand is a dictionary holding only this key; it is the same key GetTargetData
        /// and GetExpressionInfo look for.
        /// </summary>
        internal const string ConstantValue = ExpressionConstants.TargetPropertyValue;
        internal const string ValueKey = "Value";
        internal const string Formula = "Formula";
        internal const string FormulaType = "FormulaType";
        internal const string IsUnaryMinus = ExpressionConstants.IsNumberWithUnaryMinusOperator;
        internal const string BracketedArgs = "BracketedArgs";

        /// <summary>
        /// Keys of an indirect access before it is turned into an operand reference; the binding
        /// script generators read the same names.
        /// </summary>
        internal const string ObjectType = ExpressionConstants.TargetObjectType;
        internal const string ObjectName = ExpressionConstants.TargetObjectName;
        internal const string TargetProperty = ExpressionConstants.TargetElementAccess;
        internal const string Variables = ExpressionConstants.VariablesObject;
        internal const string LocalVariables = ExpressionConstants.LocalVariablesObject;

        /// <summary>
        /// Fields of an indirect variable record and of its range.
        /// </summary>
        internal const string VarId = nameof(VariableInfo.VarId);
        internal const string VariableType = nameof(VariableInfo.VariableType);
        internal const string Offset = "Offset";
        internal const string Boundary = "Boundary";
        internal const string Range = "Range";
        internal const string Min = "Min";
        internal const string Max = "Max";

        #endregion Output keys

        #region Property names read from the property value cache

        /// <summary>
        /// The numeric variable id that VariableDbCodeGenerator stores with each variable.
        /// </summary>
        internal const string Id = "Id";
        internal const string Dimension = "Dimension";
        internal const string VariableName = "VariableName";

        #endregion Property names read from the property value cache
    }
}
