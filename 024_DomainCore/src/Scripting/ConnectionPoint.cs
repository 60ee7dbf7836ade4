/*
 * Value type for one connection point, made of a position, a margin and an inward flag. Equality
 * and hashing use all three properties, so two points with the same values are interchangeable.
 */
using System;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1066
#pragma warning disable SA1201 // Elements must appear in the correct order
    public struct ConnectionPoint : IEquatable<ConnectionPoint>
    {
        public ConnectionPoint(ConnectionPointPosition position, bool inward)
        {
            Position = position;
            Inward = inward;
            // Margin is not a constructor argument. It starts at 0 and must be set afterwards
            // through its setter.
            Margin = 0;
        }

        public ConnectionPointPosition Position { get; set; }

        public double Margin { get; set; }

        public bool Inward { get; set; }

        public static bool operator ==(ConnectionPoint point1, ConnectionPoint point2)
        {
            // Boxes both values and calls object.Equals. That dispatches to the Equals(object)
            // override below and so to the typed Equals.
            return object.Equals((object)point1, (object)point2);
        }

        public static bool operator !=(ConnectionPoint point1, ConnectionPoint point2)
        {
            return !(point1 == point2);
        }

        /// <summary>
        /// Margin uses double.Equals rather than ==, so two NaN margins compare equal. This keeps
        /// Equals consistent with the hash of the same fields.
        /// </summary>
        public bool Equals(ConnectionPoint other) =>
                   Position == other.Position
                && Inward == other.Inward
                && Margin.Equals(other.Margin);

        public override bool Equals(object obj)
        {
            if (obj is ConnectionPoint otherPoint)
            {
                return Equals(otherPoint);
            }

            return false;
        }

        public override int GetHashCode() => HashCode.Combine(Position, Margin, Inward);
    }
#pragma warning restore SA1201 // Elements must appear in the correct order
#pragma warning restore CA1066
}
