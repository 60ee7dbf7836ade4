/*
 * Describes a participant project type whose identity is its ToolId alone. Equality compares
 * ToolId ordinally and ignores Name and ProjectFileExtensions, and the hash code uses the same
 * key, so equal types hash alike.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.Swf.Spm
{
    public class ParticipantProjectType : IParticipantProjectType
    {
        public ParticipantProjectType(string toolId, string name, IEnumerable<string> projectFileExtensions)
        {
            ToolId = toolId;
            Name = name;
            ProjectFileExtensions = projectFileExtensions;
        }

        #region IParticipantProjectType

        public string ToolId { get; set; }

        public string Name { get; set; }

        public IEnumerable<string> ProjectFileExtensions { get; set; }

        #endregion

        #region IEquatable

        public bool Equals(IParticipantProjectType other)
        {
            // Ordinal comparison is case-sensitive: tool ids "abc" and "ABC" give two different
            // types.
            return string.Equals(ToolId, other?.ToolId, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IParticipantProjectType;
            // Non-IParticipantProjectType objects, including null, are never equal; other objects
            // go through the typed Equals.
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // Returns 0 when ToolId is null; otherwise it hashes the string, matching the
            // ToolId-only equality.
            return ToolId?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
