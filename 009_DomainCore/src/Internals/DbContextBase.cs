using Microsoft.EntityFrameworkCore;
using Domain.Core.Common;
using System;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using System.Data;
using Bellero.Shared;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Base EF core context object, which provides basic configuration operations. 
    /// </summary>
    internal class DbContextBase : DbContext
    {
        #region Public methods

        /// <summary>
        /// Delete the database file if exist.
        /// </summary>
        /// <param name="dbPath">The full path to the db file</param>
        public static async Task DeleteDbAsync(string dbPath)
        {
            await Task.Delay(0).ConfigureAwait(false);
            // A missing file is not an error; the call simply does nothing.
            if (!File.Exists(dbPath)) return;

            // Collecting twice around waiting for finalizers releases pooled or unreferenced
            // SQLite handles that would otherwise keep the file locked and make the delete fail.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            File.Delete(dbPath);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the database connection to use for the ef core context.
        /// </summary>
        /// <returns>a <see cref="DbConnection"/> object.</returns>
        public virtual DbConnection GetConnection() => new SqliteConnection(GetConnectionString());

        /// <inheritdoc />
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The context creates and owns its own connection so it can subscribe to state changes
            // before EF Core opens it.
            DbConnection connection = GetConnection();
            connection.StateChange += OnConnectionStateChange;

            // Passing a connection object, rather than a string, makes EF Core use this instance
            // and raise its StateChange events.
            optionsBuilder.UseSqlite(connection);

            /// Enable adding custom functions by using ef core.
            optionsBuilder.UseCustomFunctions();

            /// Call the method class to ensure that all configurations set in this context can be used.
            base.OnConfiguring(optionsBuilder);
        }

        /// <summary>
        /// Gets the connection string of the ef context.
        /// </summary>
        /// <returns>A string representing the connection string for sqlite db.</returns>
        protected virtual string GetConnectionString() => "Data Source=" + DbFullPath + ";foreign keys=True;";

        /// <summary>
        /// Gets if connection optimization will be managed by this context or not.
        /// </summary>
        protected virtual bool Optimize => true;

        /// <summary>
        /// Initialize the related db.
        /// </summary>
        protected virtual void InitializeDb()
        {
            // Runs on every open, but OnDbCreated fires only when the schema was actually created
            // by this call.
            if (Database.EnsureCreated())
            {
                OnDbCreated();
            }
        }

        /// <summary>
        /// Method which will be executed just when the db is created.
        /// </summary>
        protected virtual void OnDbCreated() { }

        #endregion

        #region Private methods    
        /// <summary>
        /// Method meant to be raised when the connection state changes.
        /// </summary>
        /// <param name="sender">The instance which raised the event.</param>
        /// <param name="e">The event related arguments.</param>
        private void OnConnectionStateChange(object sender, StateChangeEventArgs e)
        {
            // The store session is released on close or break so a later open starts a new
            // session.
            if(StoreInfo != null && (e.CurrentState == ConnectionState.Closed || e.CurrentState == ConnectionState.Broken))
            {
                DbFunctionsExtensions.ResetCurrentStore(_sessionId);
            }

            // Everything below needs an open connection; other states such as Connecting are
            // ignored.
            if (e.CurrentState != ConnectionState.Open) return;

            /// Store and its scope session is usually isolated for each connection object.
            if (StoreInfo != null)
            {
                // The session id is kept so the matching reset can be made when this connection
                // closes.
                _sessionId = StoreInfo.SetCurrentStore();
            }

            /// Connection is opened and the related functions can be registered.
            var sqlConnection = (SqliteConnection)sender;

            /// For security reasons Extensions shall not be enabled and managed by native code.
            sqlConnection.EnableExtensions(false);

            /// Allows registering the custom functions for the connection.
            DbFunctionsExtensions.RegisterFunctions(sqlConnection);

            /// Initialize the related db
            InitializeDb();
            if (Optimize)
            {
                /// Allow setting "pragmas" for the connection.
                SetPragmas(sqlConnection);
            }

            /// Allow connection type to invoke some special actions.
            OnConnectionOpen(sqlConnection);
        }

        /// <summary>
        /// Sets the required optomizations for the connection.
        /// </summary>
        /// <see cref="https://www.sqlite.org/pragma.html#pragma_optimize"/>
        private static void SetPragmas(SqliteConnection connection)
        {
            // WAL journal mode persists in the database file, while the other settings apply only
            // to this connection.
            using var command = connection.CreateCommand();
            command.CommandText = "pragma journal_mode = WAL;" +
            "\npragma synchronous = normal;" +
            "\npragma temp_store = memory;" +
            "\npragma mmap_size = 30000000000;";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Method meant to be raised when the connection is opened.
        /// </summary>
        /// <param name="dbConnection">The connection related to the event.</param>
        protected virtual void OnConnectionOpen(DbConnection dbConnection)
        {
        }



        #endregion
        #region Public Methods

        /// <summary>
        /// Removes the related ef core hooks
        /// </summary>
        public override void Dispose()
        {
            // The handler is removed before disposal so a later state change does not call into a
            // disposed context.
            RemoveHooks();

            /// Call the method class in order to dispose the corresponding resource.
            base.Dispose();
        }

        /// <summary>
        /// Removes the related hooks
        /// </summary>
        private void RemoveHooks()
        {
            // GetDbConnection returns the same connection created in OnConfiguring, so this
            // detaches the handler added there.
            Database.GetDbConnection().StateChange -= OnConnectionStateChange;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current store info. 
        /// Store info represents a class which omits common metadata and common properties related to db context tables.
        /// </summary>
        public StoreInfo StoreInfo { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Represents an unique reference id for the current store session.
        /// </summary>
        private int _sessionId = -1;

        #endregion

        #region Ctors

        /// <summary>
        /// Constructor of the context helper.
        /// </summary>
        /// <param name="dbFullPath">The full path db path.</param>
        public DbContextBase(string dbFullPath)
        {
            // Null and empty paths are rejected before any connection string is built.
            if (String.IsNullOrEmpty(dbFullPath))
                throw Exceptions.ArgumentCannotBeEmpty(nameof(dbFullPath));
            DbFullPath = dbFullPath;
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets the related db full path.
        /// </summary>
        protected string DbFullPath { get; }

        #endregion
    }
}
