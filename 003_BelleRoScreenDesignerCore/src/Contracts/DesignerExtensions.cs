using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BelleRo.ScreenDesigner.Core.Editor;
using Bellero.Shared.Helpers;
using Domain.Core.Common;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Helpers of the screen designer: walks over the element and visual trees, typed property
	/// reads, and the angle, point and rounding arithmetic of moving, resizing and rotating.
	/// </summary>
	/// <remarks>
	/// Angles are in degrees and turn as WPF's RotateTransform does: a positive angle turns
	/// clockwise on the screen.
	/// </remarks>
	public static class DesignerExtensions
	{
		private const double FullCircle = 360.0;
		private const double OctantAngle = 45.0;
		private const int Octants = 8;

		public static void DoForAll<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null) throw new ArgumentNullException(nameof(items));
			if (action == null) throw new ArgumentNullException(nameof(action));

			foreach (var item in items)
			{
				action(item);
			}
		}

		#region element tree

		/// <summary>
		/// Gets the container the element is a child of; null for an element placed directly on
		/// the canvas or in a host.
		/// </summary>
		public static IContainerElement GetParent(this IElement element)
		{
			return element is Visual visual ? VisualTreeHelper.GetParent(visual) as IContainerElement : null;
		}

		/// <summary>
		/// Yields the element, then its parent containers up to the outermost one.
		/// </summary>
		/// <remarks>
		/// Generic so that on an element class, which is also a DependencyObject, this overload
		/// is chosen over the visual tree one.
		/// </remarks>
		public static IEnumerable<IElement> EnumerateSelfAndAncestors<T>(this T element)
			where T : class, IElement
		{
			for (IElement current = element; current != null; current = current.GetParent())
			{
				yield return current;
			}
		}

		/// <summary>
		/// Yields the parent containers of the element up to the outermost one.
		/// </summary>
		public static IEnumerable<IElement> EnumerateAncestors(this IElement element)
		{
			for (IElement current = element?.GetParent(); current != null; current = current.GetParent())
			{
				yield return current;
			}
		}

		/// <summary>
		/// Yields each element and, depth-first, the children of the containers among them.
		/// </summary>
		public static IEnumerable<IElement> EnumerateSelfAndDescendants(this IEnumerable<IElement> elements)
		{
			return elements.EnumerateSelfAndDescendants(e => (e as IContainerElement)?.Children);
		}

		/// <summary>
		/// Yields each item and, depth-first, what the selector gives as its children; a null
		/// from the selector means no children.
		/// </summary>
		public static IEnumerable<T> EnumerateSelfAndDescendants<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childrenSelector)
		{
			if (items == null) throw new ArgumentNullException(nameof(items));
			if (childrenSelector == null) throw new ArgumentNullException(nameof(childrenSelector));

			foreach (var item in items)
			{
				yield return item;

				var children = childrenSelector(item);
				if (children == null)
				{
					continue;
				}

				foreach (var descendant in children.EnumerateSelfAndDescendants(childrenSelector))
				{
					yield return descendant;
				}
			}
		}

		public static ScreenCanvas GetScreenCanvas(this IElement element)
		{
			return element.AsVisual()?.FindAncestor<ScreenCanvas>();
		}

		/// <summary>
		/// Gets the element as the Visual that every element is; throws for one that is not.
		/// </summary>
		public static Visual ToVisual(this IElement element) => (Visual)element;

		public static Visual ToVisual(this IElementHost host) => (Visual)host;

		/// <summary>
		/// Gets the element as a Visual, or null.
		/// </summary>
		public static Visual AsVisual(this IElement element) => element as Visual;

		public static Visual AsVisual(this IElementContainer container) => container as Visual;

		public static T To<T>(this IElement element) => (T)element;

		public static T As<T>(this IElement element)
			where T : class
			=> element as T;

		#endregion

		#region visual tree

		/// <summary>
		/// Yields the object and its ancestors, visual parents for visuals and logical parents
		/// otherwise; the walk stops before the first one for which stopAt is true.
		/// </summary>
		public static IEnumerable<DependencyObject> EnumerateSelfAndAncestors(this DependencyObject obj, Func<DependencyObject, bool> stopAt = null)
		{
			for (var current = obj; current != null && stopAt?.Invoke(current) != true; current = GetParentObject(current))
			{
				yield return current;
			}
		}

		/// <summary>
		/// Yields the visual (or logical) ancestors of the object.
		/// </summary>
		/// <remarks>
		/// Generic so that on an element class this overload, which climbs past the element
		/// containers, is chosen over the element tree one.
		/// </remarks>
		public static IEnumerable<DependencyObject> EnumerateAncestors<T>(this T obj)
			where T : DependencyObject
		{
			for (var current = GetParentObject(obj); current != null; current = GetParentObject(current))
			{
				yield return current;
			}
		}

		public static T FindAncestor<T>(this DependencyObject obj)
			where T : class
		{
			return obj == null ? null : GetParentObject(obj).FindSelfOrAncestor<T>();
		}

		public static T FindSelfOrAncestor<T>(this DependencyObject obj)
			where T : class
		{
			for (var current = obj; current != null; current = GetParentObject(current))
			{
				if (current is T found)
				{
					return found;
				}
			}

			return null;
		}

		private static DependencyObject GetParentObject(DependencyObject obj)
		{
			return obj is Visual || obj is Visual3D
				? VisualTreeHelper.GetParent(obj)
				: LogicalTreeHelper.GetParent(obj);
		}

		#endregion

		#region property values

		/// <summary>
		/// Gets the named property converted to T, or T's default when it is missing or does not
		/// convert.
		/// </summary>
		public static T GetValueOrDefault<T>(this IElement element, string propertyName)
		{
			return element.GetValue(propertyName).TryConvert(out T value) ? value : default;
		}

		/// <summary>
		/// Gets the named property converted to T, or null when it is missing or does not
		/// convert.
		/// </summary>
		public static T? GetValueOrNull<T>(this IElement element, string propertyName)
			where T : struct
		{
			return element.GetValue(propertyName).TryConvert(out T value) ? value : (T?)null;
		}

		/// <summary>
		/// Gets a minimum limit, never below the given floor; no limit gives the floor.
		/// </summary>
		public static int ToValidMin(this int? value, int min)
		{
			return value.HasValue ? Math.Max(value.Value, min) : min;
		}

		/// <summary>
		/// Gets a maximum limit, never above the given ceiling; no limit gives the ceiling.
		/// </summary>
		public static int ToValidMax(this int? value, int max)
		{
			return value.HasValue ? Math.Min(value.Value, max) : max;
		}

		#endregion

		#region arithmetic

		/// <summary>
		/// Rounds to the nearest int, halves away from zero.
		/// </summary>
		public static int RoundToInt(this double value)
		{
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public static int? RoundToInt(this double? value)
		{
			return value?.RoundToInt();
		}

		public static bool IsZero(this double value) => DoubleUtil.IsZero(value);

		/// <summary>
		/// Brings the angle into 0 up to but not including 360; -30 gives 330 and 370 gives 10.
		/// </summary>
		public static double To360Angle(this double angle)
		{
			var result = angle % FullCircle;
			return result < 0 ? result + FullCircle : result;
		}

		public static int To360Angle(this int angle)
		{
			var result = angle % (int)FullCircle;
			return result < 0 ? result + (int)FullCircle : result;
		}

		public static double ToRadian(this double angle) => angle * Math.PI / 180.0;

		/// <summary>
		/// Gets the nearest number of 45-degree steps, 0 to 7, of an angle of 0 up to 360.
		/// </summary>
		public static int AngleToOctant(this double angle)
		{
			return (int)Math.Round(angle.To360Angle() / OctantAngle) % Octants;
		}

		/// <summary>
		/// Turns the point by the angle about the origin.
		/// </summary>
		public static Point RotatePoint(this Point point, double angle)
		{
			return point.RotatePoint(angle, new Point(0, 0));
		}

		/// <summary>
		/// Turns the point by the angle about the center.
		/// </summary>
		public static Point RotatePoint(this Point point, double angle, Point center)
		{
			var matrix = Matrix.Identity;
			matrix.RotateAt(angle, center.X, center.Y);
			return matrix.Transform(point);
		}

		public static Point RotatePointRelativeToTheCenterOfRect(this Point point, Rect rect, double angle)
		{
			return point.RotatePoint(angle, rect.Center());
		}

		public static Point Center(this Rect rect)
		{
			return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
		}

		/// <summary>
		/// Gets the signed angle by which p1 must turn about p2 to lie in the direction of pn.
		/// </summary>
		public static double CalculateAngle(Point p1, Point p2, Point pn)
		{
			return Vector.AngleBetween(p1 - p2, pn - p2);
		}

		#endregion

		/// <summary>
		/// Gets a frozen brush of the color, so it can serve as a shared default value.
		/// </summary>
		public static Brush ConvertToBrush(this Color color)
		{
			var brush = new SolidColorBrush(color);
			brush.Freeze();
			return brush;
		}
	}
}
