namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Script block type names (the names the script generator factory maps to generators) and
    /// the properties the block type lookup reads from them.
    /// </summary>
    internal static class ScriptBlockPropertyNames
    {
        #region Value blocks

        internal const string ConstantValueBlockName = "Constant";
        internal const string VariableValueBlockName = "Variable";
        internal const string LocalVariableValueBlockName = "LocalVariable";
        internal const string ContainerValueBlockName = "ScreenObject";
        internal const string TargetValueBlockName = "Target";
        internal const string AlarmGroupValueBlockName = "AlarmGroup";
        internal const string AlarmValueBlockName = "Alarm";
        internal const string LoggingValueBlockName = "DataLogging";
        internal const string OperationLogValueBlockName = "OperationLog";
        internal const string RecipeValueBlockName = "Recipe";
        internal const string RecipeControlValueBlockName = "RecipeControl";
        internal const string EquipmentValueBlockName = "Equipment";
        internal const string LanguageTextIdBlockName = "LanguageTextId";

        /// <summary>
        /// The property each value block keeps its source in; every value generator reads "Value",
        /// while the language text id block takes its id from its "Input".
        /// </summary>
        internal const string VariableSourcePropertyName = "Value";
        internal const string LocalVariableSourcePropertyName = "Value";
        internal const string TargetSourcePropertyName = "Value";
        internal const string AlarmSourcePropertyName = "Value";
        internal const string AlarmVariableSourcePropertyName = "Value";
        internal const string LoggingSourcePropertyName = "Value";
        internal const string RecipeSourcePropertyName = "Value";
        internal const string RecipeControlSourcePropertyName = "Value";
        internal const string EquipmentSourcePropertyName = "Value";
        internal const string LanguageTextIdSourcePropertyName = "Input";

        /// <summary>
        /// Data type of a constant block.
        /// </summary>
        internal const string DataTypeName = "DataType";

        #endregion Value blocks

        #region Logic blocks

        internal const string MathName = "Math";
        internal const string ComparisonConditionName = "ComparisonCondition";
        internal const string LogicalConditionName = "LogicalCondition";
        internal const string NotName = "Not";
        internal const string LeftOperandPropertyName = "LeftOperand";
        internal const string RightOperandPropertyName = "RightOperand";
        internal const string OperandPropertyName = "Operand";

        #endregion Logic blocks
    }
}
