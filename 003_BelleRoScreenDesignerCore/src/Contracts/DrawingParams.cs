/*
 * Per-call drawing options with value equality; Equals and GetHashCode use the same two
 * properties, so equal values hash alike.
 */
using System;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	public struct DrawingParams : IEquatable<DrawingParams>
	{
		/// <summary>
		/// Null until Draw evaluates the visibility of the element and its ancestors.
		/// </summary>
		public bool? IsVisibleEvaluated { get; set; }
		public bool IsCalledByArrange { get; set; }

		public bool Equals(DrawingParams other)
		{
			return IsVisibleEvaluated == other.IsVisibleEvaluated && IsCalledByArrange == other.IsCalledByArrange;
		}

		public override bool Equals(object obj)
		{
			return obj is DrawingParams other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(IsVisibleEvaluated, IsCalledByArrange);
		}
	}
}
