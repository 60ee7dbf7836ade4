/*
 * Tests the project id value types and the references built from them. New ids must round-trip
 * through TryParse to an equal value, and an id of the wrong kind must be refused. References
 * compare their repository path ignoring case and their ids by value. ProjectDataInformation must
 * reject a blank name and a null reference.
 */
using System;
using MELSALIO.Swf;
using MELSALIO.Swf.GenericDataSharing;
using Xunit;

namespace MELSALIO.Swf.Tests
{
    public class ProjectIdTests
    {
        [Fact]
        public void NewIdsParseBackAndBadInputIsRefused()
        {
            var system = SystemProjectId.NewId();
            // Parsing an id's own Value gives back an equal id, and the == operator agrees with
            // Equals.
            Assert.True(SystemProjectId.TryParse(system.Value, out var parsedSystem));
            Assert.Equal(system, parsedSystem);
            Assert.True(system == parsedSystem);

            var participant = ParticipantProjectId.NewId();
            Assert.True(ParticipantProjectId.TryParse(participant.Value, out var parsedParticipant));
            Assert.Equal(participant, parsedParticipant);
            // Two NewId calls give different ids.
            Assert.NotEqual(participant, ParticipantProjectId.NewId());

            // A system id is not a participant id, and neither is a bare GUID.
            Assert.False(ParticipantProjectId.TryParse(system.Value, out var refused));
            // A failed parse leaves the out value null.
            Assert.Null(refused);
            Assert.False(SystemProjectId.TryParse(Guid.NewGuid().ToString(), out _));
            // The constructor checks the form of its value and throws ArgumentOutOfRangeException
            // instead of storing a malformed id.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SystemProjectId("x.syspro"));
        }

        [Fact]
        public void ReferencesCompareRepositoryIgnoringCaseAndIdsByValue()
        {
            var id = SystemProjectId.NewId();
            var a = new SystemProjectReference(new Repository(@"\\Server\Repo"), id, "base1");
            // b differs from a only in the case of its repository path, in an id rebuilt from the
            // same Value, and in its base name, yet the two are equal with equal hash codes, so
            // the base name takes no part in equality.
            var b = new SystemProjectReference(new Repository(@"\\server\repo"), new SystemProjectId(id.Value), "base2");
            var other = new SystemProjectReference(new Repository(@"\\server\other"), id, "base1");

            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(other));

            var participantId = ParticipantProjectId.NewId();
            var participant = new ParticipantProjectReference(a, participantId);
            Assert.True(participant.Equals(new ParticipantProjectReference(b, participantId)));
            // Passing the reference's own participant id as the external id is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new ExternalParticipantProjectReference(participant, participantId));
        }

        [Fact]
        public void ProjectDataInformationNeedsNameAndReference()
        {
            var reference = new ParticipantProjectReference(
                new SystemProjectReference(new Repository("repo"), SystemProjectId.NewId(), "base"), ParticipantProjectId.NewId());

            Assert.Equal("Format", new ProjectDataInformation("Format", reference).DataFormatName);
            Assert.Throws<ArgumentException>(() => new ProjectDataInformation("  ", reference));
            Assert.Throws<ArgumentNullException>(() => new ProjectDataInformation("Format", null));
        }
    }
}
