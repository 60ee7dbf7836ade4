/*
 * Computes the rectangle an image occupies inside a layout box for each proportional mode. Mode,
 * horizontal alignment and vertical alignment arrive as integers in a PropertyAccessor and are
 * compared with name-to-value mappings read from script globals once, in the constructor.
 * ApplyProportionalMode turns the mode number back into its name and calls the matching function.
 * Each function returns a Rect in the same coordinates as pointX and pointY, and that Rect may
 * extend past the box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Bellero.ScriptServices;


namespace BRASANO.Core.Internals
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    internal class ProportionalModeHelper
    {
        /// <summary>
        /// Mode names mapped to their layout functions; a name with no entry here falls back to the
        /// plain box.
        /// </summary>
        private readonly IDictionary<string, Func<BRASANOImage, int, int, int, int, PropertyAccessor, Rect>>
            _applyProportionalModeFunc;

        private readonly IDictionary<string, object> _horizontalAlignmentDictionary;
        private readonly IDictionary<string, object> _proportionalModeDictionary;
        private readonly IDictionary<string, object> _verticalAlignmentDictionary;

        /// <summary>
        /// Alignment numbers are looked up in the script mappings on every use, not fixed in code.
        /// </summary>
        private int HorizontalAlignmentCenter => (int) _horizontalAlignmentDictionary["Center"];
        private int HorizontalAlignmentRight => (int) _horizontalAlignmentDictionary["Right"];
        private int VerticalAlignmentBottom => (int) _verticalAlignmentDictionary["Bottom"];
        private int VerticalAlignmentCenter => (int) _verticalAlignmentDictionary["Center"];

        public ProportionalModeHelper(IScriptProvider scriptAccessor)
        {
            _applyProportionalModeFunc = new Dictionary<string, Func<BRASANOImage, int, int, int, int, PropertyAccessor, Rect>>
            {
                {"None", ProportionalModeNone},
                {"Stretch", ProportionalModeStretch},
                {"ProportionalStretch", ProportionalModeProportionalStretch},
                {"Uniform", ProportionalModeUniform},
                {"UniformToFill", ProportionalModeUniformToFill}
            };

            _proportionalModeDictionary = scriptAccessor.GetGlobal("ProportionalMode").Mapping();
            _horizontalAlignmentDictionary = scriptAccessor.GetGlobal("HorizontalAlignment").Mapping();
            _verticalAlignmentDictionary = scriptAccessor.GetGlobal("VerticalAlignment").Mapping();
        }

        public Rect ApplyProportionalMode(BRASANOImage image, PropertyAccessor imageLayout, int pointX, int pointY, int width, int height)
        {
            // Negative sizes are clamped to 0 before any mode sees them.
            var w = width < 0 ? 0 : width;
            var h = height < 0 ? 0 : height;

            if (imageLayout == null)
            {
                // Without layout properties the image simply fills the box.
                return new Rect(pointX, pointY, w, h);
            }

            // Reverse lookup: finds the mode name whose script value equals the layout's number;
            // no match gives null, which becomes an empty string that is not in the table.
            var key = _proportionalModeDictionary.FirstOrDefault(x => (int) x.Value == (int) imageLayout["ProportionalMode"]).Key ?? string.Empty;

            Func<BRASANOImage, int, int, int, int, PropertyAccessor, Rect> func;

            return _applyProportionalModeFunc.TryGetValue(key, out func)
                       ? func(image, pointX, pointY, w, h, imageLayout)
                       : new Rect(pointX, pointY, w, h);
        }

        /// <summary>
        /// Keeps the image's own size and only aligns it; left and top need no branch because the
        /// start is already pointX, pointY. A larger image gets a negative shift, e.g. width 100
        /// with image width 160 aligned right gives startX = pointX - 60.
        /// </summary>
        private Rect ProportionalModeNone(BRASANOImage image, int pointX, int pointY, int width, int height, PropertyAccessor imageLayout)
        {
            var startX = pointX;
            var startY = pointY;
            var imageSize = image.getSize();

            if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentRight)
            {
                // Right and bottom alignment are measured from pointX and pointY like the other
                // alignments.
                startX += width - imageSize.Width;
            }
            else if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentCenter)
            {
                startX += (width - imageSize.Width) / 2;
            }

            if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentBottom)
            {
                startY += height - imageSize.Height;
            }
            else if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentCenter)
            {
                startY += (height - imageSize.Height) / 2;
            }

            return new Rect(startX, startY, imageSize.Width, imageSize.Height);
        }

        private Rect ProportionalModeProportionalStretch(BRASANOImage image, int pointX, int pointY, int width, int height, PropertyAccessor imageLayout)
        {
            var imageSize = image.getSize();
            // Compares aspect ratios: a box wider than the image fits by height, otherwise by
            // width. E.g. box 200x100 with a square image gives nratio 2 > 1, so w = 100 and h =
            // 100, anchored at the top-left.
            var ratio = (double)imageSize.Width / imageSize.Height;
            var nratio = width / (double)height;

            var w = width;
            var h = height;

            if (nratio > ratio)
            {
                // The int cast truncates, e.g. 133.3 becomes 133.
                w = (int) (height * ratio);
            }
            else
            {
                h = (int) (width / ratio);
            }

            return new Rect(pointX, pointY, w, h);
        }

        /// <summary>
        /// Fills the box exactly, ignoring image size and alignment.
        /// </summary>
        private Rect ProportionalModeStretch(BRASANOImage image, int pointX, int pointY, int width, int height, PropertyAccessor imageLayout)
        {
            return new Rect(pointX, pointY, width, height);
        }

        /// <summary>
        /// Same fit as ProportionalStretch, but the leftover space on the shrunken axis is split by
        /// alignment. E.g. box 200x100, square image, centered: w = 100 and startX = pointX + 50.
        /// </summary>
        private Rect ProportionalModeUniform(BRASANOImage image, int pointX, int pointY, int width, int height, PropertyAccessor imageLayout)
        {
            var imageSize = image.getSize();
            var ratio = (double)imageSize.Width / imageSize.Height;
            var nratio = width / (double)height;

            var startX = pointX;
            var startY = pointY;
            var w = width;
            var h = height;

            if (nratio > ratio)
            {
                w = (int) (height * ratio);

                if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentRight)
                {
                    startX += width - w;
                }
                else if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentCenter)
                {
                    startX += (width - w) / 2;
                }
            }
            else
            {
                h = (int) (width / ratio);

                if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentBottom)
                {
                    startY += height - h;
                }
                else if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentCenter)
                {
                    startY += (height - h) / 2;
                }
            }

            return new Rect(startX, startY, w, h);
        }

        /// <summary>
        /// Covers the whole box while keeping the aspect ratio, so one side overflows and the start
        /// moves back by the overflow. E.g. box 200x100 with a square image gives h = 200; bottom
        /// gives startY = pointY - 100, center gives pointY - 50.
        /// </summary>
        private Rect ProportionalModeUniformToFill(BRASANOImage image, int pointX, int pointY, int width, int height, PropertyAccessor imageLayout)
        {
            var imageSize = image.getSize();
            var ratio = (double)imageSize.Width / imageSize.Height;
            var nratio = width / (double)height;

            var w = width;
            var h = height;
            var startX = pointX;
            var startY = pointY;

            if (nratio > ratio)
            {
                h = (int) (width / ratio);

                if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentBottom)
                {
                    startY += -(h - height);
                }
                else if ((int) imageLayout["VerticalAlignment"] == VerticalAlignmentCenter)
                {
                    startY += -(h - height) / 2;
                }
            }
            else
            {
                w = (int) (height * ratio);

                if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentRight)
                {
                    startX += -(w - width);
                }
                else if ((int) imageLayout["HorizontalAlignment"] == HorizontalAlignmentCenter)
                {
                    startX += -(w - width) / 2;
                }
            }

            return new Rect(startX, startY, w, h);
        }
    }
}
