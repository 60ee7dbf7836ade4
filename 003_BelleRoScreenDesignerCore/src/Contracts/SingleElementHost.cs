/*
 * Single-element host whose layout-guide pen falls back to a shared dashed default until one is
 * set; setting a pen invalidates the host so it renders again.
 */
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// <see cref="IElementHost"/> implementation that hosts a single element.
	/// </summary>
	public class SingleElementHost : SingleElementHostBase
	{
		public override Pen LayoutGuideLinePen { get => _layoutGuideLinePen ?? DefaultLayoutPen; set { _layoutGuideLinePen = value; Invalidate(); } }

		public static readonly Pen DefaultLayoutPen = GetDefaultLayoutPen();
		private Pen _layoutGuideLinePen;

		private static Pen GetDefaultLayoutPen()
		{
			var layoutPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 255, 255)), 0.5)
			{
				DashStyle = new DashStyle(new[] {3.0, 3.0}, 1.0)
			};
			// Freezing makes the shared static pen read-only so every host can use it.
			layoutPen.Freeze();
			return layoutPen;
		}

		public SingleElementHost()
		{
		}
	}
}
