/*
 * Identifies a system project by repository and id, together with a working copy base path.
 * Equality and hashing use only the repository connection string, compared case-insensitively, and
 * the id, so the path can change without altering either.
 */
using System;

namespace MELSALIO.Swf
{
    public interface ValreDexProjectReference : IEquatable<ValreDexProjectReference>
    {
        /// <summary> All properties are get only, cannot update. </summary>
        IRepository Repository { get; }

        /// <summary> All SystemProjectInWorkspace have different Repo+ID - can not update. </summary>
        SystemProjectId Id { get; }

        string WorkingCopyBasePath { get; }
    }



    public class SystemProjectReference : ValreDexProjectReference, IEquatable<ValreDexProjectReference>
    {
        public SystemProjectReference(IRepository repository, SystemProjectId id, string workingCopyBasePath)
        {
            Repository = repository;
            Id = id;
            WorkingCopyBasePath = workingCopyBasePath;
        }

        public SystemProjectReference(ValreDexProjectReference systemProjectReference, string workingCopyBasePath)
        {
            // A null source yields null Repository and Id; the typed Equals then returns false for
            // this instance, even when compared with itself.
            Repository = systemProjectReference?.Repository;
            Id = systemProjectReference?.Id;
            WorkingCopyBasePath = workingCopyBasePath;
        }

        public IRepository Repository { get; }

        public SystemProjectId Id { get; }

        public string WorkingCopyBasePath { get; set; } 

        /// <summary> equals if same Repository and Id. </summary>
        public bool Equals(ValreDexProjectReference other)
        {
            if ((other == null) || (Id == null))
            {
                return false;
            }

            // string.Equals treats two null connection strings as equal, so references without
            // repositories match on id alone; "Repo" and "repo" also match.
            var isRepositoryEqual = string.Equals(Repository?.ConnectionInfo, other.Repository?.ConnectionInfo, StringComparison.OrdinalIgnoreCase);
            var isIdEqual = Id.Equals(other.Id);

            var isSystemProjectInWorkspaceEqual = (isRepositoryEqual && isIdEqual);

            return isSystemProjectInWorkspaceEqual;
        }

        /// <summary> equals if same Repository and Id. </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            var isEqual = Equals((ValreDexProjectReference)obj);
            return isEqual;
        }


        public override int GetHashCode()
        {
            unchecked
            {
                // StringComparer.OrdinalIgnoreCase gives equal hashes for strings differing only
                // in case, keeping the hash consistent with the case-insensitive comparison in
                // Equals.
                return ((Id != null ? Id.GetHashCode() : 0) * 397) ^ (Repository?.ConnectionInfo != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Repository.ConnectionInfo) : 0);
            }
        }
    }
}
