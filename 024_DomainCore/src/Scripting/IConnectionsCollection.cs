using System.Collections.Generic;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Connections are keyed by point index and property name; adding and removing directly is
    /// internal to the assembly.
    /// </summary>
    public interface IConnectionsCollection : IReadOnlyList<ScriptBlockConnection>
    {
        /// <summary>
        /// Check with HasConnection first to avoid adding to an occupied point.
        /// </summary>
        bool HasConnection(int pointIndex, string propertyName);

        ScriptBlockConnection GetByPointIndex(int pointIndex, string propertyName);

        internal void Add(ScriptBlockConnection connection);

        internal bool RemoveByPointIndex(int pointIndex, string propertyName);

        /// <summary>
        /// If the point is already occupied by connection, no action will take place.
        /// </summary>
        bool TryAdd(ScriptBlockConnection item);
    }
}
