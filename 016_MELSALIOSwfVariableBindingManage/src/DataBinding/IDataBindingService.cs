using System.Collections.Generic;

namespace MELSALIO.Swf.DataBinding
{
    /// <summary>
    /// Stores, checks and removes links. Every operation acts on the links stored in the project
    /// given by participantProjectReference; the optional participantProjectContext names the
    /// calling project when it differs.
    /// </summary>
    public interface IDataBindingService
    {
        /// <summary>
        /// The links stored under the given strategy name.
        /// </summary>
        IEnumerable<DataBinding> GetBindings(IParticipantProjectReference participantProjectReference, string bindingStrategyName,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns the stored link with the id the service gave it.
        /// </summary>
        DataBinding CreateBinding(IParticipantProjectReference participantProjectReference, DataBinding dataBinding);

        /// <summary>
        /// Checks each link stored under the strategy name and gives its result.
        /// </summary>
        IDictionary<DataBinding, ValidationResult> ValidateBindings(IParticipantProjectReference participantProjectReference, string bindingStrategyName);

        /// <summary>
        /// Brings an invalid link back in line with its source; reports success.
        /// </summary>
        bool ResolveBinding(IParticipantProjectReference participantProjectReference, DataBindingId dataBindingId);

        bool DeleteBinding(IParticipantProjectReference participantProjectReference, DataBindingId dataBindingId);
    }
}
