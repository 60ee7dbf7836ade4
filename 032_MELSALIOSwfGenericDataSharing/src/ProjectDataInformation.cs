/*
 * Immutable pair of a data format name and the current participant project reference, both checked
 * on construction.
 */
using System;

namespace MELSALIO.Swf.GenericDataSharing
{
    public class ProjectDataInformation
    {

        public ProjectDataInformation(
            string dataFormatName,
            IParticipantProjectReference currentParticipantProjectReference)
        {
            // Whitespace-only names are rejected too, so "  " throws ArgumentException just as
            // null or "" does.
            if (String.IsNullOrWhiteSpace(dataFormatName))
                throw new ArgumentException(nameof(dataFormatName) + " cannot be null or empty string");
            this.DataFormatName = dataFormatName;
            this.CurrentParticipantProjectReference = currentParticipantProjectReference ?? throw new ArgumentNullException(nameof(currentParticipantProjectReference));
        }


        public string DataFormatName { get; }
        public IParticipantProjectReference CurrentParticipantProjectReference { get; }
    }
}
