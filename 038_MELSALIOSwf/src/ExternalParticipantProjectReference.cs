/*
 * Models a participant project reference that also names a second, external participant project,
 * whose id must differ from its own. Both constructors end in the base constructor, which runs
 * first and rejects a null system reference or id before the external id is checked. Equality and
 * hashing extend the base versions with the external id, so two instances match only when system
 * reference, id and external id all match.
 */
using System;

namespace MELSALIO.Swf
{

    public interface IExternalParticipantProjectReference : IParticipantProjectReferenceBase, IEquatable<IExternalParticipantProjectReference>
    {
        ParticipantProjectId ExternalId { get; }
    }


    public class ExternalParticipantProjectReference :
        ParticipantProjectReferenceBase, IExternalParticipantProjectReference
    {
        public ExternalParticipantProjectReference(ValreDexProjectReference systemProjectReference, ParticipantProjectId currentProjectId, ParticipantProjectId externalProjectId)
            : base(systemProjectReference, currentProjectId)
        {
            if (externalProjectId == null)
            {
                throw new ArgumentNullException(nameof(externalProjectId));
            }
            if (externalProjectId.Equals(currentProjectId))
            {
                throw new ArgumentException($" {nameof(currentProjectId)} {nameof(externalProjectId)}: ExternalID can not be the same as the Project ID");
            }

            ExternalId = externalProjectId;
        }

        
        /// <summary>
        /// Null-conditional access passes nulls on when currentProjectReference is null, so the
        /// base constructor throws ArgumentNullException for systemProjectReference.
        /// </summary>
        public ExternalParticipantProjectReference(IParticipantProjectReference currentProjectReference, ParticipantProjectId externalProjectId)
            : this(currentProjectReference?.SystemProjectReference, currentProjectReference?.Id, externalProjectId)
        {
            
            
        }
        
        public ParticipantProjectId ExternalId { get; }

        public bool Equals(IExternalParticipantProjectReference other)
        {
            // base.Equals returns false for a null other, so other.ExternalId is never read in
            // that case.
            return base.Equals(other) && ExternalId != null && ExternalId.Equals(other.ExternalId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            var isEqual = Equals((IExternalParticipantProjectReference) obj);
            return isEqual;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (ExternalId != null ? ExternalId.GetHashCode() : 0);
            }
        }
    }
}
