namespace Domain.Core.Scripting
{
	/// <summary>
	/// Block type names and the names of the properties the code generator reads from value and
	/// logic blocks. Every value block keeps its binding in its "Value" property, which is what the
	/// value generators read.
	/// </summary>
	public static class ScriptBlockPropertyNames
	{
		// Value blocks
		public const string ConstantValueBlockName = BlockNames.Value.Constant;
		public const string VariableValueBlockName = BlockNames.Value.Variable;
		public const string ContainerValueBlockName = BlockNames.Value.ScreenObject;
		public const string TargetValueBlockName = BlockNames.Value.Target;
		public const string AlarmGroupValueBlockName = BlockNames.Value.AlarmGroup;
		public const string AlarmValueBlockName = BlockNames.Value.Alarm;
		public const string LoggingValueBlockName = BlockNames.Value.DataLogging;
		public const string RecipeValueBlockName = BlockNames.Value.Recipe;
		public const string RecipeControlValueBlockName = BlockNames.Value.RecipeControl;
		public const string OperationLogValueBlockName = BlockNames.Value.OperationLog;
		public const string LocalVariableValueBlockName = BlockNames.Value.LocalVariable;
		public const string EquipmentValueBlockName = BlockNames.Value.Equipment;
		public const string LanguageTextIdBlockName = BlockNames.Value.LanguageTextId;

		// Properties holding the binding of a value block
		public const string VariableSourcePropertyName = "Value";
		public const string TargetSourcePropertyName = "Value";
		public const string AlarmSourcePropertyName = "Value";
		public const string AlarmVariableSourcePropertyName = "Value";
		public const string LoggingSourcePropertyName = "Value";
		public const string RecipeSourcePropertyName = "Value";
		public const string RecipeControlSourcePropertyName = "Value";
		public const string LocalVariableSourcePropertyName = "Value";
		public const string EquipmentSourcePropertyName = "Value";
		public const string LanguageTextIdSourcePropertyName = "Value";

		/// <summary>
		/// Data type of a constant block.
		/// </summary>
		public const string DataTypeName = "DataType";

		// Logic blocks and their operands
		public const string ComparisonConditionName = BlockNames.Logic.ComparisonCondition;
		public const string LogicalConditionName = BlockNames.Logic.LogicalCondition;
		public const string MathName = BlockNames.Logic.Math;
		public const string NotName = BlockNames.Logic.Not;
		public const string LeftOperandPropertyName = "LeftOperand";
		public const string RightOperandPropertyName = "RightOperand";
		public const string OperandPropertyName = "Operand";
	}
}
