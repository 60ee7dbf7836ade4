/*
 * An abstract FrameworkElement that redraws when the canvas's selection changes. In OnRender it
 * prepares a shared pen, then hands the drawing to a subclass through DrawHandles. The Enabled,
 * Stroke and Fill setters trigger a redraw only when the value actually changes. Stroke also
 * discards the cached pen, so the next render builds a new one with the new brush.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using System.Collections.Specialized;
using System;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    abstract class SelectionLayerBase : FrameworkElement
    {
        static SelectionLayerBase()
        {
            // AllowDrop defaults to true for this layer and its subclasses.
            AllowDropProperty.OverrideMetadata(typeof(SelectionLayerBase), new FrameworkPropertyMetadata(true));
        }

        private bool _enabled = true;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                this.InvalidateVisual();
            }
        }

        protected Brush? StrokeField = Brushes.Orange;
        public virtual Brush? Stroke
        {
            get => StrokeField;

            set
            {
                if (StrokeField == value) return;
                StrokeField = value;
                // Setting Pen to null makes OnRender build a new pen from the new Stroke.
                Pen = null;
                if (Enabled)
                    this.InvalidateVisual();
            }
        }

        protected Brush? FillField = Brushes.White;
        public virtual Brush? Fill
        {
            get => FillField;

            set
            {
                if (FillField == value) return;
                FillField = value;
                // Skipped while disabled because nothing is drawn then, and setting Enabled back
                // to true invalidates anyway.
                if (Enabled)
                    this.InvalidateVisual();
            }
        }

        protected SelectionLayerBase(ScreenCanvas screenCanvas)
        {
            ScreenCanvas = screenCanvas ?? throw new ArgumentNullException(nameof(screenCanvas));
            ScreenCanvas.SelectionChanged += OnSelectionChanged;
        }

        public void Invalidate() => InvalidateVisual();

        private void OnSelectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Invalidate();

        protected Pen? Pen { get; set; }
        protected ScreenCanvas ScreenCanvas { get; }

        protected const double HandleSize = 8.0d;

        protected override void OnRender(DrawingContext drawingContext)
        {
            // OnRenderBegin runs on every render, even when the layer is disabled or nothing is
            // selected.
            OnRenderBegin();
            if (Enabled)
            {
                var selected = ScreenCanvas.SelectedItems;
                // These early returns also skip base.OnRender.
                if (selected.Count == 0) return;
                // Only the first selected item's ancestors are checked; if any of them is hidden,
                // no handles are drawn at all.
                if (selected[0].EnumerateAncestors().Any(p => !p.IsVisible)) return;

                Pen ??= new Pen(Stroke, 1);
                // The thickness is divided by the zoom so the line stays one screen unit wide; at
                // zoom 4 it is 0.25.
                Pen.Thickness = 1 / ScreenCanvas.ZoomPanController.Zoom;
                DrawHandles(drawingContext);
            }
            base.OnRender(drawingContext);
        }

        protected abstract void DrawHandles(DrawingContext drawingContext);
        protected virtual void OnRenderBegin() { }
    }
}
