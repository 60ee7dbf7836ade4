/*
 * Small helpers for code generation: indented line output for a StringBuilder and a SQLite
 * connection string that turns foreign key enforcement on. They also include a one-shot non-query
 * runner, which disposes its command and returns the affected row count, and an enum name lookup
 * that yields null when the value matches no named constant.
 */
using Microsoft.Data.Sqlite;
using System.Text;

namespace Domain.Core.CodeGeneration;

internal static class Utility
{
    /// <summary>
    /// A tabCount of zero or less writes no tabs, only the text and a line break.
    /// </summary>
    internal static StringBuilder TabAndAppendLine(this StringBuilder builder, string text, int tabCount = 1)
    {
        for (var i = 0; i < tabCount; i++)
        {
            builder.Append("\t");
        }

        return builder.AppendLine(text);
    }

    internal static string GetConnectionString(string dbPath) =>
        $"Data Source={dbPath};foreign keys=True;";

    internal static int ExecuteNonQueryCommand(SqliteConnection connection, string commandText,
        Array? commandParameters)
    {
        using var cmd = connection.CreateCommand();

        cmd.CommandText = commandText;
        if (commandParameters != null)
        {
            cmd.Parameters.AddRange(commandParameters);
        }

        return cmd.ExecuteNonQuery();
    }

    internal static string? GetEnumString(this object writeDataTo, Type enumType)
    {
        return Enum.GetName(enumType, writeDataTo);
    }
}
