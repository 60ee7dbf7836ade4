/*
 * Defines participant project references: an abstract base holding a non-null system project
 * reference and participant project id, and a subclass adding only an obsolete settable path. The
 * base compares id and system reference; Equals(object) also requires the same runtime type, and
 * the hash mixes the same two members.
 */
using System;

namespace MELSALIO.Swf
{

    /// <summary> All properties are get only, cannot update. </summary>
    public interface IParticipantProjectReference: IParticipantProjectReferenceBase, IEquatable<IParticipantProjectReference>
    {
        [Obsolete("Do not use, will be removed. Do not confuse with ValreDexProjectReference.WorkingCopyBasePath property.")]
        string WorkingCopyRelativePath { get; }
    }


    public class ParticipantProjectReference :
        ParticipantProjectReferenceBase, IParticipantProjectReference
    {
        public ParticipantProjectReference(ValreDexProjectReference systemProjectReference, ParticipantProjectId id) : base(systemProjectReference,id)
        {
                   
        }


        [Obsolete("Do not use, will be removed. Do not confuse with ValreDexProjectReference.WorkingCopyBasePath property.")]
        public string WorkingCopyRelativePath { get; set; }

        /// <summary>
        /// Delegates to the base comparison, so WorkingCopyRelativePath takes no part in equality.
        /// </summary>
        public bool Equals(IParticipantProjectReference other)
        {
            return base.Equals(other);
        }
    }

    
    /// <summary> All properties are get only, cannot update. </summary>
    public interface IParticipantProjectReferenceBase 
    {
        ValreDexProjectReference SystemProjectReference { get; } 
        
        ParticipantProjectId Id { get; } 
    }

    public abstract class ParticipantProjectReferenceBase : IParticipantProjectReferenceBase, IEquatable<IParticipantProjectReferenceBase>
    {
        protected ParticipantProjectReferenceBase(ValreDexProjectReference systemProjectReference, ParticipantProjectId id)
        {
            // These get-only members are set only here, so the null tests on them in Equals and
            // GetHashCode never fire for a constructed instance.
            SystemProjectReference = systemProjectReference ?? throw new ArgumentNullException(nameof(systemProjectReference));
            Id = id ?? throw new ArgumentNullException(nameof(id));
        }
        public ValreDexProjectReference SystemProjectReference { get; }
        public ParticipantProjectId Id { get; }


        public bool Equals(IParticipantProjectReferenceBase other)
        {
            if (SystemProjectReference == null || Id == null || other == null) return false;
            // When the system reference is a SystemProjectReference, its equality ignores
            // WorkingCopyBasePath, so references from different working copies of one repository
            // project compare equal.
            var isEqual = Id.Equals(other.Id) && SystemProjectReference.Equals(other.SystemProjectReference);
            return isEqual;

        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The typed overload ignores runtime type; this test keeps a
            // ParticipantProjectReference from equalling an ExternalParticipantProjectReference
            // through object equality.
            if (obj.GetType() != GetType()) return false;
            var isEqual = Equals((IParticipantProjectReferenceBase)obj);
            return isEqual;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((SystemProjectReference != null ? SystemProjectReference.GetHashCode() : 0) * 397) ^ (Id != null ? Id.GetHashCode() : 0);
            }
        }
    }

}
