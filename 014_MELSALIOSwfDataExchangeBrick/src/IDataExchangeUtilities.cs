using MELSALIO.Swf.VariableManagement;

namespace MELSALIO.Swf.DataExchangeBrick
{
    /// <summary>
    /// Helpers of the data exchange brick that work across participant projects.
    /// </summary>
    public interface IDataExchangeUtilities
    {
        /// <summary>
        /// Copies the type with the given id, and the types it is made of, from the source project into the
        /// target project's group; returns the id of the copy.
        /// </summary>
        BaseTypeId CloneTypeRecursively(IParticipantProjectReference targetProjectReference, GroupId targetGroupId, ParticipantProjectId sourceProjectId, BaseTypeId sourceTypeId);
    }
}
