using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Name and type pair used by MasterScreen's system expressions.
    /// </summary>
    internal class Expression
    {
        /// <summary>
        /// Gets or sets the object name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the object type.
        /// </summary>
        public string? Type { get; set; }
    }
}
