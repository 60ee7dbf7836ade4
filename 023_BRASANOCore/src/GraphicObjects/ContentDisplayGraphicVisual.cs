/*
 * Renders the content whose id comes from the model's ScreenId or SlideNumber/ContentIdList
 * values, loading its root element lazily on arrange and painting it into this visual's rectangle
 * through a private ContentHost and a VisualBrush. Reload, triggered by the pending flag, loads
 * the root, records its own size and wraps it in the host. ArrangeOverride then pushes sizes and
 * draws. IsCyclic climbs from a host back to the display holding it, so content that includes
 * itself is never loaded. Property changes that alter the id go through InvalidateContent, which
 * clears the cached state and requests a new arrange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;
using Bellero.ScriptServices.Interfaces;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.GraphicObjects
{
    public class ContentDisplayGraphicVisual : GraphicVisualBase
    {
        /// <summary>
        /// Cached result of IsCyclic; null means not yet computed, and InvalidateContent resets it.
        /// </summary>
        private bool? _isCyclic;
        private ContentHost _host;
        /// <summary>
        /// The loaded content's own size: ActualWidth/ActualHeight for ViewBox roots, otherwise its
        /// Width/Height values; null before a load or when the value is absent.
        /// </summary>
        private int? _actualWidth;
        private int? _actualHeight;
        private IList<ContentDisplayGraphicVisual> _nestedContentDisplays;

        protected override bool RequireScript => false;

        public int ContentId { get; private set; }

        public Guid? ContentUniqueId => RootElement?.Cast<GraphicVisualBase>().Model.UniqueId;

        public IContainerElement RootElement { get; private set; }

        public IList<ContentDisplayGraphicVisual> NestedContentDisplays
        {
            get => _nestedContentDisplays ?? Array.Empty<ContentDisplayGraphicVisual>();
            private set => _nestedContentDisplays = value;
        }

        /// <summary>
        /// Starts true so that the first arrange performs the initial load.
        /// </summary>
        private bool _reloadPending = true;

        public ContentDisplayGraphicVisual(GraphicObject model) : base(model)
        {
            ContentId = GetContentId();
        }

        protected override IScriptTable CreateScript(string typeName)
        {
            return null;
        }


        /// <summary>
        /// Clears any previous content before loading, so each early return leaves RootElement null
        /// and DrawOverride falls back to the placeholder text.
        /// </summary>
        private async Task Reload()
        {
            if (!_reloadPending) return;
            // Cleared before the await, so an arrange arriving while the load is in flight skips
            // Reload instead of starting a second load.
            _reloadPending = false;
            RootElement?.Cleanup();
            RootElement = null;
            _actualWidth = null;
            _actualHeight = null;
            _host = null;
            if (DependencyProvider.ContentElementLoader == null) return;
            if (ShouldLoadContent() == false) return;
            // ConfigureAwait(true) resumes on the captured (UI) context, which the following code
            // needs because it creates and touches visuals.
            var rootElement = await DependencyProvider.ContentElementLoader.GetContentRootElementAsync(ContentId).ConfigureAwait(true);
            if (rootElement == null) return;
            // A ViewBox root keeps its natural size here so DrawOverride can scale it to this
            // display's size.
            if (rootElement.Type == "ViewBox")
            {
                _actualWidth = rootElement.ActualWidth;
                _actualHeight = rootElement.ActualHeight;
            }
            else
            {
                _actualWidth = rootElement.GetValueOrNull<int>("Width");
                _actualHeight = rootElement.GetValueOrNull<int>("Height");

            }
            RootElement = rootElement.Cast<IContainerElement>();
            // ReferenceParent links the host back to this display; IsCyclic follows that link to
            // climb from nested content to the display holding it.
            _host = new ContentHost
            {
                Element = RootElement,
                ReferenceParent = this,
            };
            // A snapshot taken at load time; it is rebuilt only by the next Reload.
            NestedContentDisplays = EnumerateNestedDisplays(RootElement).ToList();
            RootElement.Initialize();
        }

        private IEnumerable<ContentDisplayGraphicVisual> EnumerateNestedDisplays(IElement element)
        {
            switch (element)
            {
                case IContainerElement container:
                    return EnumerateNestedContentDisplaysFromContainer(container);
                // A display whose content is loaded is searched through its RootElement, so the
                // list reaches displays nested at any depth.
                case ContentDisplayGraphicVisual { RootElement: { } } display:
                    return EnumerateNestedContentDisplaysFromContainer(display.RootElement);
                default:
                    return Enumerable.Empty<ContentDisplayGraphicVisual>();
            }
        }

        /// <summary>
        /// Depth-first walk: a display is yielded before the displays nested inside it, containers
        /// are only descended, and other children are skipped.
        /// </summary>
        private IEnumerable<ContentDisplayGraphicVisual> EnumerateNestedContentDisplaysFromContainer(IContainerElement container)
        {
            foreach (var child in container.Children)
            {
                var lookNested = false;
                switch (child)
                {
                    case ContentDisplayGraphicVisual display:
                        lookNested = true;
                        yield return display;
                        break;
                    case IContainerElement:
                        lookNested = true;
                        break;
                }
                if (lookNested == false)
                    continue;

                foreach (var nestedDisplay in EnumerateNestedDisplays(child))
                    yield return nestedDisplay;
            }
        }

        /// <summary>
        /// Being async void, arrange returns at the first await; the sizing and Draw below run once
        /// the load completes.
        /// </summary>
        protected override async void ArrangeOverride()
        {
            if (_reloadPending)
                await Reload().ConfigureAwait(true);
            if (RootElement == null)
                return;
            // A Grid root is given this display's size so it lays out to fill it; other roots keep
            // their own recorded size when known and take this size only as a fallback.
            if (RootElement.Type == "Grid")
            {
                RootElement["ActualWidth"] = ActualWidth;
                RootElement["ActualHeight"] = ActualHeight;
            }
            else
            {
                RootElement["ActualWidth"] = _actualWidth ?? ActualWidth;
                RootElement["ActualHeight"] = _actualHeight ?? ActualHeight;
            }
            _host.Width = ActualWidth;
            _host.Height = ActualHeight;
            Draw();
        }

        protected override void DrawOverride(DrawingContext dc, DrawingParams drawingParams)
        {
            if (dc == null)
                throw new ArgumentNullException(nameof(dc));
            var renderingRect = new Rect(0, 0, ActualWidth, ActualHeight);
            // Areas of 1 pixel or less draw nothing at all, not even the hit-test fill.
            if (renderingRect.Width <= 1 || renderingRect.Height <= 1)
                return;
            if (drawingParams.IsVisibleEvaluated != true)
                return;
            // The transparent fill makes the whole rectangle hit-testable, even where the content
            // leaves gaps.
            DrawHitTestArea(dc);
            if (RootElement == null)
            {
                DrawDefaultContent(dc, renderingRect);
                DrawBorderRect(dc, renderingRect);
                return;
            }
            RootElement.Draw(drawingParams);
            // The brush paints the host unstretched from the top-left, so any scaling has to come
            // from the transform set below.
            var brush = new VisualBrush(_host)
            {
                TileMode = TileMode.None,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewboxUnits = BrushMappingMode.Absolute,
            };
            if (RootElement.Type == "ViewBox")
            {
                // Example: content 800 wide shown in a display 400 wide gives scaleX = 400 / 800 =
                // 0.5.
                var scaleX = (_actualWidth == null || DoubleUtil.IsZero(_actualWidth.Value)) ? ActualWidth : (double)ActualWidth / _actualWidth.Value;
                var scaleY = (_actualHeight == null || DoubleUtil.IsZero(_actualHeight.Value)) ? ActualHeight : (double)ActualHeight / _actualHeight.Value;
                var scaleTransform = new ScaleTransform(scaleX, scaleY);
                RootElement.To<DrawingVisual>().Transform = scaleTransform;
            }
            dc.DrawRectangle(brush, null, renderingRect);
            DrawBorderRect(dc, renderingRect);
        }

        /// <summary>
        /// Insets the rectangle by half the pen thickness so the stroke lies inside it. Example:
        /// thickness 2 gives markers = -1, shrinking each side by 1. The guidelines snap the stroke
        /// to device pixels.
        /// </summary>
        private void DrawBorderRect(DrawingContext dc, Rect rect)
        {
            var pen = Host?.LayoutGuideLinePen;
            if (pen == null)
                return;
            var markers = -pen.Thickness / 2;
            rect.Inflate(markers, markers);
            var guidlines = new GuidelineSet(new [] {rect.X + markers, rect.Right + markers}, new [] {rect.Y + markers, rect.Bottom + markers});
            dc.PushGuidelineSet(guidlines);
            dc.DrawRectangle(null, pen, rect);
            dc.Pop();
        }

        private void DrawHitTestArea(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        /// <summary>
        /// Content loads only for a positive id that is not cyclic, and only when the model is
        /// either not a system object or is removable.
        /// </summary>
        private bool ShouldLoadContent()
        {
            if (ContentId <= 0)
                return false;
            if (IsCyclic())
                return false;
            return (Model.IsSystem == false || Model.IsRemovable);
        }

        private void DrawDefaultContent(DrawingContext dc, Rect rect)
        {
            dc.DrawRectangle(Brushes.Black, null, rect);
            var text = GetDefaultText();
            // With centered alignment the text is centered on the point's X, so X is the middle of
            // the rect and Y leaves equal space above and below.
            var point = new Point(rect.X + rect.Width / 2, rect.Y + (rect.Height - text.Height) / 2);
            // The clip keeps text wider than the area from drawing outside it.
            dc.PushClip(new RectangleGeometry(rect));
            try
            {
                dc.DrawText(text, point);
            }
            finally
            {
                dc.Pop();
            }
        }

        private FormattedText GetDefaultText()
        {
            var typeface = new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, FontStretches.Normal);
            var dpiScale = VisualTreeHelper.GetDpi(this);
            // System objects, and displays not hosted directly on a ScreenCanvas, show a neutral
            // label; otherwise the label reports the content id that failed to load.
            return new FormattedText(IsSystem || !(Host is ScreenCanvas) ? "Screen Area" : "Error Content: " + ContentId, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, SystemFonts.MessageFontSize, Brushes.White, dpiScale.PixelsPerDip)
            {
                TextAlignment = TextAlignment.Center,
            };
        }

        /// <summary>
        /// Walks up the visual tree. At each ContentHost it records the host element's id and jumps
        /// to the display holding it. At a ScreenCanvas it records the canvas UniqueId and stops.
        /// Any id seen twice means the content contains itself. The result is cached.
        /// </summary>
        private bool IsCyclic()
        {
            if (_isCyclic != null)
                return _isCyclic.Value;
            var parent = VisualParent;
            var result = false;
            var ids = new HashSet<Guid>();
            while (parent != null)
            {
                if (parent is ContentHost host)
                {
                    if (ids.Add(host.Element.Id) == false)
                    {
                        result = true;
                        break;
                    }
                    parent = host.ReferenceParent;
                    continue;
                }
                if (parent is ScreenCanvas canvas)
                {
                    if (canvas.UniqueId is Guid guid && ids.Add(guid) == false)
                        result = true;
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            _isCyclic = result;
            return result;
        }


        protected override void OnPropertyChanged(string propertyName)
        {
            // Any key beginning with ContentIdList counts, since slide displays read per-slide
            // entries such as ContentIdList.2.
            if (propertyName == "ScreenId" || propertyName == "SlideNumber" || propertyName.StartsWith("ContentIdList", StringComparison.Ordinal))
            {
                ContentId = GetContentId();
                InvalidateContent();
            }
            base.OnPropertyChanged(propertyName);
        }

        private int GetContentId()
        {
            if (Model.SubType == "SlideContentDisplay")
            {
                var slideValue = Model.GetValue("SlideNumber");
                // A bound value uses its FallbackValue. Example: SlideNumber 3 gives index 2 and
                // reads ContentIdList.2; a missing value or 0 gives -1, so the id is 0 and nothing
                // loads.
                var slideNumber = (slideValue is BindingValue slideBinding ? (int)slideBinding.FallbackValue : (int)(slideValue ?? 0)) - 1;
                if (slideNumber < 0)
                    return 0;
                return Model.GetValueOrDefault("ContentIdList." + slideNumber, 0);
            }

            var contentId = Model.GetValue("ScreenId");
            if (contentId is BindingValue binding)
                contentId = binding.FallbackValue;
            if (contentId == null)
                return 0;
            PrimitiveValueConverter.TryConvert<int>(contentId, out var result);
            return result;
        }


        /// <summary>
        /// Resets the cycle cache and marks a reload; the requested arrange then runs
        /// ArrangeOverride, which performs the Reload.
        /// </summary>
        public void InvalidateContent()
        {
            _isCyclic = null;
            _reloadPending = true;
            RootElement?.Cleanup();
            RootElement = null;
            InvalidateArrange();
        }

        /// <summary>
        /// Its guide pen is always null and sets are ignored, so elements that read their host's
        /// pen, as DrawBorderRect does, draw no guide border inside hosted content.
        /// </summary>
        private sealed class ContentHost : SingleElementHostBase
        {
            public override Pen LayoutGuideLinePen
            {
                get => null;
                set { }
            }

            public Visual ReferenceParent { get; set; }
        }
    }
}
