/*
 * Exception type, derived from ToolCollaborationException, with only a parameterless constructor.
 */
namespace MELSALIO.Swf.Common
{
    public class SystemLocationNotPresentException : ToolCollaborationException
    {
        public SystemLocationNotPresentException()
        { }
    }
}
