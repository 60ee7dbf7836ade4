/*
 * Groups a utilities object with topology-management and variable-management services behind
 * get-only members; nullable annotations are disabled, so these references declare no null
 * contract.
 */
#nullable disable

using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableManagement;

namespace MELSALIO.Swf.DataExchangeBrick
{
    public interface IDataExchangeService
    {
        IDataExchangeUtilities Utilities { get; }

        ITopologyManagementService TopologyService { get; }

        IVariableManagementService VariableService { get; }
    }


}
