/*
 * Computes the vertices of a regular polygon or star inscribed in a width by height box, along
 * with the smallest and largest coordinates seen among them. The constructor reads StarShape,
 * NumberOfNodes and InnerRadius through PropertyAccessor and passes them to SetPostions, which
 * fills Positions and PosCounter in a single pass. The properties have private setters, so results
 * are fixed once construction ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BRASANO.Core.Internals
{
    /// <summary>
    /// 対称図形計算クラス.
    /// </summary>
    internal class Symmetric
    {
        /// <summary>
        /// 最大内径.
        /// </summary>
        private const int IR_MAX = 100;

        /// <summary>
        /// 最低内径.
        /// </summary>
        private const int IR_MIN = 0;

        /// <summary>
        /// 最大節点数.
        /// </summary>
        private const int NODE_MAX = 30;

        /// <summary>
        /// 最小節点数.
        /// </summary>
        private const int NODE_MIN = 3;

        /// <summary>
        /// 内径.
        /// </summary>
        public int InnerRadius { get; private set; }

        /// <summary>
        /// 最大幅.
        /// </summary>
        public int MaxX { get; private set; }

        /// <summary>
        /// 最大高さ.
        /// </summary>
        public int MaxY { get; private set; }

        /// <summary>
        /// 最低幅.
        /// </summary>
        public int MinX { get; private set; }

        /// <summary>
        /// 最低高さ.
        /// </summary>
        public int MinY { get; private set; }

        /// <summary>
        /// ポジションカウンタ.
        /// </summary>
        public int PosCounter { get; private set; }

        /// <summary>
        /// ポジション情報.
        /// </summary>
        public IList<Point> Positions { get; private set; }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="width">幅.</param>
        /// <param name="height">高さ.</param>
        /// <param name="symmetric">アトリビュート.</param>
        public Symmetric(int width, int height, object symmetric)
        {
            var symmetricAccessor = PropertyAccessor.Create(symmetric);
            var star = (bool)symmetricAccessor["StarShape"];
            var numberOfNodes = (int)symmetricAccessor["NumberOfNodes"];
            // InnerRadius keeps the raw attribute value; only the copy used for the geometry is
            // clamped to 0..100.
            this.InnerRadius = (int)symmetricAccessor["InnerRadius"];
            this.SetPostions(width, height, numberOfNodes, this.InnerRadius, star);
        }

        /// <summary>
        /// 設定値のガード.
        /// </summary>
        /// <param name="value">制限する値.</param>
        /// <param name="min">最小値.</param>
        /// <param name="max">最大値.</param>
        /// <returns>制限した値.</returns>
        private int forceToRange(int value, int min, int max)
        {
            // Inclusive clamp: used for the node count (3..30) and the inner radius percent
            // (0..100); e.g. 2 nodes become 3.
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// 節点情報を作成する.
        /// </summary>
        /// <param name="width">幅.</param>
        /// <param name="height">高さ.</param>
        /// <param name="numberOfNodes">節点数.</param>
        /// <param name="innerRadius">内径.</param>
        /// <param name="starShape">スター図形にするか.</param>
        private void SetPostions(int width, int height, int numberOfNodes, int innerRadius, bool starShape)
        {
            // Minimums start at the box size and maximums at 0, so the computed points can pull
            // them inward.
            MinX = width;
            MinY = height;
            MaxX = 0;
            MaxY = 0;

            this.PosCounter = this.forceToRange(numberOfNodes, Symmetric.NODE_MIN, Symmetric.NODE_MAX);
            if (starShape)
            {
                // A star alternates outer and inner vertices, so the point count doubles; e.g. 5
                // nodes give 10 points.
                this.PosCounter = this.PosCounter * 2;
            }

            this.Positions = new List<Point>();

            var fWidth = width / 2.0;
            var fHeigth = height / 2.0;
            // Angle step in radians; e.g. 10 points give 36 degrees each.
            var anglePerNode = (Math.PI * 2.0) / this.PosCounter;
            // The inner radius as a fraction of the outer one; e.g. 50 gives 0.5.
            var innerRadiusRatio = this.forceToRange(innerRadius, Symmetric.IR_MIN, Symmetric.IR_MAX) / 100.0;

            double angle = 0.0;
            double nx = 0.0;
            double ny = 0.0;

            // The first point is top centre (angle 0 gives x = half width, y = 0), and later
            // points go clockwise because x uses sin and y subtracts cos, with y growing downward.
            for (int i = 1; i <= this.PosCounter; i++)
            {
                // 位置を求める
                if (starShape)
                {
                    // Even-numbered points are the inner vertices, placed on an ellipse scaled by
                    // innerRadiusRatio about the centre.
                    if (i % 2 == 0)
                    {
                        nx = (1.0 + (Math.Sin(angle) * innerRadiusRatio)) * fWidth;
                        ny = (1.0 - (Math.Cos(angle) * innerRadiusRatio)) * fHeigth;
                    }
                    else
                    {
                        nx = (1.0 + Math.Sin(angle)) * fWidth;
                        ny = (1.0 - Math.Cos(angle)) * fHeigth;
                    }
                }
                else
                {
                    nx = (1.0 + Math.Sin(angle)) * fWidth;
                    ny = (1.0 - Math.Cos(angle)) * fHeigth;
                }

                // 外形を求める
                if (MinX > nx)
                {
                    MinX = (int)nx;
                }
                else if (MaxX < nx)
                {
                    MaxX = (int)nx;
                }

                if (MinY > ny)
                {
                    MinY = (int)ny;
                }
                else if (MaxY < ny)
                {
                    MaxY = (int)ny;
                }

                angle += anglePerNode;

                // Positions に追加する.
                this.Positions.Add(new Point(nx, ny));
            }
        }
    }
}
