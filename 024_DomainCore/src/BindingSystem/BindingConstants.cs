namespace Domain.Core.BindingSystem;

/// <summary>
/// Prefixes that open a binding text path. Each ends with a dot, so a prefix match also fixes where
/// the member name starts.
/// </summary>
public static class BindingConstants
{
    public static readonly string AllAlarmKey = "$AllAlarm.";
    public static readonly string AlarmGroupKey = "$AlarmGroup.";
    public static readonly string AlarmKey = "$Alarm.";
    public static readonly string SystemErrorGroupKey = "$SystemErrorGroup.";
    public static readonly string OperationLogKey = "$OperationLog.";
    public static readonly string RecipeControlKey = "$RecipeControl.";
    public static readonly string IngredientKey = "$Ingredient.";
    public static readonly string LocalVariableKey = "$Local.";
    public static readonly string GraphicObjectKey = "$GraphicObject.";
    public static readonly string ScreenKey = "$Screen.";
    public static readonly string TargetKey = "$Target.";
    public static readonly string DataLoggingKey = "$DataLogging.";
    public static readonly string DeviceKey = "$Device.";
    public static readonly string GlobalKey = "$Global.";

    /// <summary>
    /// Key of a constant's value in the source dictionaries of literal expression nodes.
    /// </summary>
    public static readonly string ConstantValue = "ConstantValue";

    /// <summary>
    /// Opens the indexer of an array element name, as in "Array[2]"; a variable name holding it
    /// addresses an element, not a variable of its own.
    /// </summary>
    public const char IndirectVariableSeparatorCh = '[';
}
