using System.Collections.Generic;
using System.Data.Common;

namespace EfCore.Extensions
{
    /// <summary>
    /// A prepared bulk command and, for each property of the entity, its column and parameter.
    /// </summary>
    internal class CommandInfo
    {
        public CommandInfo(DbCommand command, IDictionary<string, ColumnAndParameter> propertyColumnMap)
        {
            Command = command;
            PropertyColumnMap = propertyColumnMap;
        }

        public DbCommand Command { get; }
        public IDictionary<string, ColumnAndParameter> PropertyColumnMap { get; }
    }
}
