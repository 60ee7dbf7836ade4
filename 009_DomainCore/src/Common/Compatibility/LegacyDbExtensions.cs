namespace Domain.Core.Common.Compatibility;

internal static class LegacyDbExtensions
{
    public static bool IsColumnExists(this ILegacyDbMigrator dbMigrator, string tableName, string columnName)
    {
        return dbMigrator.ExecuteReader("SELECT name FROM pragma_table_info(@tableName);", new { tableName }).Any(item => item["name"].ToString() == columnName);
    }
}
