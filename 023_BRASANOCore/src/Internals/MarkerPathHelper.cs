/*
 * Draws a marker shape at each point of a path that lies in or near a w-by-h area, and picks both
 * the shape and the brush from one integer marker type. Draw picks a shape routine through
 * DrawImpOf. The routines pass no brush or pen of their own, so SetBrush and SetPen on the same
 * graphics object supply those settings. Types 1 to 4 and 5 to 8 map to the same ellipse,
 * triangle, square and spade shapes but get different brushes. Types 0, 9 and any unknown type
 * draw a cross.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASANO.Core.Contracts;
using BRASANO.Core.Rendering;
namespace BRASANO.Core.Internals
{
    internal static class MarkerPathHelper
    {
        /// <summary>
        /// The x and y arguments shift path coordinates into the target space, while w and h only
        /// bound which points are visible.
        /// </summary>
        internal static void Draw(IGraphic2D g2d, IPath path, int x, int y, int w, int h, int type)
        {
            var impOf = DrawImpOf(type);
            // Elements are read by index from 0 to GetElementCount() - 1 and tested in the path's
            // own coordinates, before x and y are added.
            foreach (var p in from i in Enumerable.Range(0, path.GetElementCount()) select path.GetElementAt(i) into p where IsVisible(p.X, p.Y, w, h, _offset) select p)
            {
                // The 7-by-7 box starts 4 pixels up and left of the point, so it sits roughly
                // centered on it. For example, point (10, 20) with x = 100 and y = 50 gives a box
                // at (106, 66).
                impOf(g2d, x + p.X - _offset, y + p.Y - _offset, markerSize, markerSize);
            }
        }

        internal static void SetBrush(IGraphic2D g2d, IBrush fill, IBrush noBrush, int type)
        {
            g2d.SetBrush(BrushOf(type, fill, noBrush));
        }

        internal static void SetPen(IGraphic2D g2d, IBrush border)
        {
            g2d.SetPen(border, 2, null, 2, 0);
        }

        /// <summary>
        /// Types 0 to 4 get fill, and 5 to 9 or any other value get noBrush. Type 5 therefore draws
        /// the same ellipse as type 1, but with the other brush.
        /// </summary>
        private static IBrush BrushOf(int type, IBrush fill, IBrush noBrush)
        {
            switch (type)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                    return fill;
                default:
                    return noBrush;
            }
        }

        /// <summary>
        /// Draws the two diagonals of the w-by-h box. It is also the fallback for any type without
        /// a drawActions entry.
        /// </summary>
        private static void DrawCross(IGraphic2D g2d, int x, int y, int w, int h)
        {
            g2d.DrawLine(x, y, x + w, y + h);
            g2d.DrawLine(x, y + h, x + w, y);
        }

        private static void DrawEllipse(IGraphic2D g2d, int x, int y, int w, int h)
        {
            g2d.DrawEllipse(x, y, w, h);
        }

        private static Action<IGraphic2D, int, int, int, int> DrawImpOf(int type)
        {
            // Unknown types such as -1 or 10 fall back to a cross instead of throwing, because
            // drawActions holds only keys 0 to 9.
            return !drawActions.ContainsKey(type) ? (g2d, x, y, w, h) => DrawCross(g2d, x, y, w, h) : drawActions[type];
        }

        /// <summary>
        /// The w and h arguments are ignored. The spade's size comes from the fixed path, whose
        /// coordinates run from 0 to 6 and so fit the 7-pixel marker box; MoveDx and MoveDy shift
        /// it from x and y.
        /// </summary>
        private static void DrawSpade(IGraphic2D g2d, int x, int y, int w, int h)
        {
            g2d.DrawPath((object)spade, x + spade.MoveDx, y + spade.MoveDy);
        }

        private static void DrawSquare(IGraphic2D g2d, int x, int y, int w, int h)
        {
            g2d.DrawRectangle(x, y, w, h, 0, 0, 0, 0, 1);
        }

        /// <summary>
        /// Like DrawSpade, this ignores w and h and draws the fixed triangle path shifted by its
        /// MoveDx and MoveDy.
        /// </summary>
        private static void DrawTriangle(IGraphic2D g2d, int x, int y, int w, int h)
        {
            g2d.DrawPath((object)triangle, x + triangle.MoveDx, y + triangle.MoveDy);
        }

        /// <summary>
        /// The bounds are strict. With offset 4, a point is kept for x from -3 to w + 3, and
        /// likewise for y, so points just outside the area still draw the part of their marker that
        /// falls inside.
        /// </summary>
        private static bool IsVisible(int x, int y, int w, int h, int offset)
        {
            return x > -offset && x < w + offset && y > -offset && y < h + offset;
        }

        /// <summary>
        /// (7 + 2) / 2 with integer division gives 4, half the marker plus half its stroke. Reading
        /// the constants declared further down works because constants are compile-time values, not
        /// fields filled in declaration order.
        /// </summary>
        private static readonly int _offset = (markerSize + markerStrokeSize) / 2;

        /// <summary>
        /// Each shape appears twice: at k and k + 4 for keys 1 to 4, and the cross at 0 and 9. The
        /// key picks the shape, and BrushOf separately picks the brush.
        /// </summary>
        private static readonly IDictionary<int, Action<IGraphic2D, int, int, int, int>> drawActions = new Dictionary<int, Action<IGraphic2D, int, int, int, int>>
        {
            { 
                1, 
                new Action<IGraphic2D, int, int, int, int>(DrawEllipse)
            }, 
            { 
                5, 
                new Action<IGraphic2D, int, int, int, int>(DrawEllipse)
            }, 
            { 
                2, 
                new Action<IGraphic2D, int, int, int, int>(DrawTriangle)
            }, 
            { 
                6, 
                new Action<IGraphic2D, int, int, int, int>(DrawTriangle)
            }, 
            { 
                3, 
                new Action<IGraphic2D, int, int, int, int>(DrawSquare)
            }, 
            { 
                7, 
                new Action<IGraphic2D, int, int, int, int>(DrawSquare)
            }, 
            { 
                4, 
                new Action<IGraphic2D, int, int, int, int>(DrawSpade)
            }, 
            { 
                8, 
                new Action<IGraphic2D, int, int, int, int>(DrawSpade)
            }, 
            { 
                0, 
                new Action<IGraphic2D, int, int, int, int>(DrawCross)
            }, 
            {
                9,
                DrawCross
            }
        };

        private const int markerSize = 7;

        private const int markerStrokeSize = 2;

        /// <summary>
        /// Coordinates span 0 to 6 on each axis, inside the 7-pixel marker, and DrawSpade draws
        /// this path unscaled.
        /// </summary>
        private static readonly IPath spade = new PathPrimitive(new[]
                                                                {
                                                                    0,
                                                                    3,
                                                                    3,
                                                                    6,
                                                                    6,
                                                                    3,
                                                                    3,
                                                                    0
                                                                }, "MLLLz", 1, 1);

        private static readonly IPath triangle = new PathPrimitive(new[]
                                                                   {
                                                                       0,
                                                                       5,
                                                                       3,
                                                                       0,
                                                                       6,
                                                                       5
                                                                   }, "MLLz", 1, 1);
    }
}
