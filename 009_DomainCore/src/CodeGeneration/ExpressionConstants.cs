/*
 * Holds the string names the script and expression generators share: the keys of the dictionaries
 * that describe operands, the names stored on script blocks that the generators compare against,
 * and the Lua text they emit. Several of these values are reused by CodeGeneratorHelper under its
 * own names (its ConstantValue, IsUnaryMinus, ObjectType, ObjectName, TargetProperty, Variables
 * and LocalVariables are these constants), so changing one here changes both sets of keys at once.
 * All members are compile-time string constants, grouped by the regions below.
 */
namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Names the script and expression generators compare against and the Lua text they emit. The
    /// block-side names are the values stored on script blocks (see ScriptBlockConstants), the
    /// Lua-side names are the runtime objects and ExpLib functions the generated code calls.
    /// </summary>
    internal static class ExpressionConstants
    {
        #region Runtime objects

        /// <summary>
        /// These are the object names the generated code addresses. VariablesObject and
        /// LocalVariablesObject are also CodeGeneratorHelper.Variables and LocalVariables, so
        /// renaming either changes the indirect-access keys too.
        /// </summary>
        internal const string VariablesObject = "Variables";
        internal const string LocalVariablesObject = "LocalVariables";
        internal const string ContainerObject = "Container";
        internal const string TargetConfigurationsObject = "TargetConfigurations";
        internal const string AlarmObject = "Alarm";
        internal const string LoggingObject = "Logging";
        internal const string RecipesObject = "Recipes";
        internal const string OperationLogObject = "OperationLog";
        internal const string EquipmentsObject = "Equipments";
        internal const string ScriptsObject = "Scripts";

        #endregion Runtime objects

        #region Operand keys

        /// <summary>
        /// An operand reference is { Object = {...}, Property = {...} }; a constant operand holds
        /// only the value key.
        /// </summary>
        internal const string ObjectKeyName = "Object";
        /// <summary>
        /// ObjectKeyName and TargetPropertyKeyword hold the same text as
        /// CodeGeneratorHelper.ObjectKey and PropertyKey, but those are separate literals there, so
        /// editing one pair does not change the other.
        /// </summary>
        internal const string TargetPropertyKeyword = "Property";
        /// <summary>
        /// CodeGeneratorHelper.ConstantValue is this constant, so a constant operand written by
        /// either class is keyed by "Value".
        /// </summary>
        internal const string TargetPropertyValue = "Value";

        /// <summary>
        /// Keys of an indirect access (type, name and target property list) before GetTargetData
        /// turns it into an operand reference.
        /// </summary>
        internal const string TargetObjectType = "ObjectType";
        /// <summary>
        /// TargetObjectType, TargetObjectName and TargetElementAccess are
        /// CodeGeneratorHelper.ObjectType, ObjectName and TargetProperty.
        /// </summary>
        internal const string TargetObjectName = "ObjectName";
        /// <summary>
        /// The key text is "TargetProperty", which differs from TargetPropertyKeyword's "Property"
        /// of an operand reference; the two must not be swapped.
        /// </summary>
        internal const string TargetElementAccess = "TargetProperty";

        /// <summary>
        /// Object type of a value block that reads the screen itself.
        /// </summary>
        internal const string ParentKeyWord = "Parent";
        /// <summary>
        /// CodeGeneratorHelper.IsUnaryMinus is this constant, so both classes flag a negated number
        /// under the same key.
        /// </summary>
        internal const string IsNumberWithUnaryMinusOperator = "IsUnaryMinus";
        /// <summary>
        /// A double quote held as a one-character string rather than a char.
        /// </summary>
        internal const string DoubleQuoteString = "\"";

        #endregion Operand keys

        #region Variable types

        /// <summary>
        /// Variable type names are upper case and must be written exactly so, because string
        /// comparison in C# is case sensitive by default.
        /// </summary>
        internal const string ArrayVariableType = "ARRAY";
        internal const string StructureVariableType = "STRUCTURE";
        /// <summary>
        /// This is message text for an error, not a key or a type name.
        /// </summary>
        internal const string VariableTypeNotFoundInMapperError = "Variable type is not found in the variable type mapper";

        #endregion Variable types

        #region Value change operators and their Lua functions

        /// <summary>
        /// These are the operator names as they appear on the block side. There are 17 operator
        /// names but only 12 function names below, so there is no one-to-one pairing by position;
        /// Set, BoolSet, Reset, StringSet, SetTo, StringAdd and Toggle have no same-stem function.
        /// </summary>
        internal const string SetValue = "Set";
        internal const string BoolSetValue = "BoolSet";
        internal const string ResetValue = "Reset";
        internal const string StringSet = "StringSet";
        internal const string SetToValue = "SetTo";
        internal const string CopyToValue = "CopyTo";
        internal const string AddToValue = "AddTo";
        /// <summary>
        /// The member is spelled Stringadd, but the value is "StringAdd" with a capital A.
        /// </summary>
        internal const string Stringadd = "StringAdd";
        internal const string SubToValue = "SubTo";
        internal const string MulToValue = "MulTo";
        internal const string DivToValue = "DivTo";
        internal const string AndToValue = "AndTo";
        internal const string OrToValue = "OrTo";
        internal const string XorToValue = "XorTo";
        internal const string NandToValue = "NandTo";
        internal const string NorToValue = "NorTo";
        internal const string ToggleValue = "Toggle";

        /// <summary>
        /// These are Lua function names. Lua identifiers are case sensitive, so "Copy" with a
        /// capital C and the lower-camel names around it must keep their exact spelling.
        /// </summary>
        internal const string SetValueFunctionName = "setValue";
        internal const string CopyFunctionName = "Copy";
        internal const string AddValueFunctionName = "addValue";
        internal const string SubValueFunctionName = "subValue";
        internal const string MulValueFunctionName = "mulValue";
        internal const string DivValueFunctionName = "divValue";
        internal const string AndValueFunctionName = "andValue";
        internal const string OrValueFunctionName = "orValue";
        internal const string XorValueFunctionName = "xorValue";
        internal const string NandValueFunctionName = "nandValue";
        internal const string NorValueFunctionName = "norValue";
        internal const string BitToggleFunctionName = "bitToggle";

        #endregion Value change operators and their Lua functions

        #region Casts

        /// <summary>
        /// Cast target type names, upper case like the variable types. There are seven type names
        /// against five ExpLib conversion functions below.
        /// </summary>
        internal const string CastDataTypeSInt = "SINT";
        internal const string CastDataTypeUSInt = "USINT";
        internal const string CastDataTypeByte = "BYTE";
        internal const string CastDataTypeInt = "INT";
        internal const string CastDataTypeUint = "UINT";
        internal const string CastDataTypeWord = "WORD";
        internal const string CastDataTypeDint = "DINT";

        /// <summary>
        /// Each value is a fully qualified Lua name that includes the ExpLib table, so the
        /// generated code can use it as written, followed by its argument list.
        /// </summary>
        internal const string ToInt8 = "ExpLib.toInt8";
        internal const string ToUint8 = "ExpLib.toUint8";
        internal const string ToInt16 = "ExpLib.toInt16";
        internal const string ToUint16 = "ExpLib.toUint16";
        internal const string ToInt32 = "ExpLib.toInt32";

        #endregion Casts

        #region Expression library blocks and their Lua functions

        /// <summary>
        /// Block type names as the script generator factory receives them; the match is case
        /// sensitive, so "cast" and "abs" are lowercase while "E" and "PI" are not.
        /// </summary>
        internal const string ExpressionBlockCast = "cast";
        internal const string ExpressionBlockAbs = "abs";
        internal const string ExpressionBlockAcos = "acos";
        internal const string ExpressionBlockAsin = "asin";
        internal const string ExpressionBlockAtan = "atan";
        internal const string ExpressionBlockAtan2 = "atan2";
        internal const string ExpressionBlockCeil = "ceil";
        internal const string ExpressionBlockCos = "cos";
        internal const string ExpressionBlockE = "E";
        internal const string ExpressionBlockExp = "exp";
        internal const string ExpressionBlockFloor = "floor";
        internal const string ExpressionBlockIEEEremainder = "IEEEremainder";
        internal const string ExpressionBlockLog = "log";
        internal const string ExpressionBlockMax = "max";
        internal const string ExpressionBlockMin = "min";
        internal const string ExpressionBlockPI = "PI";
        internal const string ExpressionBlockPow = "pow";
        internal const string ExpressionBlockRandom = "random";
        internal const string ExpressionBlockRint = "rint";
        internal const string ExpressionBlockRound = "round";
        internal const string ExpressionBlockSin = "sin";
        internal const string ExpressionBlockSqrt = "sqrt";
        internal const string ExpressionBlockTan = "tan";

        /// <summary>
        /// Formula types of the logical binary operators.
        /// </summary>
        internal const string ExpressionBlockLogicAnd = "LogicAnd";
        internal const string ExpressionBlockLogicOr = "LogicOr";

        /// <summary>
        /// Each of the 23 block names above has a counterpart here spelled the same after the
        /// "ExpLib." prefix, and random also gains its call parentheses. The two logic formula
        /// types have no counterpart here.
        /// </summary>
        internal const string Cast = "ExpLib.cast";
        internal const string Abs = "ExpLib.abs";
        internal const string Acos = "ExpLib.acos";
        internal const string Asin = "ExpLib.asin";
        internal const string Atan = "ExpLib.atan";
        internal const string Atan2 = "ExpLib.atan2";
        internal const string Ceil = "ExpLib.ceil";
        internal const string Cos = "ExpLib.cos";
        internal const string E = "ExpLib.E";
        internal const string Exp = "ExpLib.exp";
        internal const string Floor = "ExpLib.floor";
        internal const string IEEEremainder = "ExpLib.IEEEremainder";
        internal const string Log = "ExpLib.log";
        internal const string Max = "ExpLib.max";
        internal const string Min = "ExpLib.min";
        internal const string PI = "ExpLib.PI";
        internal const string Pow = "ExpLib.pow";

        /// <summary>
        /// Carries its call parentheses, as it is emitted without arguments.
        /// </summary>
        internal const string Random = "ExpLib.random()";
        internal const string Rint = "ExpLib.rint";
        internal const string Round = "ExpLib.round";
        internal const string Sin = "ExpLib.sin";
        internal const string Sqrt = "ExpLib.sqrt";
        internal const string Tan = "ExpLib.tan";

        #endregion Expression library blocks and their Lua functions

        #region Operators

        /// <summary>
        /// Source-side operator text. The increment and decrement entries include an x, which marks
        /// whether the operator stands before or after its operand, since both forms share "++" or
        /// "--".
        /// </summary>
        internal const string LogicalNot = "!";
        internal const string OneComplement = "~";
        internal const string PreDecrement = "--x";
        internal const string PreIncrement = "++x";
        internal const string PostDecrement = "x--";
        internal const string PostIncrement = "x++";
        internal const string LogicalAnd = "&&";
        internal const string LogicalOr = "||";
        internal const string BitwiseAnd = "&";
        internal const string BitwiseOr = "|";
        internal const string BitwiseXor = "^";
        internal const string NotEquals = "!=";
        /// <summary>
        /// The new modifier is required because this constant hides the static Equals method every
        /// class inherits from object. Within this class, and through ExpressionConstants.Equals,
        /// the name means the "==" text.
        /// </summary>
        internal new const string Equals = "==";
        internal const string GreaterThanOrEqualTo = ">=";
        internal const string LessThanOrEqualTo = "<=";
        internal const string LessThan = "<";
        internal const string GreaterThan = ">";
        /// <summary>
        /// Left and right shifts and the unsigned 32-bit right shift "&gt;&gt;&gt;" have their Lua
        /// counterparts in BLeftShift, BRightShift and BUnsignedRShift below.
        /// </summary>
        internal const string LeftShift = "<<";
        internal const string RightShift = ">>";
        internal const string Unsigned32BitRightShift = ">>>";
        internal const string Add = "+";

        /// <summary>
        /// Lua text of the operators: "not", "and" and "or" are spliced between spaces, the bitwise
        /// operations and comparisons are ExpLib calls, and ".." concatenates strings.
        /// </summary>
        internal const string Not = "not";
        internal const string And = "and";
        internal const string Or = "or";
        internal const string BNot = "ExpLib.bnot";
        internal const string Band = "ExpLib.band";
        internal const string Bor = "ExpLib.bor";
        internal const string Bxor = "ExpLib.bxor";
        internal const string BLeftShift = "ExpLib.blshift";
        internal const string BRightShift = "ExpLib.brshift";
        internal const string BUnsignedRShift = "ExpLib.blrshift";
        internal const string CompareFunction = "ExpLib.compare";
        internal const string DotDot = "..";

        #endregion Operators

        #region Constant block data types

        /// <summary>
        /// Constant data type names are in mixed case. DateAndTime and TimeOfDay carry inner
        /// capitals, while the members DateandTimeConstantType and TimeofDayConstantType do not, so
        /// use the values, not the member names, as the spelling.
        /// </summary>
        internal const string IntConstantType = "Int";
        internal const string BoolConstantType = "Bool";
        internal const string StringConstantType = "String";
        internal const string FloatConstantType = "Float";
        internal const string DateConstantType = "Date";
        internal const string TimeConstantType = "Time";
        internal const string DateandTimeConstantType = "DateAndTime";
        internal const string TimeofDayConstantType = "TimeOfDay";
        internal const string AddressConstantType = "Address";

        #endregion Constant block data types
    }
}
