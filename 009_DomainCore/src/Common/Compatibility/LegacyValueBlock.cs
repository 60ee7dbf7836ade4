/*
 * Names the legacy value-block kinds, from variables and screen objects to alarms, recipes and
 * equipment. Each one is a public string constant whose value equals its field name.
 */
namespace Domain.Core.Common.Compatibility
{
    public static class LegacyValueBlock
    {
        public const string Variable = "Variable";
        public const string ScreenObject = "ScreenObject";
        public const string TargetConfigurations = "TargetConfigurations";
        public const string AlarmGroup = "AlarmGroup";
        public const string Alarm = "Alarm";
        public const string DataLogging = "DataLogging";
        public const string Recipe = "Recipe";
        public const string RecipeControl = "RecipeControl";
        public const string OperationLog = "OperationLog";

        public const string Equipment = "Equipment";
    }
}
