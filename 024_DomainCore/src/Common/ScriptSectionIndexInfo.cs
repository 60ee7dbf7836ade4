/*
 * Records one script section's move from an old index to a new one, as an immutable value compared
 * by both indices.
 */
using System;

namespace Domain.Core.Common
{
    public readonly struct ScriptSectionIndexInfo : IEquatable<ScriptSectionIndexInfo>
    {
        public ScriptSectionIndexInfo(int oldIndex, int newIndex)
        {
            this.OldIndex = oldIndex;
            this.NewIndex = newIndex;
        }

        public int OldIndex { get; }
        public int NewIndex { get; }

        public override bool Equals(object? obj)
        {
            if (obj is ScriptSectionIndexInfo other)
            {
                return this.Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Two moves are equal only when both indices match, so (1, 3) and (3, 1) differ.
        /// </summary>
        public bool Equals(ScriptSectionIndexInfo other) => this.OldIndex == other.OldIndex && this.NewIndex == other.NewIndex;

        public override int GetHashCode() => HashCode.Combine(this.OldIndex, this.NewIndex);
    }
}
