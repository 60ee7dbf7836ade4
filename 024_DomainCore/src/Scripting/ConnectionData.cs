using System;

#nullable enable

namespace Domain.Core.Scripting
{
    /// <summary>
    /// An immutable class that represents connection data for two <see cref="ScriptBlock"/>s.
    /// </summary>
    public class ConnectionData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionData"/> class.
        /// </summary>
        /// <param name="block1PointIndex">The <see cref="ConnectionPoint"/> index of the first block.</param>
        /// <param name="block2PointIndex">The <see cref="ConnectionPoint"/> index of the second block.</param>
        /// <param name="block1PartName">The part name of the first block.</param>
        /// <param name="block2PartName">The part name of the second block.</param>
        public ConnectionData(int block1PointIndex, int block2PointIndex, string? block1PartName, string? block2PartName)
        {
            // Both indexes must be zero or more, which is also what ScriptBlockConnection
            // requires.
            if (block1PointIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(block1PointIndex));
            }

            if (block2PointIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(block2PointIndex));
            }

            Block1PointIndex = block1PointIndex;
            Block2PointIndex = block2PointIndex;
            Block1PartName = block1PartName;
            Block2PartName = block2PartName;
        }

        /// <summary>
        /// Gets the part name of the first block to be connected.
        /// </summary>
        public string? Block1PartName { get; }

        /// <summary>
        /// Gets the part name of the second block to be connected.
        /// </summary>
        public string? Block2PartName { get; }

        /// <summary>
        /// Gets the <see cref="ConnectionPoint"/> index of the first block.
        /// </summary>
        public int Block1PointIndex { get; }

        /// <summary>
        /// Gets the <see cref="ConnectionPoint"/> index of the second block.
        /// </summary>
        public int Block2PointIndex { get; }

        /// <summary>
        /// Returns first block's connection.
        /// </summary>
        /// <param name="targetElementId">The element id referenced by this connection.</param>
        /// <returns>Returns first block's connection.</returns>
        public ScriptBlockConnection ToBlock1Connection(Guid targetElementId) =>
            new ScriptBlockConnection(
                targetElementId,
                Block1PointIndex,
                Block2PointIndex,
                Block1PartName,
                Block2PartName);

        /// <summary>
        /// Returns second block's connection.
        /// </summary>
        /// <param name="sourceElementId">The element id referenced by this connection.</param>
        /// <returns>Returns second block's connection.</returns>
        public ScriptBlockConnection ToBlock2Connection(Guid sourceElementId) =>
            new ScriptBlockConnection(
                sourceElementId,
                Block2PointIndex,
                Block1PointIndex,
                Block2PartName,
                Block1PartName);
    }
}
