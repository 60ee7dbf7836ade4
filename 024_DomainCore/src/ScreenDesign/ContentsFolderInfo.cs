using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents root Contents folder.
    /// </summary>
    public class ContentsFolderInfo
    {
        /// <summary>
        ///     Children in this Contents folder.
        /// </summary>
        public IList<UniqueObjectInfoBase> Children { get; internal set; }
    }
}
