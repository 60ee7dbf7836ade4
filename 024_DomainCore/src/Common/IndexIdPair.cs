using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Represents the index of screen in project file and its dispatcher objects/sub-sections indices.
    /// </summary>
    public class IndexIdPair
    {
        /// <summary>
        /// Gets or sets unique identifier of object.
        /// </summary>
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Gets or sets index of item.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Returns text representing of <see cref="IndexIdPair"/>.
        /// </summary>
        public override string ToString()
        {
            // Formats as, for example, "Id: <guid>, Index: 4".
            return $"Id: {UniqueId}, Index: {Index}";
        }
    }
}
