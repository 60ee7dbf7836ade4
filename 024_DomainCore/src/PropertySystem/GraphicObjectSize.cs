/*
 * Immutable desired width and height with value equality. Two sizes are equal when both dimensions
 * match, the hash combines both, == and != go through Equals, and Equals(object) returns false for
 * null or any other type.
 */
using System;

namespace Domain.Core.PropertySystem
{
    public readonly struct GraphicObjectSize : IEquatable<GraphicObjectSize>
    {
        public GraphicObjectSize(int desiredWidth, int desiredHeight)
        {
            DesiredWidth = desiredWidth;
            DesiredHeight = desiredHeight;
        }

        public int DesiredWidth { get; }
        
        public int DesiredHeight { get; }
        
        public bool Equals(GraphicObjectSize other)
        {
            return DesiredWidth == other.DesiredWidth && DesiredHeight == other.DesiredHeight;
        }

        public override bool Equals(object obj)
        {
            return obj is GraphicObjectSize other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DesiredWidth, DesiredHeight);
        }

        public static bool operator ==(GraphicObjectSize left, GraphicObjectSize right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GraphicObjectSize left, GraphicObjectSize right)
        {
            return !left.Equals(right);
        }
    }
}
