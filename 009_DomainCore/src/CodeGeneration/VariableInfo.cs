/*
 * Identifies a generated variable by VarId alone, ignoring Name and VariableType, so
 * ScreenOutput.AddVariable keeps one entry per id.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    public sealed class VariableInfo : IEquatable<VariableInfo>
    {
        public VariableInfo(string variableName, long variableId, uint variableType)
        {
            Name = variableName;
            VarId = variableId;
            VariableType = variableType;
        }

        public string Name { get; }

        public long VarId { get; }

        public uint VariableType { get; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is VariableInfo other && Equals(other);
        }

        public bool Equals(VariableInfo other)
        {
            if (other is null)
            {
                return false;
            }

            // Two variables with the same VarId are equal even if their names or types differ.
            return VarId.Equals(other.VarId);
        }

        public override int GetHashCode()
        {
            // The hash uses only VarId, consistent with Equals.
            return VarId.GetHashCode() * 397;
        }
    }
}
