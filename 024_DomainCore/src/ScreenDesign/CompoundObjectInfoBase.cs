using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a simplified object that represents a CompoundObject
    /// </summary>
    public class CompoundObjectInfoBase : InfoBase
    {
        /// <summary>
        ///     Indicates whether the CompoundObject is part of the Application and will be overwritten during an Application upgrade.
        /// </summary>
        public bool IsApplicationShipped { get; internal set; }

        /// <summary>
        ///     Store type where CompoundObject is stored.
        /// </summary>
        public StoreType StoreType { get; internal set; }
    }
}
