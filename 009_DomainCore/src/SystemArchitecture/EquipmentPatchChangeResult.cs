/*
 * Equipment change result built from store info with a null second base argument, plus a settable
 * rename record.
 */
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    internal class EquipmentPatchChangeResult : ChangeResult<Equipment>
    {
        public EquipmentPatchChangeResult(StoreInfo storeInfo)
            : base(storeInfo, null)
        {
        }

        public EquipmentRenameInfo EquipmentNameReplaceInfo { get; set; }
    }
}
