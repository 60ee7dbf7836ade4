using Domain.Core.Common;
using System;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Represents an entry, which can be a script block definition type or an connection.
    /// </summary>
    public class ScriptBlockIntelliSenseItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBlockIntelliSenseItem"/> class.
        /// </summary>
        /// <param name="definition">The block definition.</param>
        /// <param name="pointIndex">the index of <see cref="ConnectionPoint"/>.</param>
        /// <param name="partName">The part name of the connection point.</param>
        public ScriptBlockIntelliSenseItem(
            ScriptBlockDefinition definition,
            int pointIndex,
            string partName)
        {
            // Definition must not be null, because Type reads from it.
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            // Stored without a range check, unlike the indexes of ScriptBlockConnection.
            PointIndex = pointIndex;
            PartName = partName;
        }

        /// <summary>
        /// Gets the <see cref="ScriptBlockDefinition"/> info.
        /// </summary>
        public ScriptBlockDefinition Definition { get; }

        /// <summary>
        /// Gets the index of <see cref="ConnectionPoint"/>.
        /// </summary>
        public int PointIndex { get; }

        /// <summary>
        /// Gets the part name of the <see cref="ConnectionPoint"/>.
        /// </summary>
        public string PartName { get; }

        /// <summary>
        /// Gets the type of the <see cref="ScriptBlockDefinition"/>.
        /// </summary>
        public ScriptBlockType Type => Definition.Type;
    }
}
