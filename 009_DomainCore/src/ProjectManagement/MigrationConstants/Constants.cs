namespace Domain.Core.ProjectManagement.MigrationConstants
{
    /// <summary>
    /// Keys of the stored project data that the version migrations read; each value is the key as
    /// it appears in the files, e.g. the "Properties" list holding { "Name": ..., "Value": ... }
    /// entries.
    /// </summary>
    internal static class Constants
    {
        public const string Properties = nameof(Properties);
        public const string Name = nameof(Name);
        public const string Value = nameof(Value);
    }
}
