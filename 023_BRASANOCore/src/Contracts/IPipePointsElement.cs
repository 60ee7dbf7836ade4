using System;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents a node with points information.
    /// </summary>
    public interface IPipePointsElement : ICloneable
    {
        /// <summary>
        /// Gets or sets the branch element.
        /// </summary>
        /// <value>The branch.</value>
        IPipePointsElement Branch { get; set; }

        /// <summary>
        /// Gets or sets the x-coordraphic point.
        /// </summary>
        /// <value>The x.</value>
        int CoreX { get; set; }

        /// <summary>
        /// Gets or sets the y-coordraphic point.
        /// </summary>
        /// <value>The y.</value>
        int CoreY { get; set; }

        /// <summary>
        /// Gets a value where this element has a branch.
        /// </summary>
        /// <value><c>true</c> if this element has a branch element; otherwise, <c>false</c>.</value>
        bool HasBranch { get; }

        /// <summary>
        /// Gets a value where this element has a next element.
        /// </summary>
        /// <value><c>true</c> if this element has a next element; otherwise, <c>false</c>.</value>
        bool HasNext { get; }

        /// <summary>
        /// Gets a value where this element has a previous element.
        /// </summary>
        /// <value><c>true</c> if this element has a previous element; otherwise, <c>false</c>.</value>
        bool HasPrevious { get; }

        /// <summary>
        /// Gets the left pixel value.
        /// </summary>
        /// <value>The left pixel value.</value>
        int Left { get; }

        /// <summary>
        /// Gets or sets the stored logical X point inaccurancy after move.
        /// </summary>
        /// <value>The moved x.</value>
        double MovedX { get; set; }

        /// <summary>
        /// Gets or sets the stored logical Y point inaccurancy after move.
        /// </summary>
        /// <value>The moved y.</value>
        double MovedY { get; set; }

        /// <summary>
        /// Gets or sets the next element.
        /// </summary>
        /// <value>The next.</value>
        IPipePointsElement Next { get; set; }

        /// <summary>
        /// Gets or sets the offset x.
        /// </summary>
        /// <value>The offset x.</value>
        double OffsetX { get; set; }

        /// <summary>
        /// Gets or sets the offset y.
        /// </summary>
        /// <value>The offset y.</value>
        double OffsetY { get; set; }

        /// <summary>
        /// Gets or sets the previous.
        /// </summary>
        /// <value>The previous.</value>
        IPipePointsElement Previous { get; set; }

        /// <summary>
        /// Gets the top pixel value.
        /// </summary>
        /// <value>The top pixel value.</value>
        int Top { get; }

        /// <summary>
        /// Provides an independent copy of this instance.
        /// </summary>
        /// <returns>New instance.</returns>
        IPipePointsElement Clone();
    }
}
