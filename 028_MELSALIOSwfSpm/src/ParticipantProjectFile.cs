/*
 * Holds one file of a participant project: the owning project's reference, a relative path, and
 * whether the file is shared. All members are settable. The constructors let callers start empty,
 * copy from properties, or pass the values directly.
 */
namespace MELSALIO.Swf.Spm
{
    public class ParticipantProjectFile : IParticipantProjectFile
    {
        public ParticipantProjectFile()
        {
        }

        public ParticipantProjectFile(IParticipantProjectReference participantProjectReference, IParticipantProjectFileProperties participantProjectFileProperties)
        {
            ParticipantProjectReference = participantProjectReference;
            RelativePath = participantProjectFileProperties?.RelativePath;
            // With a null properties argument the path is null and ?? false turns the missing flag
            // into IsShared false.
            IsShared = participantProjectFileProperties?.IsShared ?? false;
        }

        public ParticipantProjectFile(IParticipantProjectReference participantProjectReference, string relativePath, bool isShared)
        {
            ParticipantProjectReference = participantProjectReference;
            RelativePath = relativePath;
            IsShared = isShared;
        }

        #region IParticipantProjectFile

        public IParticipantProjectReference ParticipantProjectReference { get; set; }

        public string RelativePath { get; set; }

        public bool IsShared { get; set; }

        #endregion
    }
}
