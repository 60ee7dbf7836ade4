/*
 * Identifies a local variable by its name alone, compared ordinally, so the HashSet in
 * ScreenOutput keeps one entry per distinct name. The name is also marked for Lua output.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    public class LocalVariableBaseInfo : IEquatable<LocalVariableBaseInfo>
    {
        public LocalVariableBaseInfo(string variableName)
        {
            Name = variableName;
        }

        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Output)]
        public string Name { get; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is LocalVariableBaseInfo other && Equals(other);
        }

        public bool Equals(LocalVariableBaseInfo other)
        {
            if (other is null)
            {
                return false;
            }

            // Ordinal comparison makes "Speed" and "speed" two different variables; a null Name on
            // this instance throws here.
            return Name.Equals(other.Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // The hash uses only Name, consistent with Equals.
            return Name.GetHashCode() * 397;
        }
    }
}
