using System;

namespace Domain.Core.Common
{
		[Serializable]
    public sealed class StoreInfo
    {
        public Guid StoreId { get; set; }

        public StoreType StoreType { get; set; }

        /// <summary>
        /// Where the store keeps its data; stores on the default Sqlite files read through their
        /// views, Sql stores read their tables directly.
        /// </summary>
        public Storage Storage { get; set; }

        /// <summary>
        /// Value comparison that returns true for two nulls or the same instance, and false when
        /// only one side is null.
        /// </summary>
        public static bool Equals(StoreInfo? storeInfo1, StoreInfo? storeInfo2)
        {
            if (storeInfo1 == storeInfo2)
            {
                return true;
            }

            if (storeInfo1 is null || storeInfo2 is null)
            {
                return false;
            }

            return storeInfo1.StoreId == storeInfo2.StoreId && storeInfo1.StoreType == storeInfo2.StoreType;
        }
    }
}
