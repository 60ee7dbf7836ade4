/*
 * Bundles a system project reference, a participant project reference and an operation kind into
 * one read-only record. The constructor stores them without null checks and without testing that
 * the participant reference belongs to the given system project.
 */
namespace MELSALIO.Swf
{
    public interface IToolOperation
    {
        ValreDexProjectReference SystemProjectReference { get;  }
        IParticipantProjectReference ParticipantProjectReference { get; }
        OperationKind OperationKind { get; }
    }

    public class ToolOperation : IToolOperation
    {
        public ValreDexProjectReference SystemProjectReference { get;  }
        public IParticipantProjectReference ParticipantProjectReference { get; }
        public OperationKind OperationKind { get; }

        public ToolOperation(ValreDexProjectReference systemProjectReference, IParticipantProjectReference participantProjectReference, OperationKind operationKind)
        {
            SystemProjectReference = systemProjectReference;
            ParticipantProjectReference = participantProjectReference;
            OperationKind = operationKind;
        }
    }
}
