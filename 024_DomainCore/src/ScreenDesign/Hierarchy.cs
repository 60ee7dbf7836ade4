using System;
using System.Collections.Generic;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents UniqueObject hierarchy information.
    /// </summary>
    public class Hierarchy
    {
        /// <summary>
        ///     Id of the UniqueObject.
        /// </summary>
        public Guid ObjectId { get; set; }

        /// <summary>
        ///     List of children objects under the UniqueObject.
        /// </summary>
        public IList<Hierarchy> Children { get; set; }
    }
}
