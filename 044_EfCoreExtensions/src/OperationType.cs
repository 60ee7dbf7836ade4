namespace EfCore.Extensions
{
    /// <summary>
    /// The statement a bulk operation runs for each entity.
    /// </summary>
    internal enum OperationType
    {
        Insert,
        InsertOrUpdate,
        Update
    }
}
