/*
 * String keys for script migration; each value equals its field name.
 */
namespace Domain.Core.Common.Compatibility
{
    internal static class ScriptMigrationKeys
    {
        public const string SelectedObjectName = "SelectedObjectName";
        public const string SelectedObjectNameBackUp = "SelectedObjectNameBackUp";
        public const string Property = "Property";
    }
}
