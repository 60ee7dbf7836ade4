/*
 * Extends the project description with a source participant project reference, keeping the current
 * reference and format name from the base.
 */
using System;

namespace MELSALIO.Swf.GenericDataSharing
{
    public class SystemDataInformation : ProjectDataInformation
    {

        public SystemDataInformation(
            string dataFormatName,
            IParticipantProjectReference sourceParticipantProjectReference,
            IParticipantProjectReference currentParticipantProjectReference)
            :base(dataFormatName, currentParticipantProjectReference)
        {
            if (string.IsNullOrWhiteSpace(dataFormatName))
                throw new ArgumentException(nameof(dataFormatName) + " cannot be an empty string");
            // The base constructor checks its arguments first, so a blank format name is reported
            // before a null source reference raises ArgumentNullException.
            this.SourceParticipantProjectReference = sourceParticipantProjectReference ?? throw new ArgumentNullException(nameof(sourceParticipantProjectReference));
        }

        public IParticipantProjectReference SourceParticipantProjectReference { get; }
    }
}
