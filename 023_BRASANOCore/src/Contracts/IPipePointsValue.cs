using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents a value that contains the points information of a pipe.
    /// </summary>
    public interface IPipePointsValue : ICloneable
    {
        /// <summary>
        /// Gets the commands.
        /// </summary>
        /// <value>The commands.</value>
        string Commands { get; }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <value>The points.</value>
        int[] Points { get; }

        /// <summary>
        /// Gets the root element.
        /// </summary>
        /// <value>The root.</value>
        IPipePointsElement Root { get; }

        /// <summary>
        /// Adds the branch element.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <returns>IPipePointsElement.</returns>
        IPipePointsElement AddBranch(int handleId, double deltaX, double deltaY);

        /// <summary>
        /// Adds a point.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <returns>IPipePointsElement.</returns>
        IPipePointsElement AddPoint(int handleId, double deltaX, double deltaY);

        /// <summary>
        /// Determines if the branch element can be deleted for the given handle.
        /// </summary>
        /// <returns><c>true</c> if the specified handle identifier can delete; otherwise, <c>false</c>.</returns>
        /// <param name="handleId">The handle identifier.</param>
        bool CanDeleteBranch(int handleId);

        /// <summary>
        /// Determines if and element can be deleted for the given handle.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <returns><c>true</c> if the point can be deleted; otherwise, <c>false</c>.</returns>
        bool CanDeletePoint(int handleId);

        /// <summary>
        /// Determines if a whole line be moved for the given handle.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <returns><c>true</c> if the whole has no connection to the other lines; otherwise, <c>false</c>.</returns>
        bool CanMoveLine(int handleId);
        
        /// <summary>
        /// Commits this instance.
        /// </summary>
        /// <param name="normalOperation">If set to <c>true</c> [normal operation].</param>
        /// <returns>Returns true if there some operations are commited, otherwise false.</returns>
        bool Commit(bool normalOperation = false);

        /// <summary>
        /// Deletes a branch based on the user input.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        void DeleteBranch(int handleId);

        /// <summary>
        /// Deletes a point based on the suplied handleId
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="normalOperation">If set to <c>true</c> [normal operation].</param>
        void DeletePoint(int handleId, bool normalOperation = true);

        /// <summary>
        /// Finds the <see cref="IPipePointsElement" /> by the supplied handleId
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <returns>IPipePointsElement.</returns>
        IPipePointsElement FindByHandleId(int handleId);

        /// <summary>
        /// Flips the branch vertically or horizontally
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="isVerticalFlip">if set to <c>true</c> [is vertical flip].</param>
        void FlipBranch(int handleId, bool isVerticalFlip);

        /// <summary>
        /// Forces the connecting path commands between branch lines.
        /// </summary>
        /// <returns>List&lt;System.Object&gt;.</returns>
        List<object> GetAdditionalPathCommands();

        /// <summary>
        /// Gets the handle identifier.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>System.Int32.</returns>
        int GetHandleId(IPipePointsElement element);

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <returns>System.Collections.Generic.Dictionary&lt;System.String, System.Object&gt;.</returns>
        IDictionary<string, object> GetLocation();

        /// <summary>
        /// Gets the optional line identifier and colors.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <returns>Dictionary&lt;System.Int32, Color&gt;.</returns>
        IDictionary<int, Color> GetOptionalLineIdAndColors(int handleId);

        /// <summary>
        /// Inserts a point in the middle of the next and previous points.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <returns>IPipePointsElement.</returns>
        IPipePointsElement InsertPoint(int handleId, double deltaX, double deltaY);

        /// <summary>
        /// Determines whether the specified point is a hit for vertical, horizontal, branch lines or the node itself.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="radius">The radius.</param>
        /// <returns><c>true</c> if hit, <c>false</c> otherwise, .</returns>
        bool IsHit(Point point, double radius = 1);

        /// <summary>
        /// Moves the whole line by the supplied deltaX and deltaY values
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <returns><c>true</c> if moved, <c>false</c> otherwise.</returns>
        bool MoveLine(int handleId, double deltaX, double deltaY);

        /// <summary>
        /// Moves a pipe point by the supplied deltaX and deltaY vlaues.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        /// <param name="normalOperation">If set to <c>true</c> [is normal operation].</param>
        /// <returns><c>true</c> if the pipe point is moved, <c>false</c> otherwise.</returns>
        bool MovePoint(int handleId, double deltaX, double deltaY, bool normalOperation = true);

        /// <summary>
        /// Duplicates a branch
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        void ReplicateBranch(int handleId);

        /// <summary>
        /// Rotates the branch clock or anticlockwise.
        /// </summary>
        /// <param name="handleId">The handle identifier.</param>
        /// <param name="isClockwise">if set to <c>true</c> [vertical flip]; otherwise rotate anti-clockwise.</param>
        void RotateBranch(int handleId, bool isClockwise);

        /// <summary>
        /// Scales the specified width ratio.
        /// </summary>
        /// <param name="widthRatio">The width ratio.</param>
        /// <param name="heightRatio">The height ratio.</param>
        void Scale(double widthRatio, double heightRatio);

        /// <summary>
        /// Translates the node by the supplied deltaX and deltaY for all the points.
        /// </summary>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        void Translate(double deltaX, double deltaY);

        /// <summary>
        /// Provides an independent copy of this instance.
        /// </summary>
        /// <returns>New instance.</returns>
        IPipePointsValue Clone();
    }
}
