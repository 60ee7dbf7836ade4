namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Source kinds a value is read from. Each is both the script block type name of its value
    /// block and the ObjectType name of a binding source.
    /// </summary>
    internal static class ScriptTypes
    {
        internal const string Variable = nameof(Variable);
        internal const string LocalVariable = nameof(LocalVariable);
        internal const string ScreenObject = nameof(ScreenObject);
        internal const string Target = nameof(Target);
        internal const string AlarmGroup = nameof(AlarmGroup);
        internal const string SystemErrorGroup = nameof(SystemErrorGroup);
        internal const string Alarm = nameof(Alarm);
        internal const string AllAlarm = nameof(AllAlarm);
        internal const string DataLogging = nameof(DataLogging);
        internal const string Recipe = nameof(Recipe);
        internal const string RecipeControl = nameof(RecipeControl);
        internal const string OperationLog = nameof(OperationLog);
        internal const string Equipment = nameof(Equipment);
    }
}
