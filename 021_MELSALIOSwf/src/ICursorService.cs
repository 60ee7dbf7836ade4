/*
 * Contract for starting and stopping a cursor shown during an operation.
 */
namespace MELSALIO.Swf
{
    public interface ICursorService
    {
        void StartOperationCursor();

        void StopOperationCusor();
    }
}
