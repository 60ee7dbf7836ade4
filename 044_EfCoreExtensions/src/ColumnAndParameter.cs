using System.Data.Common;

namespace EfCore.Extensions
{
    /// <summary>
    /// A table column and the command parameter that carries its value; Parameter is null for a
    /// column the command does not write or match by.
    /// </summary>
    internal class ColumnAndParameter
    {
        public ColumnAndParameter(string columnName, DbParameter? parameter)
        {
            ColumnName = columnName;
            Parameter = parameter;
        }

        public string ColumnName { get; }
        public DbParameter? Parameter { get; }
    }
}
