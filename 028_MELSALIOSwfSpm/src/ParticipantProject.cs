/*
 * Holds a participant project as a reference that is fixed at construction plus a settable type,
 * name and description. One constructor sets only the type. The other copies all three properties
 * from any IParticipantProjectProperties.
 */
namespace MELSALIO.Swf.Spm
{
    public class ParticipantProject : IParticipantProject
    {
        /// <summary>
        /// Name and Description stay null with this constructor.
        /// </summary>
        public ParticipantProject(IParticipantProjectReference participantProjectReference, IParticipantProjectType participantProjectType)
        {
            ParticipantProjectReference = participantProjectReference;

            ParticipantProjectType = participantProjectType;
        }

        public ParticipantProject(IParticipantProjectReference participantProjectReference, IParticipantProjectProperties participantProjectProperties)
        {
            ParticipantProjectReference = participantProjectReference;

            // The null-conditional reads let a null properties argument produce a project with
            // only the reference set, and type, name and description left null.
            ParticipantProjectType = participantProjectProperties?.ParticipantProjectType;
            Name = participantProjectProperties?.Name;
            Description = participantProjectProperties?.Description;
        }

        #region IParticipantProject

        /// <summary>
        /// Get-only, so the reference cannot change after construction while the properties stay
        /// settable.
        /// </summary>
        public IParticipantProjectReference ParticipantProjectReference { get; }

        #endregion

        #region IParticipantProjectProperties

        public IParticipantProjectType ParticipantProjectType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
