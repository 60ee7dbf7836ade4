namespace Domain.Core.Common
{
    /// <summary>
    /// Kind of database a store keeps its data in.
    /// </summary>
    public enum Storage
    {
        /// <summary>
        /// The project's own SQLite database files (the default).
        /// </summary>
        Sqlite,

        /// <summary>
        /// A SQL database that is read table by table, without the views.
        /// </summary>
        Sql
    }
}
