using Domain.Core.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Metadata;
using Bellero.Shared;
using Domain.Core.Common;
using System.Text;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Domain.Core.Internals
{
    #region Structs

    /// <summary>
    /// Represents a set of column metadata info returned by the related dbcontext extensions
    /// </summary>
    public class ColumnMetadata
    {
        /// <summary>
        /// Gets the column name.
        /// </summary>
        public string ColumnName { get; }

        /// <summary>
        /// Gets the clr type.
        /// </summary>
        public Type ClrType { get; }

        /// <summary>
        /// Gets the provider' clr type.
        /// </summary>
        public Type ProviderClrType { get; }

        /// <summary>
        /// Gets the db type of the column.
        /// </summary>
        public String DbType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnMetadata" /> class for a column known
        /// only by its name and property type.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="clrType">The property' clr type.</param>
        public ColumnMetadata(string columnName, Type clrType)
            : this(columnName, clrType, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnMetadata" /> class.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="clrType">The property' clr type.</param>
        /// <param name="providerClrType">The provider' clr type.</param>
        /// <param name="dbType">The db type of the column.</param>
        public ColumnMetadata(string columnName, Type clrType, Type providerClrType, string dbType)
        {
            ClrType = clrType;
            ColumnName = columnName;
            ProviderClrType = providerClrType;
            DbType = dbType;
        }
    }

    #endregion

    /// <summary>
    /// Represents interactions for dbcontexts.
    /// </summary>
    internal static class DbContextExtensions
    {
        #region Private Static Fields

        /// <summary>
        /// The comparison ignores case, so "integer" and "Integer" count as numeric too.
        /// </summary>
        private static readonly ICollection<string> DbNumberTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                                                          {
                                                                              "INTEGER",
                                                                              "REAL",
                                                                              "NUMERIC"
                                                                          };

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Validates if the type is a numeric type or not
        /// </summary>
        /// <param name="type">The colum type as string.</param>
        public static bool IsNumericType(this string type) => !string.IsNullOrEmpty(type) && DbNumberTypes.Contains(type);

        /// <summary>
        /// Returns the id property based on entity
        /// </summary>
        /// <param name="dbContext">the EfCoreContext object</param>
        /// <param name="type">The corresponding entity</param>
        /// <returns></returns>
        public static string GetIdColumn(this DbContext dbContext, Type type)
        {
            if (dbContext == null) throw Exceptions.ArgumentNull(nameof(dbContext));
            if (type == null) throw Exceptions.ArgumentNull(nameof(type));

            var entityType = dbContext.Model.FindEntityType(type);
            if (entityType == null)
            {
                throw Exceptions.NotSupported("Provided type is not mapped with an entity model.");
            }

            // Entities without a key, or with a composite key, yield null instead of a column
            // name.
            var primaryKey = entityType.FindPrimaryKey();
            if (primaryKey == null) return null;
            if (primaryKey.Properties.Count != 1) return null;

            // The key is looked up again here; it is the same single-property key checked above.
            return entityType.FindPrimaryKey().Properties[0].GetColumnName();
        }

        /// <summary>
        /// Returns the column name of the given entity property
        /// </summary>
        /// <param name="dbContext">the EfCoreContext object</param>
        /// <param name="type">The entity type</param>
        /// <param name="propertyName">The property name</param>
        /// <returns></returns>
        public static string GetColumnName(this DbContext dbContext, Type type, string propertyName)
        {
            IProperty property = GetColumnProperty(dbContext, type, propertyName);

            // An unmapped property returns null, while an unmapped entity type throws.
            if (property == null) return null;

            return property.GetColumnName();
        }

        /// <summary>
        /// Returns the metadata assocated to given column property  based on entity
        /// </summary>
        /// <param name="dbContext">the EfCoreContext object</param>
        /// <param name="type">The entity type</param>
        /// <param name="propertyName">The property name</param>
        /// <returns>The corresponding <see cref="ColumnMetadata"/> from the column metadata for a specific entity property.</returns>
        public static ColumnMetadata GetColumnMetadata(this DbContext dbContext, Type type, string propertyName)
        {
            IProperty property = GetColumnProperty(dbContext, type, propertyName);

            if (property == null) return null;

            // The column type is the store type set in the model, which may differ from the CLR
            // type when a converter is applied.
            return new ColumnMetadata(property.GetColumnName(), property.ClrType, property.GetProviderClrType(), property.GetColumnType());
        }

        /// <summary>
        /// Gets the corresponding <see cref="IProperty"/> given an entity type and a property name.
        /// </summary>
        /// <param name="dbContext">The current dbc context instance.</param>
        /// <param name="type">The corresponding entity type.</param>
        /// <param name="propertyName">The corresponding column name.</param>
        /// <returns>The corresponding <see cref="IProperty"/> for the requested column name.</returns>
        private static IProperty GetColumnProperty(this DbContext dbContext, Type type, string propertyName)
        {
            if (dbContext == null) throw Exceptions.ArgumentNull(nameof(dbContext));
            if (type == null) throw Exceptions.ArgumentNull(nameof(type));
            if (propertyName == null) throw Exceptions.ArgumentNull(nameof(propertyName));

            var entityType = dbContext.Model.FindEntityType(type);
            if (entityType == null)
            {
                throw Exceptions.NotSupported("Provided type is not mapped with an entity model.");
            }

            // FindProperty matches the CLR property name, not the column name.
            return entityType.FindProperty(propertyName);
        }

        /// <summary>
        /// Returns the entity typle' name
        /// </summary>
        /// <param name="dbContext">the EfCoreContext object</param>
        /// <param name="type">The entity type</param>
        /// <returns></returns>
        public static string GetTableName(this DbContext dbContext, Type type)
        {
            if (dbContext == null)
                throw new ArgumentNullException(nameof(dbContext));
            if (type == null)
                throw Exceptions.ArgumentNull(nameof(type));

            var entityType = dbContext.Model.FindEntityType(type);
            if (entityType == null)
            {
                throw Exceptions.NotSupported("Provided type is not mapped with an entity model.");
            }

            // GetTableName returns the bare name, which is used unquoted when SQL is built from
            // it.
            return entityType.GetTableName();
        }

        /// <summary>
        /// Returns the column name of the given property from given entity
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="dbContext">The entity context</param>
        /// <param name="propertyName">The property's name</param>
        /// <returns></returns>
        public static string GetColumnName<T>(this DbContext dbContext, string propertyName)
        {
            return dbContext.GetColumnName(typeof(T), propertyName);
        }

        /// <summary>
        /// Returns the id property from given entity
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="dbContext">The entity context</param>
        /// <returns></returns>
        public static string GetIdColumn<T>(this DbContext dbContext)
        {
            return dbContext.GetIdColumn(typeof(T));
        }

        /// <summary>
        /// Returns the table name by the entity object
        /// </summary>
        /// <typeparam name="T">The entity type</typeparam>
        /// <param name="dbContext">The entity context </param>
        /// <returns></returns>
        public static string GetTableName<T>(this DbContext dbContext) where T : class
        {
            return dbContext.GetTableName(typeof(T));
        }

        /// <summary>
        /// Deletes the corresponding objects based on provided list of id's
        /// </summary>
        /// <typeparam name="T">Object must be a domain entity</typeparam>
        /// <param name="dbContext"></param>
        /// <param name="ids">List of id's</param>
        /// <returns></returns>
        public static Task<int> DeleteByIdsAsync<T>(this DbContext dbContext, IEnumerable<Guid> ids, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (dbContext == null) throw Exceptions.ArgumentNull(nameof(dbContext));
            // A null id column, from a composite or missing key, makes the next call throw
            // ArgumentNullException.
            string tableIdColumn = dbContext.GetIdColumn<T>();
            // Deleting by the single primary key column mapped for T.
            return dbContext.DeleteByCustomKeyColumnAsync<T>(ids, tableIdColumn, cancellationToken);
        }

        /// <summary>
        /// Deletes the corresponding objects based on provided list of id's
        /// </summary>
        /// <typeparam name="T">Object must be a domain entity</typeparam>
        /// <param name="dbContext"></param>
        /// <param name="ids">List of id's</param>
        /// <param name="keyColumn">The key column</param>
        /// <returns></returns>
        public static Task<int> DeleteByCustomKeyColumnAsync<T>(this DbContext dbContext, IEnumerable<Guid> ids, string keyColumn, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (keyColumn == null) throw new ArgumentNullException(nameof(keyColumn));
            if (ids == null) throw Exceptions.ArgumentNull(nameof(ids));
            
            string table = dbContext.GetTableName<T>();
            // The key column is bracket-quoted with any closing bracket doubled, and the ids are
            // inlined as quoted strings; an empty id list yields "IN ()".
            string queryString = "DELETE FROM " + table + " WHERE [" + keyColumn.Replace("]", "]]") + "] IN (" + ids.ToDbDelimitedStringWrappedInQuotes() + ")";
            // This runs raw SQL, so tracked entities in the context are not updated or detached.
            return dbContext.Database.ExecuteSqlRawAsync(queryString, cancellationToken);
        }

        #endregion

        /// <summary>
        /// Delete database
        /// </summary>
        /// <param name="dbContext">The entity context</param>
        /// <returns>If the database was deleted or not</returns>
        public static Task<bool> DeleteDbAsync(this DbContext dbContext)
        {
            if (dbContext == null) throw Exceptions.ArgumentNull(nameof(dbContext));
            // EnsureDeletedAsync returns false if there was no database to delete.
            return dbContext.Database.EnsureDeletedAsync();
        }

        /// <summary>
        /// Executes a raw sql, and just retrieves the first value as scalar.
        /// </summary>
        /// <typeparam name="T">Generic object of scalar value, string convertible.</typeparam>
        /// <param name="dbContext">The dbcontext instance.</param>
        /// <param name="rawSql">The raw SQL.</param>
        /// <param name="defaultValue">The default value to use.</param>
        /// <param name="parameters">The parameters used by the raw sql.</param>
        public static async Task<T> ExecuteScalarOrDefaultAsync<T>(this DbContext dbContext, string rawSql, T defaultValue = default(T), params object[] parameters)
        {
            // A NULL result, or a value that cannot be converted, gives defaultValue instead of
            // throwing.
            return (await dbContext.ExecuteScalarAsync(rawSql, parameters).ConfigureAwait(false)).TryConvert(out T value) ? value : defaultValue;
        }

        /// <summary>
        /// Executes a raw sql, and just retrieves the first value as scalar.
        /// </summary>
        /// <param name="dbContext">The dbcontext instance.</param>
        /// <param name="rawSql">The raw SQL.</param>
        /// <param name="parameters">The parameters used by the raw sql.</param>
        public static async Task<object> ExecuteScalarAsync(this DbContext dbContext, string rawSql, params object[] parameters)
        {
            if (rawSql == null) throw Exceptions.ArgumentNull(nameof(rawSql));
            if (dbContext == null) throw Exceptions.ArgumentNull(nameof(dbContext));

            // The context's own connection is left open or closed as it was found, so the
            // context stays usable afterwards.
            var connection = dbContext.Database.GetDbConnection();
            using var command = connection.CreateCommand();
            command.CommandText = rawSql;
            if (parameters != null)
            {
                // Parameters must be DbParameter instances of the provider, for example from
                // CreateParameter.
                command.Parameters.AddRange(parameters);
            }

            // The context opens the connection only if it is not already open.
            await dbContext.Database.OpenConnectionAsync().ConfigureAwait(false);

            object rawValue;
            try
            {
                rawValue = await command.ExecuteScalarAsync().ConfigureAwait(false);
            }
            finally
            {
                dbContext.Database.CloseConnection();
            }

            // DBNull and an empty result are both turned into null.
            return rawValue == null || rawValue == DBNull.Value ? null : rawValue;
        }

        /// <summary>
        /// Allows creating a new parameter.
        /// </summary>
        /// <param name="dbCommand">The db command associated.</param>
        /// <param name="name">The corresponding name for the parameter.</param>
        /// <param name="value">The corresponding value for the parameter.</param>
        public static DbParameter CreateParameter(this DbCommand dbCommand, string name, object value)
        {
            if (dbCommand == null) throw new ArgumentNullException(nameof(dbCommand));
            if (name == null) throw new ArgumentNullException(nameof(name));

            var result = dbCommand.CreateParameter();
            result.ParameterName = name;
            // The value is set as given; a null value is not replaced by DBNull here.
            result.Value = value;

            return result;
        }

        /// <summary>
        /// Allows creating a new parameter.
        /// </summary>
        /// <param name="value">The corresponding value for the parameter.</param>
        /// <param name="name">The corresponding name for the parameter.</param>
        public static DbParameter CreateParameter(string name, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            // A null value becomes DBNull, since SQLite parameters need DBNull to bind SQL NULL.
            return new SqliteParameter(name, value ?? DBNull.Value);
        }

        #region Extensions methods for connections

        /// <summary>
        /// Executes a SQL sentence.
        /// </summary>
        /// <param name="dbConnection">The current db connection.</param>
        /// <param name="rawSql">The raw sql to execute using the connection.</param>
        /// <param name="parameters">The optional parameters for the raw sql.</param>
        /// <returns>The count of affected rows.</returns>
        public static int ExecuteCommand(this DbConnection dbConnection, string rawSql, params object[] parameters)
        {
            if (dbConnection == null) throw new ArgumentNullException(nameof(dbConnection));
            if (rawSql == null) throw new ArgumentNullException(nameof(rawSql));

            using DbCommand dbCommand = dbConnection.CreateCommand();
            dbCommand.CommandText = rawSql;
            // A null parameter array means none; the caller must open the connection first.
            if (parameters != null) dbCommand.Parameters.AddRange(parameters);
            return dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes a SQL sentence.
        /// </summary>
        /// <param name="dbConnection">The current db connection.</param>
        /// <param name="rawSql">The raw sql to execute using the connection.</param>
        /// <param name="cancellationToken">The optional cancellation token.</param>
        /// <returns>The count of affected rows.</returns>
        public static Task<int> ExecuteCommandAsync(this DbConnection dbConnection, string rawSql, CancellationToken cancellationToken = default) =>
            dbConnection.ExecuteCommandAsync(rawSql, null, cancellationToken);

        /// <summary>
        /// Executes a SQL sentence.
        /// </summary>
        /// <param name="dbConnection">The current db connection.</param>
        /// <param name="rawSql">The raw sql to execute using the connection.</param>
        /// <param name="parameters">The optional parameters for the raw sql.</param>
        /// <param name="cancellationToken">The optional cancellation token.</param>
        /// <returns>The count of affected rows.</returns>
        public static async Task<int> ExecuteCommandAsync(this DbConnection dbConnection, string rawSql, object[] parameters, CancellationToken cancellationToken = default)
        {
            if (dbConnection == null) throw new ArgumentNullException(nameof(dbConnection));
            if (rawSql == null) throw new ArgumentNullException(nameof(rawSql));

            using DbCommand dbCommand = dbConnection.CreateCommand();
            dbCommand.CommandText = rawSql;
            if (parameters != null) dbCommand.Parameters.AddRange(parameters);
            // The command is disposed after the await, once the statement has finished.
            return await dbCommand.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a SQL sentence and returns the corresponding scalar value.
        /// </summary>
        /// <param name="dbConnection">The current db connection.</param>
        /// <param name="rawSql">The raw sql to execute using the connection.</param>
        /// <param name="parameters">The optional parameters for the raw sql.</param>
        /// <returns>The resulting of a given scalar value.</returns>
        public static object ExecuteScalar(this DbConnection dbConnection, string rawSql, params object[] parameters)
        {
            if (dbConnection == null) throw new ArgumentNullException(nameof(dbConnection));
            if (rawSql == null) throw new ArgumentNullException(nameof(rawSql));

            using DbCommand dbCommand = dbConnection.CreateCommand();
            dbCommand.CommandText = rawSql;
            if (parameters != null) dbCommand.Parameters.AddRange(parameters);
            var result = dbCommand.ExecuteScalar();
            // DBNull becomes null; a query with no rows also yields null.
            return result == DBNull.Value ? null : result;
        }

        #endregion

        #region Attach database

        /// <summary>
        /// Allows attaching a database to the current db connection.
        /// </summary>
        /// <param name="dbConnection">The database connection where the attach proccess will take place.</param>
        /// <param name="filePath">The name of the database file to attach.</param>
        /// <param name="alias">The alias database name which will be used to avoid name conflicts on data.</param>
        public static void AttachDatabase(this DbConnection dbConnection, String filePath, string alias) 
        {
            if (dbConnection == null) throw new ArgumentNullException(nameof(dbConnection));
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            if (alias == null) throw new ArgumentNullException(nameof(alias));

            try
            {
                // The existence check runs first because ATTACH would otherwise create a new empty
                // database file.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException();
                }

                // The file path is bound as a parameter, but the alias is inlined into the SQL
                // text as given.
                string sql = FormattableString.Invariant($"ATTACH DATABASE $filePath AS {alias};");
                // Any failure, including a missing file, is swallowed, so callers cannot tell
                // whether the attach happened.
                dbConnection.ExecuteCommand(sql, CreateParameter("$filePath", filePath));
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Private extensions

        /// <summary>
        /// Appends a column name in a text based format.
        /// </summary>
        /// <param name="stringBuilder">A text builder which will be used to append the related content.</param>
        /// <param name="columnName">The column name to append in a text based format.</param>
        public static StringBuilder AppendColumnName(this StringBuilder stringBuilder, string columnName) =>
            stringBuilder.Append('[').Append(columnName).Append(']');

        /// <summary>
        /// Appends a unique id column name in a text based format.
        /// </summary>
        /// <param name="stringBuilder">A text builder which will be used to append the related content.</param>
        /// <param name="idBasedColumn">The unique id column name to append in a text based format.</param>
        public static StringBuilder AppendColumnName(this StringBuilder stringBuilder, Guid idBasedColumn) =>
            stringBuilder.Append('"').Append(idBasedColumn.ToDbString()).Append('"');

        #endregion
    }
}
