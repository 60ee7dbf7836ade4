/*
 * Mutable carrier of a participant project's name, description and type, passed where
 * IParticipantProjectProperties is expected, such as CreateProject or ModifyProject.
 */
namespace MELSALIO.Swf.Spm
{
    public class ParticipantProjectProperties : IParticipantProjectProperties
    {
        #region IParticipantProjectProperties

        public string Name { get; set; }

        public string Description { get; set; }

        public IParticipantProjectType ParticipantProjectType { get; set; }

        #endregion
    }
}
