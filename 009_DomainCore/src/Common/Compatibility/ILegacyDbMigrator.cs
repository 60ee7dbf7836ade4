using Domain.Core.Internals;
using System.Data;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Provides method to perform database operations
/// </summary>
internal partial interface ILegacyDbMigrator : IDisposable
{
    /// <summary>
    /// Executes the non query.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    int ExecuteNonQuery(string query, object? parameter = null);

    /// <summary>
    /// Executes the non query.
    /// </summary>
    /// <param name="dbConnection">The database connection.</param>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    int ExecuteNonQuery(IDbConnection dbConnection, string query, object? parameter = null);

    /// <summary>
    /// Executes the reader.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    IEnumerable<IDataRecord> ExecuteReader(string query, object? parameter = null);

    /// <summary>
    /// Executes the scalar.
    /// </summary>
    /// <param name="query">The query.</param>
    T? ExecuteScalar<T>(string query);

    /// <summary>
    /// Gets the connection.
    /// </summary>
    IDbConnection GetConnection();
}

/// <summary>
/// An implementation of <see cref="ILegacyDbMigrator"/> which performs no operation.
/// </summary>
internal sealed class EmptyDbMigrator : ILegacyDbMigrator
{
    /// <summary>
    /// No operation.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public int ExecuteNonQuery(string query, object? parameter = null)
    {
        // Returning 0 rows lets callers treat a missing legacy database as one with nothing to
        // change.
        return 0;
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public int ExecuteNonQuery(IDbConnection dbConnection, string query, object? parameter = null)
    {
        return 0;
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public IEnumerable<IDataRecord> ExecuteReader(string query, object? parameter = null)
    {
        return Enumerable.Empty<IDataRecord>();
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public T? ExecuteScalar<T>(string query)
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        return default;
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public int Insert(string tableName, object insertItem)
    {
        return 0;
    }

    /// <summary>
    /// No operation.
    /// </summary>
    public IDbConnection GetConnection()
    {
        // Returns null even though the return type is non-nullable, so callers must not use the
        // connection from this implementation.
        return default!;
    }
}

/// <summary>
/// An implementation of <see cref="ILegacyDbMigrator"/> which uses <see cref="DbContextBase"/> to perform database operations
/// </summary>
internal sealed class LegacyDbMigrator : ILegacyDbMigrator
{
    private DbContextBase? _dbContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="LegacyDbMigrator"/> class.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <exception cref="ArgumentNullException">dbContext</exception>
    public LegacyDbMigrator(DbContextBase dbContext)
    {
        _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (_dbContext is null)
        {
            return;
        }

        // The connection is closed explicitly before disposal so the SQLite file is released.
        // Dispose is idempotent because the context is set to null.
        _dbContext.Database.CloseConnection();
        _dbContext.Dispose();
        _dbContext = null;
    }

    /// <inheritdoc />
    public int ExecuteNonQuery(string query, object? parameter = null)
    {
        // Disposing the connection closes it after the command, so each call opens its own
        // connection.
        using var connection = _dbContext!.Database.GetDbConnection();
        connection.Open();
        return ExecuteNonQuery(connection, query, parameter);
    }

    /// <inheritdoc />
    public int ExecuteNonQuery(IDbConnection dbConnection, string query, object? parameter = null)
    {
        using var command = dbConnection.CreateCommand();
        command.CommandText = query;
        if (parameter is not null)
        {
            SetCommandParameter(parameter, command);
        }

        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Every public readable property of the parameter object becomes a parameter named after it;
    /// for example new { tableName } binds tableName.
    /// </summary>
    private static void SetCommandParameter(object parameter, IDbCommand command)
    {
        var props = parameter.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            .Where(p => p.CanRead);

        foreach (var prop in props)
        {
            var dbParameter = command.CreateParameter();
            dbParameter.ParameterName = prop.Name;
            dbParameter.Value = prop.GetValue(parameter);
            command.Parameters.Add(dbParameter);
        }
    }

    /// <inheritdoc />
    public int Insert(string tableName, object insertItem)
    {
        // The readable public properties of the item name the columns, and their values are bound as parameters.
        var columns = insertItem.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            .Where(p => p.CanRead).Select(p => p.Name).ToList();
        var query = $"INSERT INTO {tableName} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";
        return ExecuteNonQuery(query, insertItem);
    }

    /// <inheritdoc />
    public IEnumerable<IDataRecord> ExecuteReader(string query, object? parameter = null)
    {
        // This is an iterator, so the connection opens on the first enumeration and closes only
        // when the enumeration finishes or is disposed. The same reader object is yielded for
        // every row, so a record must be read before the next MoveNext.
        try
        {
            using var command = _dbContext!.Database.GetDbConnection().CreateCommand();
            command.CommandText = query;
            if (parameter is not null)
            {
                SetCommandParameter(parameter, command);
            }

            _dbContext!.Database.OpenConnection();

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                yield return reader;
            }
        }
        finally
        {
            _dbContext!.Database.CloseConnection();
        }
    }

    /// <inheritdoc />
    public T? ExecuteScalar<T>(string query)
    {
        try
        {
            using var command = _dbContext!.Database.GetDbConnection().CreateCommand();
            command.CommandText = query;
            _dbContext!.Database.OpenConnection();
            var value = command.ExecuteScalar();
            // A NULL or missing result gives default(T) instead of a conversion error.
            if (value is null || value == DBNull.Value)
            {
                return default;
            }

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        finally
        {
            _dbContext!.Database.CloseConnection();
        }
    }

    /// <inheritdoc />
    public IDbConnection GetConnection()
    {
        return _dbContext!.Database.GetDbConnection();
    }
}
