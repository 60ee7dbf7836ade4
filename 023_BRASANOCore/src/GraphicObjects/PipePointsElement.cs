/*
 * Models a pipe as linked points, each with a next point and an optional branch. A point's
 * position is an integer base coordinate plus moved and offset amounts. Clone copies a point and
 * everything reachable forward through Next and Branch, rewiring the copies' Previous links. The
 * comparer matches points by their six coordinate values alone.
 */
using BRASANO.Core.Contracts;
using System;
using System.Collections.Generic;
using Bellero.ScriptServices.Core;

namespace BRASANO.Core.GraphicObjects
{
    public class PipePointsElement : IPipePointsElement, ICloneable
    {
        public IPipePointsElement Branch { get; set; }

        public int CoreX { get; set; }

        public int CoreY { get; set; }

        public bool HasBranch => Branch != null;

        public bool HasNext => Next != null;

        public bool HasPrevious => Previous != null;

        /// <summary>
        /// The integer CoreX and the double MovedX and OffsetX are summed as a double and then
        /// converted by NeoLuaHelper.ToInt; Top does the same for the Y values.
        /// </summary>
        public int Left => NeoLuaHelper.ToInt(CoreX + MovedX + OffsetX);

        public double MovedX { get; set; }

        public double MovedY { get; set; }

        public IPipePointsElement Next { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public IPipePointsElement Previous { get; set; }

        public int Top => NeoLuaHelper.ToInt(CoreY + MovedY + OffsetY);
        public IPipePointsElement Clone()
        {
            // Previous is not copied, so the returned root has no predecessor. Next is cloned
            // recursively, which copies the whole chain that follows.
            var newElement = new PipePointsElement()
            {
                CoreX = this.CoreX,
                CoreY = this.CoreY,
                MovedX = this.MovedX,
                MovedY = this.MovedY,
                OffsetX = this.OffsetX,
                OffsetY = this.OffsetY,
                Next = this.Next?.Clone()
            };
            if (newElement.Next != null)
            {
                newElement.Next.Previous = newElement;
            }
            // The branch copy, like the next copy, gets the new element as its Previous, so a
            // branch's first point links back to the point it leaves from.
            newElement.Branch = this.Branch?.Clone();
            if (newElement.Branch != null)
            {
                newElement.Branch.Previous = newElement;
            }
            return newElement;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    public class PipePointsElementComparer : IEqualityComparer<IPipePointsElement>
    {
        public bool Equals(IPipePointsElement x, IPipePointsElement y)
        {
            // If either argument is null the result is false, even when both are null. Links such
            // as Next, Previous and Branch are not compared.
            if (x != null && y != null)
            {
                if(x.CoreX.Equals(y.CoreX)
                    && x.CoreY.Equals(y.CoreY)
                    && x.MovedX.Equals(y.MovedX)
                    && x.MovedY.Equals(y.MovedY)
                    && x.OffsetX.Equals(y.OffsetX)
                    && x.OffsetY.Equals(y.OffsetY)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        public int GetHashCode(IPipePointsElement obj)
        {
            if (obj == null)
                return 0;
            // Hashes the same six values that Equals compares, so points that compare equal hash
            // alike.
            return HashCode.Combine(obj.CoreX, obj.CoreY, obj.MovedX, obj.MovedY, obj.OffsetX, obj.OffsetY);
        }
    }
}
