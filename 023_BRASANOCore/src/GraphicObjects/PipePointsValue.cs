/*
 * Stores a pipe drawing as a graph of point elements starting at Root. Each element links to its
 * Previous, to its Next on the same line, and to an optional Branch that starts a side line. The
 * graph is turned into flat path data, handle ids, clipboard data and serialized tables. Edits
 * find an element by handle id (its position in draw order plus 100), then shift it through
 * offsets or relink it with Push and Pop. Junctions (elements with a Branch) are snapped onto the
 * nearest segment with CalcAlignment and a WPF hit test. Commit writes the current Left/Top back
 * into CoreX/CoreY and clears moved and offset values, so a new move is measured from settled
 * coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

using Bellero.ScriptServices;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using Bellero.Shared;
using Bellero.Shared.Serialization;

using BelleRo.ScreenDesigner.Core.Contracts;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

using BRASANO.Core.Contracts;

namespace BRASANO.Core.GraphicObjects
{
	public class PipePointsValue : IPipePointsValue, ICloneable, IEquatable<PipePointsValue>, ISerializableValue, ILuaSerializableValue
	{
		/// <summary>
		/// Keys of the nested dictionaries shared by serialization, clipboard copy and Convert:
		/// Location holds a Left/Top table, Points holds the list for an element's branch.
		/// </summary>
		private const string LocationProperty = "Location";
		private const string PointsProperty = "Points";

		/// <summary>
		/// Set once Dispose has released the graph, so a second Dispose does nothing.
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Chooses the first step of a forward interlock walk: Trunk follows Next, Branch follows
		/// the element's Branch.
		/// </summary>
		public enum Line
		{
			Trunk,
			Branch
		}

		#region IPipePointsValue Members

		/// <summary>
		/// One letter per element in GetValues order: M where a sub-path starts (no Previous, or a
		/// junction), L otherwise. For a trunk A→J→C with J branching to D→E the order is A, C, J,
		/// D, E and the result is MLMLL, so its length is the number of drawn points.
		/// </summary>
		public string Commands
		{
			get
			{
				var str = new StringBuilder();
				foreach (var p in GetValues(Root))
				{
					str.Append(p.Previous == null || p.HasBranch ? "M" : "L");
				}
				return str.ToString();
			}
		}

		/// <summary>
		/// Left/Top pairs in the same order as Commands, so pair k belongs to letter k; the A, C,
		/// J, D, E example gives ten values.
		/// </summary>
		public int[] Points
		{
			get
			{
				var v = new List<int>();
				foreach (var element in GetValues(Root))
				{
					v.Add(element.Left);
					v.Add(element.Top);
				}
				return v.ToArray();
			}
		}

		/// <summary>
		/// First element of the trunk; AddPoint can replace it, while DeletePoint keeps the same
		/// object even when it removes the first point.
		/// </summary>
		public IPipePointsElement Root { get; internal set; }

		/// <summary>
		/// Mirrors the handle's branch around the handle's core point; an unknown handle is
		/// ignored, and a handle without a branch passes null, which RotateOrFlipBranch ignores.
		/// </summary>
		public void FlipBranch(int handleId, bool isVerticalFlip)
		{
			var target = FindByHandleId(handleId);
			if (target == null)
				return;

			// ScaleTransform(-1, 1) negates x around the centre, so true mirrors left-right and
			// false mirrors top-bottom.
			var transform = isVerticalFlip ? new ScaleTransform(-1, 1, target.CoreX, target.CoreY) : new ScaleTransform(1, -1, target.CoreX, target.CoreY);
			RotateOrFlipBranch(transform, target.Branch);
		}

		/// <summary>
		/// Rebuilds the copied junction and its branch from the clipboard and moves them so the
		/// junction sits at the pasted point. If a segment lies within 10 units, the junction is
		/// snapped onto it and linked in; otherwise the returned element stays unlinked. Null means
		/// the clipboard held no pipe branch.
		/// </summary>
		public IPipePointsElement PasteBranch(double pastedPointX, double pastedPointY)
		{
			var pastedBranch = PasteBranchFromClipboard(pastedPointX, pastedPointY);
			if (pastedBranch == null)
				return null;

			// The rebuilt junction carries the copied Left/Top, and its difference to the pasted
			// point is removed from every branch element. Copied at (50,40) and pasted at (80,100)
			// gives delta (-30,-60), so a branch point at (70,40) becomes (100,100).
			var deltaX = pastedBranch.CoreX - pastedPointX;
			var deltaY = pastedBranch.CoreY - pastedPointY;

			var target = pastedBranch;
			target.CoreX = (int)pastedPointX;
			target.CoreY = (int)pastedPointY;
			UpdateCopiedBranchPoints(target.Branch, (int)deltaX, (int)deltaY);

			// calc offset
			var neighbor = GetNeighborPoints(target);
			if (neighbor != null)
			{
				// The alignment shift goes to the junction's offsets and to its whole branch so
				// the branch keeps its shape; Push then links the junction between the two segment
				// ends.
				var align = CalcAlignment(target, neighbor);
				target.OffsetX += align.X;
				target.OffsetY += align.Y;

				Translate(target.Branch, align.X, align.Y);
				Push(target, neighbor);
			}

			return target;
		}

		/// <summary>
		/// Turns the handle's branch a quarter turn around the handle's core point; with WPF's
		/// downward y axis a positive angle turns clockwise.
		/// </summary>
		public void RotateBranch(int handleId, bool isClockwise)
		{
			var target = FindByHandleId(handleId);
			if (target == null)
				return;

			var transform = new RotateTransform(isClockwise ? 90 : -90, target.CoreX, target.CoreY);
			RotateOrFlipBranch(transform, target.Branch);
		}

		/// <summary>
		/// Returns null unless the clipboard has the PipeBranch marker, a ClipboardData payload and
		/// a list after deserializing. The coordinates set here survive only if the copied Location
		/// lacks Left or Top, because ToPoints overwrites them.
		/// </summary>
		private static IPipePointsElement PasteBranchFromClipboard(double deltaX, double deltaY)
		{
			var clipboardDataSet = GetClipboardData("PipeBranch");
			if (clipboardDataSet == null)
				return null;

			var dataSetObj = Serializer.Deserialize(clipboardDataSet.Data);
			if (!(dataSetObj is IList<object> values))
				return null;

			var old = new PipePointsElement();
			old.CoreX = (int)deltaX;
			old.CoreY = (int)deltaY;
			return ToPoints(values, old);
		}

		/// <summary>
		/// Works on CoreX/CoreY, so uncommitted offsets are neither transformed nor changed;
		/// recursion covers the Next chain and every nested branch.
		/// </summary>
		private void RotateOrFlipBranch(Transform transform, IPipePointsElement self)
		{
			if (self == null)
				return;

			var originalPoint = new Point(self.CoreX, self.CoreY);
			var transformPoint = transform.Transform(originalPoint);
			self.CoreX = NeoLuaHelper.ToInt(transformPoint.X);
			self.CoreY = NeoLuaHelper.ToInt(transformPoint.Y);

			if (self.HasNext)
				RotateOrFlipBranch(transform, self.Next);
			if (self.HasBranch)
				RotateOrFlipBranch(transform, self.Branch);
		}
		/// <summary>
		/// Subtracts the same delta from an element and from everything after or below it.
		/// </summary>
		private void UpdateCopiedBranchPoints(IPipePointsElement self, int deltaX, int deltaY)
		{
			if (self == null)
				return;

			self.CoreX -= deltaX;
			self.CoreY -= deltaY;

			if (self.HasNext)
				UpdateCopiedBranchPoints(self.Next, deltaX, deltaY);
			if (self.HasBranch)
				UpdateCopiedBranchPoints(self.Branch, deltaX, deltaY);
		}

		/// <summary>
		/// Accepts a script table of flat integers, a dictionary with a Points entry, or a list of
		/// point dictionaries; any other value leaves the single default Root.
		/// </summary>
		public PipePointsValue(object data) : this()
		{
			Convert(data);
		}

		/// <summary>
		/// Starts with one unlinked element, so Root is never null and GetValues always yields at
		/// least that element.
		/// </summary>
		internal PipePointsValue()
		{
			Root = new PipePointsElement();
		}

		/// <summary>
		/// Checks only the PipeBranch text marker, so PasteBranch can still return null when the
		/// ClipboardData payload is absent.
		/// </summary>
		public bool CanPasteBranch
		{
			get
			{
				return HasClipboardData("PipeBranch");
			}
		}

		#endregion IPipePointsValue Members

		#region Public and Internal Methods and Operator

		/// <summary>
		/// Maps each element to its handle id, its position in GetValues plus 100. FindByHandleId
		/// and GetHandleId use the same numbering, so every relink renumbers handles.
		/// </summary>
		public static IDictionary<int, IPipePointsElement> GetDrawSequenceWithId(IPipePointsElement self)
		{
			return GetValues(self).Select((v, i) => new { Id = i + 100, Value = v }).ToDictionary(a => a.Id, a => a.Value);
		}

		/// <summary>
		/// Draw order: each sub-path start from GetRootPoints, followed by the points of that
		/// sub-path from GetPoints.
		/// </summary>
		public static IEnumerable<IPipePointsElement> GetValues(IPipePointsElement self)
		{
			var rootPoints = GetRootPoints(self);
			foreach (var root in rootPoints)
			{
				foreach (var element in GetPoints(root, root))
					yield return element;
			}
		}

		/// <summary>
		/// Walks forward from self (first step by Next or Branch, as line says), collecting
		/// junctions into interlocks; end becomes the first element without a branch. Returns true
		/// only when end is reached with at least one junction collected. For A→J1→J2→C from A,
		/// interlocks are J1, J2 and end is C.
		/// </summary>
		public static bool TryGetNextInterlockingPointsInfo(IPipePointsElement self, Line line, ref IPipePointsElement end, ref IList<IPipePointsElement> interlocks)
		{
			var next = line == Line.Trunk && self.HasNext ? self.Next : line == Line.Branch && self.HasBranch ? self.Branch : null;
			if (next != null)
			{
				if (!next.HasBranch)
				{
					end = next;
					return interlocks.Count > 0;
				}
				interlocks.Add(next);
				return TryGetNextInterlockingPointsInfo(next, Line.Trunk, ref end, ref interlocks);
			}
			return false;
		}

		/// <summary>
		/// Backward counterpart. It walks Previous while the previous element is a junction
		/// continuing the trunk, and stops at a plain element or at the junction whose Branch
		/// starts with the current element; that element becomes end. Same true/false rule as the
		/// forward walk.
		/// </summary>
		public static bool TryGetPreviousInterlockingPointsInfo(IPipePointsElement self, ref IPipePointsElement end, ref IList<IPipePointsElement> interlocks)
		{
			if (self.HasPrevious)
			{
				var previous = self.Previous;
				if (!previous.HasBranch || ReferenceEquals(previous.Branch, self))
				{
					end = previous;
					return interlocks.Count > 0;
				}
				interlocks.Add(previous);
				return TryGetPreviousInterlockingPointsInfo(previous, ref end, ref interlocks);
			}
			return false;
		}

		/// <summary>
		/// Needs an element with a Previous. A new junction is placed at the given coordinates,
		/// snapped onto the segment from the previous element to this one, inserted there, and
		/// given a one-element branch at core (0,0). Returns the junction, or null.
		/// </summary>
		public IPipePointsElement AddBranch(int handleId, double deltaX, double deltaY)
		{
			var element = FindByHandleId(handleId);
			if (element != null && element.HasPrevious)
			{
				var point1 = new PipePointsElement();
				point1.CoreX = NeoLuaHelper.ToInt(deltaX);
				point1.CoreY = NeoLuaHelper.ToInt(deltaY);

				// calc offset
				var neighbor = new Tuple<IPipePointsElement, IPipePointsElement>(element.Previous, element);
				var align = CalcAlignment(point1, neighbor);
				point1.OffsetX += align.X;
				point1.OffsetY += align.Y;

				// Push puts the junction into whichever of Previous.Next or Previous.Branch
				// pointed at the element.
				Push(point1, new Tuple<IPipePointsElement, IPipePointsElement>(element.Previous, element));

				var point2 = new PipePointsElement();
				point2.CoreX = 0;
				point2.CoreY = 0;
				point2.Previous = point1;

				point1.Branch = point2;
				return point1;
			}
			return null;
		}

		/// <summary>
		/// Adds a new point after the handle's element when that element is last on its line, or
		/// before it when it is Root, and returns the point.
		/// </summary>
		public IPipePointsElement AddPoint(int handleId, double deltaX, double deltaY)
		{
			var target = FindByHandleId(handleId);
			if (target == null)
				return null;

			var point = new PipePointsElement();
			point.CoreX = NeoLuaHelper.ToInt(deltaX);
			point.CoreY = NeoLuaHelper.ToInt(deltaY);

			// calc offset
			if (!target.HasNext) // last
				Push(point, new Tuple<IPipePointsElement, IPipePointsElement>(target, null));
			else if (!target.HasPrevious) // first
				Push(point, new Tuple<IPipePointsElement, IPipePointsElement>(null, target));

			// Only a point pushed before Root has no Previous, so only then does Root move to it.
			if (!point.HasPrevious && point.HasNext) // now, first
				Root = point;

			return point;
		}

		public bool CanDeleteBranch(int handleId)
		{
			var target = FindByHandleId(handleId);
			if (target == null || !target.HasBranch)
				return false;

			return true;
		}

		public bool CanDeletePoint(int handleId)
		{
			// Commands has one letter per drawn point, so fewer than three means only two points
			// remain.
			if (Commands.Length < 3) // disable delete in two point mode
				return false;

			var target = FindByHandleId(handleId);
			// Refuses junctions, a first point whose Next is a junction, and a last point whose
			// Previous is a junction.
			if (target == null || target.HasBranch || !target.HasPrevious && target.HasNext && target.Next.HasBranch || !target.HasNext && target.HasPrevious && target.Previous.HasBranch)
				return false;
			return true;
		}

		/// <summary>
		/// True when the segment ending at the handle has plain end points on both sides.
		/// GetMoveLineEdgePoint finds the non-junction before it, and either the handle itself or
		/// the next non-junction after it.
		/// </summary>
		public bool CanMoveLine(int handleId)
		{
			IPipePointsElement first = null;
			IPipePointsElement last = null;
			var points = FindByHandleId(handleId);
			if (points != null)
			{
				first = GetMoveLineEdgePoint(points, true);
				last = GetMoveLineEdgePoint(points, false);
			}
			return first != null && last != null;
		}

		/// <summary>
		/// Wraps a clone of Root in a new value; DeletePoint relies on the clone having the same
		/// draw order and so the same handle ids.
		/// </summary>
		public PipePointsValue Clone()
		{
			return new PipePointsValue { Root = Root.Clone() };
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		IPipePointsValue IPipePointsValue.Clone()
		{
			return Clone();
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Finishes a move; the first moved element (depth first, Next before Branch) decides. A
		/// plain point, or no moved point, commits at once. A moved junction commits only if a
		/// segment lies within 10 units: it is aligned onto that segment and relinked there. On
		/// false nothing is reset.
		/// </summary>
		public bool Commit(bool normalOperation = true)
		{
			var committed = false;
			var movedPoint = FindMovedPoint(Root);
			if (movedPoint != null)
			{
				if (!movedPoint.HasBranch)
				{
					committed = true;
				}
				else
				{
					var neighbor = GetNeighborPoints(movedPoint);
					if (neighbor != null)
					{
						var align = CalcAlignment(movedPoint, neighbor);
						movedPoint.OffsetX += align.X;
						movedPoint.OffsetY += align.Y;

						// With normalOperation the branch follows the junction's alignment shift;
						// otherwise only the junction shifts.
						if (normalOperation)
							Translate(movedPoint.Branch, align.X, align.Y);
						Push(movedPoint, neighbor);
						committed = true;
					}
				}
			}
			else
			{
				committed = true;
			}

			if (committed)
				Commit(Root);

			return committed;
		}

		/// <summary>
		/// Any exception from clipboard access is treated as no data.
		/// </summary>
		private static bool HasClipboardData(string dataType)
		{
			try
			{
				var dataObject = Clipboard.GetDataObject();
				return dataObject != null
					&& dataObject.GetDataPresent(DataFormats.StringFormat)
					&& (dataObject.GetData(DataFormats.StringFormat) as string) == dataType;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the payload only when the text marker equals dataType and a ClipboardData object
		/// is present; any exception gives null.
		/// </summary>
		private static ClipboardData GetClipboardData(string dataType)
		{
			try
			{
				var dataObject = Clipboard.GetDataObject();
				if (dataObject == null
					|| !dataObject.GetDataPresent(DataFormats.StringFormat)
					|| (dataObject.GetData(DataFormats.StringFormat) as string) != dataType)
					return null;

				if (!dataObject.GetDataPresent(typeof(ClipboardData)))
				{
					return null;
				}
				return dataObject.GetData(typeof(ClipboardData)) as ClipboardData;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Copies a clone of the handle's element, with its branch, to the clipboard; unknown
		/// handles are ignored.
		/// </summary>
		public void CopyBranch(int handleId)
		{
			var target = FindByHandleId(handleId);
			if (target == null)
				return;

			CopyBranchToClipboard(target.Clone());
		}

		/// <summary>
		/// Stores two formats: the PipeBranch text that the clipboard checks test, and the
		/// serialized branch. Passing true to SetDataObject keeps the data after the application
		/// exits.
		/// </summary>
		private void CopyBranchToClipboard(IPipePointsElement copiedBranch)
		{
			var dataSet = new ClipboardData(Serializer.Serialize(GetCopiedBranchData(copiedBranch), false, -1));
			var data = new DataObject();
			data.SetData(DataFormats.StringFormat, "PipeBranch");
			data.SetData(typeof(ClipboardData), dataSet);
			Clipboard.SetDataObject(data, true);
		}

		/// <summary>
		/// Pop joins the junction's previous and next elements, then Release unlinks the junction
		/// and its whole branch. Throws for an unknown handle.
		/// </summary>
		public void DeleteBranch(int handleId)
		{
			var target = FindByHandleId(handleId);
			if (target == null)
				throw new InvalidOperationException("Invalid Handle");

			Pop(target);
			Release(target);
		}

		/// <summary>
		/// Removes a point. When a trunk neighbour is a junction, a clone first simulates pulling
		/// the point onto the next (or previous) plain point with MovePoint. The clone's junction
		/// positions and branches are then copied back by handle id, so junctions beside the
		/// removed point are reshaped before the point is unlinked.
		/// </summary>
		public void DeletePoint(int handleId, bool normalOperation = true)
		{
			var target = FindByHandleId(handleId);

			// delete from prev branch
			if (target.HasPrevious && target.Previous.HasBranch)
			{
				// Handle ids match between clone and this value because MovePoint only changes
				// positions, not links. Here end is the first plain point after the target, and
				// the junctions copied back lie between the target and the plain point before it.
				var clone = Clone();
				var targetClone = clone.FindByHandleId(handleId);
				IPipePointsElement end = null;
				IList<IPipePointsElement> interlocks = new List<IPipePointsElement>();
				TryGetNextInterlockingPointsInfo(targetClone, Line.Trunk, ref end, ref interlocks);
				UpdateCloneMovePoint(handleId, normalOperation, end, targetClone, clone);
				var cloneBranchPoints = GetBranchPointsWithPreviousInterlockInfo(targetClone, clone.Root);
				UpdateBranchPoints(GetBranchPointsWithPreviousInterlockInfo(target, Root), cloneBranchPoints);

				clone.Dispose();
			}

			// delete from next branch
			if (target.HasNext && target.Next.HasBranch)
			{
				// Mirror case: the clone's target moves onto the plain point before it, and the
				// junctions after the target are copied back.
				var clone = Clone();
				var targetClone = clone.FindByHandleId(handleId);
				IPipePointsElement end = null;
				IList<IPipePointsElement> interlocks = new List<IPipePointsElement>();
				TryGetPreviousInterlockingPointsInfo(targetClone, ref end, ref interlocks);
				UpdateCloneMovePoint(handleId, normalOperation, end, targetClone, clone);
				var cloneBranchPoints = GetBranchPointsWithNextInterlockInfo(targetClone, clone.Root);
				UpdateBranchPoints(GetBranchPointsWithNextInterlockInfo(target, Root), cloneBranchPoints);

				// Only the clone's links are released here; the first case does the same through
				// Dispose.
				Release(clone.Root);
			}

			// delete from old pipe
			if (target.HasPrevious)
			{
				// Splices the target out; if it started a branch, the parent's Branch now points
				// at its successor.
				var previous = target.Previous;
				var next = target.Next;
				if (next != null)
					next.Previous = previous;
				if (ReferenceEquals(previous.Next, target))
					previous.Next = next;
				else
					previous.Branch = next;

				target.Previous = null;
				target.Next = null;
				target.Branch = null;
			}
			else // target is root pipe
			{
				// Removing the first trunk point keeps Root as the same object: it takes the next
				// element's position through its offsets, plus that element's Next and Branch
				// links.
				var next = target.Next;
				target.OffsetX += next.Left - target.Left;
				target.OffsetY += next.Top - target.Top;
				target.Next = next.Next;
				target.Branch = next.Branch;
				target.Next.Previous = target;
			}
		}

		/// <summary>
		/// Releases every link in the graph once.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PipePointsValue);
		}

		/// <summary>
		/// Equal when both give the same command string and their elements, compared in
		/// DataSequence order with PipePointsElementComparer, match one by one.
		/// </summary>
		public bool Equals(PipePointsValue other)
		{
			if (other == null)
				return false;

			return Commands.Equals(other.Commands)
				&& DataSequence(Root).SequenceEqual(DataSequence(other.Root), new PipePointsElementComparer());
		}

		/// <summary>
		/// Linear walk of the draw order: handle 100 is the first drawn element, and ids below 100
		/// or past the end give null.
		/// </summary>
		public IPipePointsElement FindByHandleId(int handleId)
		{
			return GetValues(Root).Select((v, i) => new { Id = i + 100, Value = v })
				.FirstOrDefault(x => x.Id.Equals(handleId))?.Value;
		}

		/// <summary>
		/// Builds one two-point ML entry per linked pair, in DataSequence order, keyed by the later
		/// element's handle id. The first sub-path-start junction with non-zero MovedX/MovedY is
		/// found first. Its displacement is subtracted where it ends a trunk segment (the one into
		/// it and the one to its Next), giving those segments as before the drag.
		/// </summary>
		public List<object> GetAdditionalPathCommands()
		{
			// target moved point
			var targetPoint = GetRootPoints(Root).FirstOrDefault(x => x.HasBranch && (!x.MovedX.Equals(0) || !x.MovedY.Equals(0)));
			var result = new List<object>();
			var sequence = DataSequence(Root).ToList();
			var drawSequence = GetValues(Root).Select((v, i) => new { Id = i + 100, Value = v }).ToList();
			foreach (var item in sequence)
			{
				// add commands to between root and one before root
				if (item.HasPrevious)
				{
					// The id comes from draw order, so it can differ from the element's position
					// in sequence.
					var shapeId = drawSequence.FirstOrDefault(x => ReferenceEquals(x.Value, item))?.Id;
					if (shapeId.HasValue)
					{
						var mx1 = item.Previous.Left;
						var my1 = item.Previous.Top;
						if (targetPoint != null && ReferenceEquals(item.Previous, targetPoint) && ReferenceEquals(targetPoint.Next, item))
						{
							mx1 -= NeoLuaHelper.ToInt(targetPoint.MovedX);
							my1 -= NeoLuaHelper.ToInt(targetPoint.MovedY);
						}
						var mx2 = item.Left;
						var my2 = item.Top;
						if (targetPoint != null && ReferenceEquals(item, targetPoint))
						{
							mx2 -= NeoLuaHelper.ToInt(targetPoint.MovedX);
							my2 -= NeoLuaHelper.ToInt(targetPoint.MovedY);
						}
						var detail = new Dictionary<string, object>
						{
							{ "Id", shapeId },
							{ "Commands", "ML" },
							{ "X1", mx1 },
							{ "Y1", my1 },
							{ "X2", mx2 },
							{ "Y2", my2 },
						};
						result.Add(detail);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns 0 when the element is not in the draw order, because FirstOrDefault on the
		/// dictionary yields a default pair.
		/// </summary>
		public int GetHandleId(IPipePointsElement element)
		{
			var drawSequence = GetDrawSequenceWithId(Root);
			var drawElem = drawSequence.FirstOrDefault(x => ReferenceEquals(x.Value, element));
			return drawElem.Key;
		}

		/// <summary>
		/// Bounds of the drawn path; Center is half the width and height, measured from the bounds'
		/// corner rather than from Left/Top.
		/// </summary>
		public IDictionary<string, object> GetLocation()
		{
			var bound = CalcBounds();
			return new Dictionary<string, object>
			{
				{ "Left", bound.Left },
				{ "Right", bound.Right },
				{ "Top", bound.Top },
				{ "Bottom", bound.Bottom },
				{ "Width", bound.Width },
				{ "Height", bound.Height },
				{ "Center", new Dictionary<string, object>
					{
						{ "X", bound.Width / 2 },
						{ "Y", bound.Height / 2 },
					}
				},
			};
		}

		/// <summary>
		/// Colours each drawn point by handle id: red for elements reachable from the handle's
		/// branch, blue for the rest. A handle without a branch gives all blue.
		/// </summary>
		public IDictionary<int, Color> GetOptionalLineIdAndColors(int handleId)
		{
			var branch = new List<IPipePointsElement>();
			var target = FindByHandleId(handleId);
			if (target != null && target.HasBranch)
			{
				CollectBranchElements(target.Branch, branch);
			}

			var result = new Dictionary<int, Color>();
			foreach (var element in GetDrawSequenceWithId(Root))
			{
				result.Add(element.Key, branch.Contains(element.Value) ? Colors.Red : Colors.Blue);
			}
			return result;
		}

		/// <summary>
		/// Inserts a new point just before the handle's element on the same line; unlike AddBranch,
		/// the point is not aligned onto the segment.
		/// </summary>
		public IPipePointsElement InsertPoint(int handleId, double deltaX, double deltaY)
		{
			var element = FindByHandleId(handleId);
			if (element != null)
			{
				var point = new PipePointsElement();
				point.CoreX = NeoLuaHelper.ToInt(deltaX);
				point.CoreY = NeoLuaHelper.ToInt(deltaY);
				Push(point, new Tuple<IPipePointsElement, IPipePointsElement>(element.Previous, element));
				return point;
			}
			return null;
		}

		/// <summary>
		/// True when any segment passes within radius of the point.
		/// </summary>
		public bool IsHit(Point point, double radius = 1)
		{
			var targetClone = HitTest(point, radius, null);
			return targetClone != null;
		}

		/// <summary>
		/// Moves both plain end points of the handle's segment by the same delta, so the segment
		/// shifts without turning; returns false when CanMoveLine does.
		/// </summary>
		public bool MoveLine(int handleId, double deltaX, double deltaY)
		{
			if (CanMoveLine(handleId))
			{
				var target = FindByHandleId(handleId);
				if (target != null)
				{
					var first = GetMoveLineEdgePoint(target, true);
					var last = GetMoveLineEdgePoint(target, false);
					if (first != null && last != null)
					{
						MovePoint(GetHandleId(first), deltaX, deltaY);
						MovePoint(GetHandleId(last), deltaX, deltaY);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// deltaX/deltaY are the total displacement since the last Commit, and MovedX/MovedY then
		/// store that new total. A junction's branch is translated only by the part not yet applied
		/// (delta minus MovedX/MovedY). A plain point instead reshapes the junctions between it and
		/// its plain neighbours.
		/// </summary>
		public bool MovePoint(int handleId, double deltaX, double deltaY, bool normalOperation = true)
		{
			var target = FindByHandleId(handleId);
			if (target != null)
			{
				var newLeft = target.CoreX + deltaX;
				var newTop = target.CoreY + deltaY;
				// In the other case the branch is not translated; only junctions at the start of
				// the branch are reshaped, keeping their ratios.
				if (target.HasBranch)
				{
					if (normalOperation)
						Translate(target.Branch, deltaX - target.MovedX, deltaY - target.MovedY);
					else
						UpdateBranchPoints(target, newLeft, newTop, Line.Branch, true);
				}
				else
				{
					// normalOperation keeps the junctions' ratios along the line; otherwise they
					// keep their distances.
					UpdateBranchPoints(target, newLeft, newTop, Line.Trunk, normalOperation);
				}
				target.MovedX = deltaX;
				target.MovedY = deltaY;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inserts a clone of the junction right after it on the trunk, at the same position.
		/// </summary>
		public void ReplicateBranch(int handleId)
		{
			var target = FindByHandleId(handleId);
			if (target != null && target.HasBranch)
			{
				var branchClone = target.Clone();
				branchClone.Previous = null;
				branchClone.Next = null;
				Push(branchClone, new Tuple<IPipePointsElement, IPipePointsElement>(target, target.Next));
			}
		}

		/// <summary>
		/// Multiplies the core, moved and offset values of every element; core values are converted
		/// back to int.
		/// </summary>
		public void Scale(double widthRatio, double heightRatio)
		{
			Scale(Root, widthRatio, heightRatio);
		}

		/// <summary>
		/// The Lua form is the ToString text.
		/// </summary>
		object ILuaSerializableValue.Serialize()
		{
			return new LuaString(ToString(), false);
		}

		/// <summary>
		/// Produces PipePoints{ Value = { x1, y1, x2, y2 } } from Points; an empty point list gives
		/// an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder r = null;
			foreach (var p in Points)
			{
				if (r == null)
					r = new StringBuilder("PipePoints{ Value = { " + p);
				else
					r.Append(", " + p);
			}
			if (r != null)
			{
				r.Append(" } }");
				return r.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Shifts the whole graph by adding to every element's offsets; Commit makes the shift
		/// permanent.
		/// </summary>
		public void Translate(double deltaX, double deltaY)
		{
			Translate(Root, deltaX, deltaY);
		}

		#endregion Public and Internal Methods and Operator

		#region Parameterized Methods

		/// <summary>
		/// Returns the shift that puts self on the segment pa–pb. Self is first clamped into the
		/// segment's bounding box. Its position along the segment's dominant axis then gives a
		/// ratio, which is mapped back onto the line. Example: pa (0,0), pb (100,50), self (40,30):
		/// no clamping, ratio 40/100 = 0.4, target (40,20), shift (0,-10).
		/// </summary>
		private static Point CalcAlignment(IPipePointsElement self, Tuple<IPipePointsElement, IPipePointsElement> neighbor)
		{
			var pa = neighbor.Item1;
			var pb = neighbor.Item2;
			var offsetX = 0d;
			var offsetY = 0d;
			if (self.Left < Math.Min(pa.Left, pb.Left))
				offsetX = Math.Min(pa.Left, pb.Left) - self.Left;
			else if (self.Left > Math.Max(pa.Left, pb.Left))
				offsetX = Math.Max(pa.Left, pb.Left) - self.Left;
			if (self.Top < Math.Min(pa.Top, pb.Top))
				offsetY = Math.Min(pa.Top, pb.Top) - self.Top;
			else if (self.Top > Math.Max(pa.Top, pb.Top))
				offsetY = Math.Max(pa.Top, pb.Top) - self.Top;

			var originDeltaX = pb.Left - pa.Left;
			var originDeltaY = pb.Top - pa.Top;
			var deltaX = self.Left + offsetX - pa.Left;
			var deltaY = self.Top + offsetY - pa.Top;
			var ratio = 0d;
			// A zero-length segment gives ratio 0, which maps self onto pa.
			if (Math.Abs(originDeltaX) > Math.Abs(originDeltaY))
				ratio = originDeltaX == 0 ? 0 : (double)deltaX / originDeltaX;
			else
				ratio = originDeltaY == 0 ? 0 : (double)deltaY / originDeltaY;

			var x = pa.Left + originDeltaX * ratio;
			var y = pa.Top + originDeltaY * ratio;
			return new Point(x - self.Left, y - self.Top);
		}

		/// <summary>
		/// Depth-first collection of an element and everything reachable through Branch and Next.
		/// </summary>
		private static void CollectBranchElements(IPipePointsElement self, IList<IPipePointsElement> elements)
		{
			elements.Add(self);

			if (self.HasBranch)
			{
				CollectBranchElements(self.Branch, elements);
			}

			if (self.HasNext)
			{
				CollectBranchElements(self.Next, elements);
			}
		}

		/// <summary>
		/// Writes current positions into the core values and sets every moved and offset value to
		/// zero, across the whole graph.
		/// </summary>
		private static void Commit(IPipePointsElement self)
		{
			self.CoreX = self.Left;
			self.CoreY = self.Top;
			self.MovedX = 0;
			self.MovedY = 0;
			self.OffsetX = 0;
			self.OffsetY = 0;
			if (self.HasNext)
				Commit(self.Next);
			if (self.HasBranch)
				Commit(self.Branch);
		}

		/// <summary>
		/// A dictionary's values are taken in enumeration order as the point list.
		/// </summary>
		private static void ConvertData(object parameter, IPipePointsElement self)
		{
			var values = (parameter as IDictionary<string, object>)?.Values.ToList() ?? parameter as IList<object>;
			ToPoints(values, self);
		}

		/// <summary>
		/// Preorder over links: the element, then its whole Next chain, then its branch. For A→J→C
		/// with J branching to D→E this yields A, J, C, D, E.
		/// </summary>
		private static IEnumerable<IPipePointsElement> DataSequence(IPipePointsElement self)
		{
			yield return self;
			if (self.HasNext)
			{
				foreach (var element in DataSequence(self.Next))
					yield return element;
			}
			if (self.HasBranch)
			{
				foreach (var element in DataSequence(self.Branch))
					yield return element;
			}
		}

		#endregion Parameterized Methods

		#region Private Methods 2 - Data

		/// <summary>
		/// A script table is read as flat integers; a dictionary must contain a Points key, or the
		/// indexer throws.
		/// </summary>
		private void Convert(object parameter)
		{
			var table = parameter as IScriptTable;
			IDictionary<string, object> data;
			if (table != null)
			{
				data = table.Mapping();
				var values = data.Values.ToArray();
				ConvertDefault(values);
				return;
			}
			var dict = parameter as IDictionary<string, object>;
			if (dict != null)
			{
				ConvertData(dict[PointsProperty], Root);
				return;
			}
			var list = parameter as IList<object>;
			if (list != null)
			{
				ConvertData(list, Root);
				return;
			}
		}

		/// <summary>
		/// Builds a single trunk from x,y pairs, with Root taking the first pair. OfType drops
		/// non-int values, and the count must be even, since each step reads two values.
		/// </summary>
		private void ConvertDefault(IEnumerable<object> parameter)
		{
			var datum = parameter.OfType<int>().ToArray();
			IPipePointsElement previous = null;
			for (var i = 0; i < datum.Length; i += 2)
			{
				if (i == 0)
				{
					Root.CoreX = datum[0];
					Root.CoreY = datum[1];
					previous = Root;
				}
				else
				{
					var next = new PipePointsElement();
					next.CoreX = datum[i + 0];
					next.CoreY = datum[i + 1];
					next.Previous = previous;
					previous.Next = next;
					previous = next;
				}
			}
		}

		/// <summary>
		/// Each M starts a new figure and each L adds a line to the current one; both consume the
		/// next two values. A command without two remaining values is skipped, and an L before any
		/// M consumes its pair without drawing.
		/// </summary>
		private static PathGeometry CreatePathGeometry(int[] cmdData, string cmdString)
		{
			var datum = cmdData;
			var path = cmdString;
			var geometry = new PathGeometry();
			PathFigure figure = null;
			var datumIndex = 0;
			foreach (var cmd in path)
			{
				if (cmd == 'M')
				{
					if (datum.Length > datumIndex + 1)
					{
						// The finished figure is stored before the next one starts; the last one
						// is added after the loop.
						if (figure != null)
							geometry.Figures.Add(figure);

						figure = new PathFigure();
						var x = datum[datumIndex + 0];
						var y = datum[datumIndex + 1];
						figure.StartPoint = new Point(x, y);
						datumIndex += 2;
					}
				}
				else if (cmd == 'L')
				{
					if (datum.Length > datumIndex + 1)
					{
						figure?.Segments.Add(new LineSegment { Point = new Point(datum[datumIndex + 0], datum[datumIndex + 1]) });
						datumIndex += 2;
					}
				}
			}
			if (figure != null)
				geometry.Figures.Add(figure);
			return geometry;
		}
		#endregion Private Methods - Data

		#region Private Methods 3 - Converter

		private void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (disposing)
			{
				// managed resource
				Release(Root);
			}
			_disposed = true;
		}

		/// <summary>
		/// Only junctions look for a neighbour segment: a hit test at the junction's position with
		/// radius 10 that leaves out the junction itself and its branch.
		/// </summary>
		private Tuple<IPipePointsElement, IPipePointsElement> GetNeighborPoints(IPipePointsElement target)
		{
			Tuple<IPipePointsElement, IPipePointsElement> result = null;
			if (target.HasBranch)
			{
				result = HitTest(new Point(target.Left, target.Top), 10, target);
			}
			return result;
		}

		/// <summary>
		/// Draws each segment from CollectDrawingCoupleList into its own DrawingVisual, hit-tests a
		/// circle of the given radius against them, and maps the reported visual back to its
		/// element pair. Returns null when nothing is hit.
		/// </summary>
		private Tuple<IPipePointsElement, IPipePointsElement> HitTest(Point pt, double radius, IPipePointsElement exclude)
		{
			var drawingCoupleList = new List<Tuple<IPipePointsElement, IPipePointsElement>>();
			CollectDrawingCoupleList(Root, exclude, drawingCoupleList);
			var coupleMap = new Dictionary<DrawingVisual, Tuple<IPipePointsElement, IPipePointsElement>>();
			var viewContainer = new ContainerVisual();
			var pen = new Pen(Brushes.Transparent, 1);
			foreach (var shapeCouple in drawingCoupleList)
			{
				var drawing = new DrawingVisual();
				viewContainer.Children.Add(drawing);
				coupleMap.Add(drawing, shapeCouple);
				using (var g = drawing.RenderOpen())
				{
					g.DrawLine(pen, new Point(shapeCouple.Item1.Left, shapeCouple.Item1.Top), new Point(shapeCouple.Item2.Left, shapeCouple.Item2.Top));
				}
			}
			DrawingVisual visual = null;
			// Stops after the first hit, so overlapping segments return just one pair.
			HitTestResultCallback callback = x =>
			{
				visual = x.VisualHit as DrawingVisual;
				return HitTestResultBehavior.Stop;
			};
			VisualTreeHelper.HitTest(viewContainer, null, callback,
				new GeometryHitTestParameters(new EllipseGeometry(pt, radius, radius)));
			return visual != null && coupleMap.ContainsKey(visual) ? coupleMap[visual] : null;
		}

		#endregion Private Methods - Converter

		#region Private Methods 4 - Points

		/// <summary>
		/// Depth first, Next before Branch; returns the first element whose MovedX or MovedY is
		/// non-zero.
		/// </summary>
		private static IPipePointsElement FindMovedPoint(IPipePointsElement self)
		{
			if (!self.MovedX.Equals(0) || !self.MovedY.Equals(0))
				return self;

			IPipePointsElement result = null;
			if (self.HasNext)
				result = FindMovedPoint(self.Next);
			if (result == null && self.HasBranch)
				result = FindMovedPoint(self.Branch);
			return result;
		}

		/// <summary>
		/// Clipboard format: a one-entry list holding the junction's Location and its branch under
		/// Points, the same shape ToPoints reads.
		/// </summary>
		private static IList<object> GetCopiedBranchData(IPipePointsElement self)
		{
			var coordinateData = new Dictionary<string, object>
			{
				{ "Left", self.Left },
				{ "Top", self.Top },
			};
			var pointsData = new Dictionary<string, object>
			{
				{ LocationProperty, coordinateData },
				{ PointsProperty, GetSavePointData(self.Branch) },
			};
			return new List<object>
			{
				pointsData
			};
		}

		/// <summary>
		/// Backward (retroactive): self must follow its Previous on the same line; junctions are
		/// then skipped back to the first plain point, or null if a branch start is reached.
		/// Forward: self if plain, else the first plain point along Next, or null at the line's
		/// end.
		/// </summary>
		private static IPipePointsElement GetMoveLineEdgePoint(IPipePointsElement self, bool retroactive)
		{
			if (self == null)
				return null;

			if (retroactive)
			{
				if (!self.HasPrevious || !ReferenceEquals(self.Previous.Next, self))
					return null;
				var previous = self.Previous;
				if (previous.HasBranch)
					return GetMoveLineEdgePoint(self.Previous, true);
				return previous;
			}
			else
			{
				if (!self.HasBranch)
					return self;
				if (self.HasNext)
					return GetMoveLineEdgePoint(self.Next, false);
				return null;
			}
		}

		/// <summary>
		/// Draw-order entries (handle id and element) of the junctions between target and the plain
		/// point before it.
		/// </summary>
		private static IEnumerable<KeyValuePair<int, IPipePointsElement>> GetBranchPointsWithPreviousInterlockInfo(IPipePointsElement target, IPipePointsElement root)
		{
			IPipePointsElement end = null;
			IList<IPipePointsElement> interlocks = new List<IPipePointsElement>();
			TryGetPreviousInterlockingPointsInfo(target, ref end, ref interlocks);
			return GetDrawSequenceWithId(root).Where(x => interlocks.Contains(x.Value));
		}

		/// <summary>
		/// Draw-order entries of the junctions between target and the plain point after it.
		/// </summary>
		private static IEnumerable<KeyValuePair<int, IPipePointsElement>> GetBranchPointsWithNextInterlockInfo(IPipePointsElement target, IPipePointsElement root)
		{
			IPipePointsElement end = null;
			IList<IPipePointsElement> interlocks = new List<IPipePointsElement>();
			TryGetNextInterlockingPointsInfo(target, Line.Trunk, ref end, ref interlocks);
			return GetDrawSequenceWithId(root).Where(x => interlocks.Contains(x.Value));
		}

		/// <summary>
		/// Points of one sub-path: the start itself, then its branch for a junction start, or its
		/// Next otherwise. Junctions met along the way are skipped, because each is drawn as the
		/// start of its own sub-path.
		/// </summary>
		private static IEnumerable<IPipePointsElement> GetPoints(IPipePointsElement self, IPipePointsElement root)
		{
			if (ReferenceEquals(self, root) || !self.HasBranch)
				yield return self;
			IPipePointsElement targetPoint = null;
			if (ReferenceEquals(self, root) && self.HasBranch)
				targetPoint = self.Branch;
			else if (self.HasNext)
				targetPoint = self.Next;
			if (targetPoint != null)
			{
				var list = GetPoints(targetPoint, root);
				foreach (var element in list)
					yield return element;
			}
		}

		/// <summary>
		/// Sub-path starts in preorder: Root and every junction, with a junction's branch searched
		/// before its Next.
		/// </summary>
		private static IEnumerable<IPipePointsElement> GetRootPoints(IPipePointsElement self)
		{
			if (self.Previous == null || self.HasBranch)
				yield return self;
			if (self.HasBranch)
			{
				var branchList = GetRootPoints(self.Branch);
				foreach (var element in branchList)
					yield return element;
			}
			if (self.HasNext)
			{
				var nextList = GetRootPoints(self.Next);
				foreach (var element in nextList)
					yield return element;
			}
		}

		/// <summary>
		/// The saved form is the nested list GetSavePointData builds from Root.
		/// </summary>
		object ISerializableValue.Serialize()
		{
			return GetSavePointsData(Root);
		}

		/// <summary>
		/// One dictionary per element along the Next chain, each with Location {Left, Top}; a
		/// junction also gets Points, holding its branch in the same form.
		/// </summary>
		private static IList<object> GetSavePointData(IPipePointsElement self)
		{
			var result = new List<object>();
			var location = new Dictionary<string, object>();
			location.Add("Left", self.Left);
			location.Add("Top", self.Top);
			var point = new Dictionary<string, object>();
			point.Add(LocationProperty, location);
			if (self.HasBranch)
			{
				var branch = GetSavePointsData(self.Branch);
				point.Add(PointsProperty, branch);
			}
			result.Add(point);
			if (self.HasNext)
				result.AddRange(GetSavePointData(self.Next));
			return result;
		}

		private static IList<object> GetSavePointsData(IPipePointsElement self)
		{
			return GetSavePointData(self);
		}

		/// <summary>
		/// Unlinks an element from its line, joining its previous and next. If it started a branch,
		/// the parent's Branch moves to the next element, or to null. Its own Branch stays
		/// attached.
		/// </summary>
		private static void Pop(IPipePointsElement self)
		{
			var previous = self.Previous;
			var next = self.Next;
			if (previous != null)
			{
				if (ReferenceEquals(previous.Next, self))
					previous.Next = next;
				else
					previous.Branch = next;
			}
			if (next != null)
				next.Previous = previous;
			self.Previous = null;
			self.Next = null;
		}

		/// <summary>
		/// Pops self, then links it between pa and pb. When pa has no Next, or its Next is pb, self
		/// becomes pa.Next; otherwise self becomes pa.Branch. A null pa or pb places self before or
		/// after its one neighbour.
		/// </summary>
		private static void Push(IPipePointsElement self, Tuple<IPipePointsElement, IPipePointsElement> neighbor)
		{
			Pop(self);
			var pa = neighbor.Item1;
			var pb = neighbor.Item2;
			if (pa != null)
			{
				if (!pa.HasNext || ReferenceEquals(pa.Next, pb))
					pa.Next = self;
				else
					pa.Branch = self;
				self.Previous = pa;
			}
			if (pb != null)
			{
				self.Next = pb;
				pb.Previous = self;
			}
		}

		/// <summary>
		/// Clears every link in the subtree below self, depth first; coordinates are left as they
		/// are.
		/// </summary>
		private static void Release(IPipePointsElement self)
		{
			if (self.HasNext)
				Release(self.Next);
			if (self.HasBranch)
				Release(self.Branch);
			self.Previous = null;
			self.Next = null;
			self.Branch = null;
		}

		private static void Scale(IPipePointsElement self, double widthRatio, double heightRatio)
		{
			self.CoreX = NeoLuaHelper.ToInt(self.CoreX * widthRatio);
			self.CoreY = NeoLuaHelper.ToInt(self.CoreY * heightRatio);
			self.MovedX = self.MovedX * widthRatio;
			self.MovedY = self.MovedY * heightRatio;
			self.OffsetX = self.OffsetX * widthRatio;
			self.OffsetY = self.OffsetY * heightRatio;
			if (self.HasNext)
				Scale(self.Next, widthRatio, heightRatio);
			if (self.HasBranch)
				Scale(self.Branch, widthRatio, heightRatio);
		}

		/// <summary>
		/// Fills self from the first dictionary and appends one new element per further dictionary
		/// along Next; a Points entry becomes a branch, filled recursively. Each entry needs a
		/// Location key. A Left/Top that fails conversion leaves the core value unchanged. Returns
		/// the last element built, or null if the list held no dictionaries.
		/// </summary>
		private static IPipePointsElement ToPoints(IList<object> data, IPipePointsElement self)
		{
			var dataTables = data?.OfType<IDictionary<string, object>>();
			if (dataTables == null)
				return null;

			IPipePointsElement previous = null;
			foreach (var dataTable in dataTables)
			{
				var location = (IDictionary<string, object>)dataTable[LocationProperty];
				var current = previous == null ? self : new PipePointsElement();
				if (previous != null)
				{
					current.Previous = previous;
					previous.Next = current;
				}
				if (location.ContainsKey("Left") && PrimitiveValueConverter.TryConvert(location["Left"], out int left))
					current.CoreX = left;
				if (location.ContainsKey("Top") && PrimitiveValueConverter.TryConvert(location["Top"], out int top))
					current.CoreY = top;
				if (dataTable.ContainsKey(PointsProperty))
				{
					var branch = new PipePointsElement { Previous = current };
					current.Branch = branch;
					ConvertData(dataTable[PointsProperty], branch);
				}
				previous = current;
			}
			return previous;
		}

		/// <summary>
		/// Adds the delta to the offsets of self and of everything reachable from it.
		/// </summary>
		private static void Translate(IPipePointsElement self, double deltaX, double deltaY)
		{
			self.OffsetX += deltaX;
			self.OffsetY += deltaY;
			if (self.HasNext)
				Translate(self.Next, deltaX, deltaY);
			if (self.HasBranch)
				Translate(self.Branch, deltaX, deltaY);
		}

		#endregion Private Methods - Points

		#region Private Methods 5 - UpdatePoints

		/// <summary>
		/// Reshapes the junctions after self and, for a trunk move, those before it as well.
		/// </summary>
		private static void UpdateBranchPoints(IPipePointsElement self, double newLeft, double newTop, Line line, bool keepRatio)
		{
			UpdateBranchPoints(self, newLeft, newTop, line, false, keepRatio);
			if (line == Line.Trunk)
			{
				UpdateBranchPoints(self, newLeft, newTop, line, true, keepRatio);
			}
		}

		/// <summary>
		/// Nothing happens unless at least one junction lies between self and a plain end point.
		/// </summary>
		private static void UpdateBranchPoints(IPipePointsElement self, double newLeft, double newTop, Line line, bool retroactive, bool keepRatio)
		{
			IPipePointsElement end = null;
			IList<IPipePointsElement> interlocks = new List<IPipePointsElement>();
			var isInterlockingPath = retroactive ? TryGetPreviousInterlockingPointsInfo(self, ref end, ref interlocks)
				: TryGetNextInterlockingPointsInfo(self, line, ref end, ref interlocks);
			if (isInterlockingPath && end != null)
			{
				if (keepRatio)
					UpdateBranchPointsKeepRatio(self, end, newLeft, newTop, interlocks);
				else
					UpdateBranchPointsKeepDistance(self, end, newLeft, newTop, interlocks);
			}
		}

		/// <summary>
		/// Pairs each junction with the clone's junction of the same handle id (First throws if
		/// none). It moves the junction onto the clone's position through its offsets and replaces
		/// its branch with a clone of the clone's branch.
		/// </summary>
		private static void UpdateBranchPoints(IEnumerable<KeyValuePair<int, IPipePointsElement>> branchPoints, IEnumerable<KeyValuePair<int, IPipePointsElement>> cloneBranchPoints)
		{
			var cloneMap = cloneBranchPoints.ToList();
			foreach (var target in branchPoints.ToList())
			{
				var cloneTarget = cloneMap.First(x => x.Key.Equals(target.Key)).Value;
				target.Value.OffsetX += cloneTarget.Left - target.Value.Left;
				target.Value.OffsetY += cloneTarget.Top - target.Value.Top;

				Release(target.Value.Branch);
				var replicaBranch = cloneTarget.Branch.Clone();
				replicaBranch.Previous = target.Value;
				target.Value.Branch = replicaBranch;
			}
		}

		/// <summary>
		/// Rotates each junction around end by the angle DesignerExtensions.CalculateAngle gives
		/// for self, end and the new position. Each axis is clamped so the junction goes no farther
		/// from end than the new position. The junction's leading branch junctions are reshaped the
		/// same way, and the shift is stored as its offset.
		/// </summary>
		private static void UpdateBranchPointsKeepDistance(IPipePointsElement self, IPipePointsElement end, double newLeft, double newTop, IEnumerable<IPipePointsElement> interlocks)
		{
			var p1 = new Point(self.Left, self.Top);
			var p2 = new Point(end.Left, end.Top);
			var pn = new Point(newLeft, newTop);
			var angle = DesignerExtensions.CalculateAngle(p1, p2, pn);
			foreach (var interlock in interlocks)
			{
				var current = new Point(interlock.Left, interlock.Top);
				var rotation = new RotateTransform(angle, p2.X, p2.Y);
				current = rotation.Transform(current);
				var offsetX = current.X - interlock.Left;
				var offsetY = current.Y - interlock.Top;
				if (Math.Abs(current.X - p2.X) > Math.Abs(pn.X - p2.X))
					offsetX = newLeft - interlock.Left;
				if (Math.Abs(current.Y - p2.Y) > Math.Abs(pn.Y - p2.Y))
					offsetY = newTop - interlock.Top;
				var nextLeft = interlock.Left + offsetX;
				var nextTop = interlock.Top + offsetY;
				UpdateBranchPoints(interlock, nextLeft, nextTop, Line.Branch, false);
				interlock.OffsetX = offsetX;
				interlock.OffsetY = offsetY;
			}
		}

		/// <summary>
		/// Keeps each junction at the same fraction of the way from the moved point to end,
		/// measured on the axis where the junction is farther from self. Example: self (0,0), end
		/// (100,0), junction (25,0), new position (0,40): fraction 0.25, new junction position
		/// (25,30).
		/// </summary>
		private static void UpdateBranchPointsKeepRatio(IPipePointsElement self, IPipePointsElement end, double newLeft, double newTop, IEnumerable<IPipePointsElement> interlocks)
		{
			var originDeltaX = end.Left - self.Left;
			var originDeltaY = end.Top - self.Top;

			var targetDeltaX = end.Left - newLeft;
			var targetDeltaY = end.Top - newTop;
			foreach (var interlock in interlocks)
			{
				var ratio = Math.Abs(interlock.Left - self.Left) >= Math.Abs(interlock.Top - self.Top)
					? (originDeltaX == 0 ? 0 : (double)(interlock.Left - self.Left) / originDeltaX)
					: (originDeltaY == 0 ? 0 : (double)(interlock.Top - self.Top) / originDeltaY);
				var next = new Point();
				next.X = targetDeltaX * ratio + newLeft;
				next.Y = targetDeltaY * ratio + newTop;
				UpdateBranchPoints(interlock, next.X, next.Y, Line.Branch, true);
				// Offsets are set relative to the core position, not added, so repeated calls
				// during one drag replace the previous result.
				interlock.OffsetX = next.X - interlock.CoreX;
				interlock.OffsetY = next.Y - interlock.CoreY;
			}
		}

		/// <summary>
		/// Moves the clone's target by the distance to end, after a Commit so the move starts from
		/// settled positions; with no end the clone is left unchanged.
		/// </summary>
		private static void UpdateCloneMovePoint(int handleId, bool normalOperation, IPipePointsElement end, IPipePointsElement targetClone, PipePointsValue clone)
		{
			if (end == null)
				return;

			var deltaX = end.Left - targetClone.Left;
			var deltaY = end.Top - targetClone.Top;
			clone.Commit();
			clone.MovePoint(handleId, deltaX, deltaY, normalOperation);
		}

		#endregion Private Methods - UpdatePoints

		#region Private Methods 6 - WPF Drawing

		/// <summary>
		/// Bounds of the geometry built from Points and Commands, that is, of the drawn path.
		/// </summary>
		private Rect CalcBounds()
		{
			return CreatePathGeometry(Points, Commands).Bounds;
		}

		/// <summary>
		/// Collects each linked pair as a segment while skipping exclude. A link into exclude is
		/// bridged to exclude's Next, and exclude's own branch is never visited.
		/// </summary>
		private void CollectDrawingCoupleList(IPipePointsElement self, IPipePointsElement exclude, IList<Tuple<IPipePointsElement, IPipePointsElement>> result = null)
		{
			if (result == null)
				result = new List<Tuple<IPipePointsElement, IPipePointsElement>>();

			if (ReferenceEquals(self, exclude))
				return;
			if (self.HasNext)
			{
				IPipePointsElement nextTarget = null;
				if (!ReferenceEquals(self.Next, exclude))
					nextTarget = self.Next;
				else if (self.Next != null && self.Next.HasNext)
					nextTarget = self.Next.Next;
				if (nextTarget != null)
				{
					result.Add(new Tuple<IPipePointsElement, IPipePointsElement>(self, nextTarget));
					CollectDrawingCoupleList(nextTarget, exclude, result);
				}
			}
			if (self.HasBranch)
			{
				IPipePointsElement branchTarget = null;
				if (!ReferenceEquals(self.Branch, exclude))
					branchTarget = self.Branch;
				else if (self.Branch != null && self.Branch.HasNext)
					branchTarget = self.Branch.Next;
				if (branchTarget != null)
				{
					result.Add(new Tuple<IPipePointsElement, IPipePointsElement>(self, branchTarget));
					CollectDrawingCoupleList(branchTarget, exclude, result);
				}
			}
		}

		#endregion Private Methods - WPF Drawing
	}
}
