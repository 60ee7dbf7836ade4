/*
 * Pairs a communication strategy with a selection flag for display and choice.
 */
namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using MELSALIO.Swf.TopologyManagement;

    public class CommunicationStrategyModel
    {
        public CommunicationStrategy CommunicationStrategy { get; set; }

        public bool IsSelected { get; set; }
    }
}
