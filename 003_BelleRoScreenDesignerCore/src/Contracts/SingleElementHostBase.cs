using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// <see cref="IElementHost"/> implementation that hosts a single element.
	/// </summary>
	public abstract class SingleElementHostBase : FrameworkElement, IElementHost
	{
		#region DependencyProperties

		/// <summary>
		/// Registers the Element dependency property
		/// </summary>
		public static readonly DependencyProperty ElementProperty =
			DependencyProperty.Register(nameof(Element), typeof(IElement),
				typeof(SingleElementHostBase), new FrameworkPropertyMetadata(null, OnElementChanged), ValidateElement);
		#endregion

		/// <summary>
		/// Gets/sets the element.
		/// </summary>
		public IElement Element
		{
			get => (IElement)GetValue(ElementProperty);
			set => SetValue(ElementProperty, value);
		}

		public abstract Pen LayoutGuideLinePen { get; set; }

		/// <summary>
		/// Gets the count of visual children.
		/// </summary>
		protected override int VisualChildrenCount => Element != null ? 1 : 0;

		/// <summary>
		/// Used to get the visual child at the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Child visual at the given index.</returns>
		protected override Visual GetVisualChild(int index)
		{
			// There is exactly one child at index 0, and only while an element is set.
			if (Element == null || index > 0)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}

			return Element.To<Visual>();
		}

		/// <summary>
		/// Validate the element as it gets set.
		/// </summary>
		/// <param name="value">Value for the element.</param>
		/// <returns>true to indicate that the new value is valid; false otherwise</returns>
		private static bool ValidateElement(object value)
		{
			// Only an element that is a Visual can be hosted, since it is added as a visual child.
			return value == null || value is Visual;
		}

		/// <summary>
		/// Used to externally notify the host that elements bouds have changed so that host can do necessary actions on its own.
		/// </summary>
		public void NotifyElementsBoundsChanged()
		{
			Invalidate(false);
		}

		/// <summary>
		/// Used to externally notify the host that elements collection have changed.
		/// </summary>
		public void NotifyElementsCollectionChanged(ElementCollectionChangedEventArgs e)
		{
			Invalidate(false);
		}

		/// <summary>
		/// Gets called when the Element property is being changed.
		/// </summary>
		/// <param name="d">DependnecyObject.</param>
		/// <param name="e">Event Args.</param>
		private static void OnElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var elementHost = (SingleElementHostBase)d;
			if (e.OldValue is Visual previousElement)
			{
				elementHost.RemoveVisualChild(previousElement);
				elementHost.RemoveLogicalChild(previousElement);
			}

			if (e.NewValue is not Visual newElement)
			{
				return;
			}

			// An element can have only one visual parent, so it is taken from another host first.
			var hostOfNewElement = newElement.EnumerateAncestors().OfType<SingleElementHostBase>().FirstOrDefault();
			if (hostOfNewElement == elementHost)
			{
				// Already hosted here; adding it again would be rejected by WPF.
				return;
			}

			if (hostOfNewElement != null)
			{
				hostOfNewElement.RemoveVisualChild(newElement);
				hostOfNewElement.RemoveLogicalChild(newElement);
			}

			elementHost.AddVisualChild(newElement);
			elementHost.AddLogicalChild(newElement);

			// update the element size to the host size
			elementHost.ApplySize();
		}

		/// <summary>
		/// Applies the current available size to the element.
		/// </summary>
		private void ApplySize()
		{
			if (Element == null)
			{
				return;
			}

			// arrange.
			Element.Width = (int)ActualWidth;
			Element.Height = (int)ActualHeight;
			InvalidateVisual();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			ApplySize();
			base.OnRenderSizeChanged(sizeInfo);
		}

		/// <summary>
		/// Invalidates the entire host's contents.
		/// </summary>
		/// <param name="redrawElements">Whether to redraw elements as well.</param>
		public void Invalidate(bool redrawElements = false)
		{
			// Everything is redrawn through OnRender, so redrawElements has no effect.
			InvalidateVisual();
		}

		/// <summary>
		/// Performs actions when rendering.
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// The element draws into its own visual and the host draws nothing itself.
			Element?.Draw();
		}

		public void InvalidateElement(IElement element, bool measure)
		{
			// The host redraws everything whichever element or measure flag is passed.
			Invalidate();
		}
	}

}
