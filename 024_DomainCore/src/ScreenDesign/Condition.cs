using System.Collections.Generic;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Condition of of an object property
    /// </summary>
    public class Condition
    {
        /// <summary>
        ///     Gets or sets the object name.
        /// </summary>
        public IList<string>? Object { get; set; }

        /// <summary>
        ///     Gets or sets the object property.
        /// </summary>
        public IList<string>? Property { get; set; }
    }
}
