using System;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Represents a request for getting properties and connection to connect for a block specified.
    /// </summary>
    public class ScriptBlockCompletionRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBlockCompletionRequest"/> class.
        /// </summary>
        /// <param name="source">The block to connect.</param>
        /// <param name="pointIndex">the index of <see cref="ConnectionPoint"/>.</param>
        /// <param name="partName">The part name of the property.</param>
        public ScriptBlockCompletionRequest(ScriptBlock source, int pointIndex, string partName)
        {
            // Source must not be null; a null part name is allowed.
            Source = source ?? throw new ArgumentNullException(nameof(source));
            // The point index is kept as given; it is not range-checked here.
            PointIndex = pointIndex;
            PartName = partName;
        }

        /// <summary>
        /// Gets the block to connect.
        /// </summary>
        public ScriptBlock Source { get; }

        /// <summary>
        /// Gets the index of <see cref="ConnectionPoint"/>.
        /// </summary>
        public int PointIndex { get; }

        /// <summary>
        /// Gets the part name of the property.
        /// </summary>
        public string PartName { get; }
    }
}
