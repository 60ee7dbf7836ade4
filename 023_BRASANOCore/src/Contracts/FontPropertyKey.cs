using System;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides keys for Font properties.
    /// </summary>
    public static class FontPropertyKey
    {
        /// <summary>
        /// The Font indexer and the Font dictionary constructor read these keys.
        /// </summary>
        public const string Attribute = "Attribute";
        public const string Size = "Size";
        public const string Type = "Type";
        public const string Vertical = "Vertical";
    }
}
