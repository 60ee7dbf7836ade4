/*
 * Holds a participant project file's relative path and shared flag, both freely settable on the
 * class.
 */
namespace MELSALIO.Swf
{
    public interface IParticipantProjectFileProperties
    {
        string RelativePath { get; }
        bool IsShared { get; }
    }

    public class ParticipantProjectFileProperties : IParticipantProjectFileProperties
    {
        public string RelativePath { get; set; }
        public bool IsShared { get; set; }
    }
}
