using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents root ScreensFolderInfo.
    /// </summary>
    public class ScreensFolderInfo
    {
        /// <summary>
        ///     Children in this Screens folder.
        /// </summary>
        public IList<UniqueObjectInfoBase> Children { get; internal set; }
    }
}
