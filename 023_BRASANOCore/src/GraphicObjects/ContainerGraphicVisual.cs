/*
 * A designer visual that holds child elements and runs their layout and drawing through a merged
 * bellero script table. It also takes part in drag and undo operations. CreateScript merges
 * Settings, selected View.lua members and the bellero script into one table. ArrangeChild,
 * ArrangeOverride, DrawContainer and PostPaint then invoke members of that table by name. The
 * children collection is created lazily and switches model sync on in InitializeOverride and off
 * in CleanupOverride. Drag, position and undo calls are handed to ContainerExtensions and the
 * shared extension methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;
using BelleRo.ScreenDesigner.Core.Extensions;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using Domain.Core.ScreenDesign;
using BRASANO.Core.Contracts;
using BRASANO.Core.Internals;
using BRASANO.Core.Rendering;
using static System.FormattableString;
using FilePaths = Bellero.ScriptServices.FilePaths;

namespace BRASANO.Core.GraphicObjects
{
    public class ContainerGraphicVisual : GraphicVisualBase, IContainerElement
    {
        #region Fields

        /// <summary>
        /// Stays null until the Children getter first runs. InitializeOverride and CleanupOverride
        /// test for null and skip their work when no collection exists yet.
        /// </summary>
        private ContainerElementsCollection _children;

        #endregion

        #region Properties

        /// <summary>
        /// Returns false here. It is virtual so subclasses can report a different value.
        /// </summary>
        public virtual bool IsGroupObject
        {
            get
            {
                return false;
            }
        }

        public ElementCollection Children
        {
            get
            {
                // VerifyAccess throws when called from a thread other than this visual's
                // dispatcher thread, so the lazy creation below only happens on that thread.
                this.Dispatcher.VerifyAccess();

                // Built once from this ContainerVisual's own visual child collection and an
                // ElementContainer for this visual, then reused on every later access.
                return _children ?? (_children = new ContainerElementsCollection(this, ((ContainerVisual)this).Children, new ContainerElementBase.ElementContainer((Visual)this)));
            }
        }

        #endregion

        #region IContainerElement implementation

        ElementCollection IContainerElement.Children
        {
            get
            {
                // Explicit implementation accesses the "Children" property
                return Children;
            }
        }

        public virtual bool IsElementPositioningAbsolute
        {
            get
            {
                return this.DoesSupportAbsolutionPositioning();
            }
        }

        #endregion

        #region Constructors

        public ContainerGraphicVisual(GraphicObject model)
            : base(model)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Folder segments for finding the bellero script: the layout object folder name followed
        /// by this element's Type.
        /// </summary>
        protected override string[] GetBelleRoScriptFolders()
        {
            return new[]
            {
                FilePaths.LayoutObjectFolderName,
                Type,
            };
        }

        /// <summary>
        /// Later merges overwrite earlier members of the same name: Settings first, then View.lua,
        /// then the bellero script for typeName.
        /// </summary>
        protected override IScriptTable CreateScript(string typeName)
        {
            // Settings and View.lua are looked up by this.Type, while the typeName argument is
            // used only for the bellero script merge.
            var type = this.Type;
            var script = NeoLuaHelper.CreateTable();

            MergeScript("Settings", type, script, FilePaths.LayoutObjectsScriptRootPath);
            MergeViewScript(type, script, FilePaths.LayoutObjectsScriptRootPath);
            // Merged last, so its members replace same-named members from Settings and View.lua.
            MergeBelleRoScript(typeName, script);

            return script;
        }

        /// <summary>
        /// Copies at most four known members from View.lua into the script. "view" becomes "View"
        /// and "postPaint" becomes "PostPaint", the keys the drawing methods look up. A missing
        /// file or a null table leaves the script unchanged.
        /// </summary>
        private static void MergeViewScript(string type, IScriptTable script, params string[] dirs)
        {
            // For a type "Panel", the relative path "Panel\View.lua" is searched across dirs, and
            // null means no directory has it.
            var scriptFilePath =
                FilePaths.GetAnyFilePath(Invariant($@"{type}\View.lua"), dirs);

            if(scriptFilePath == null)
            {
                return;
            }

            var table =
                Bellero.ScriptServices.ScriptProvider.Instance.Get(scriptFilePath, false, true);

            if(table == null)
            {
                return;
            }

            if(table.ContainsKey("arrangeObject"))
            {
                script.SetMemberValue("arrangeObject", table["arrangeObject"].ToValue());
            }

            if(table.ContainsKey("arrange"))
            {
                script.SetMemberValue("arrange", table["arrange"].ToValue());
            }

            // Produces "view", the lowercase key expected in the Lua table, which is stored under
            // the capitalized key "View".
            var viewScriptFunctionName = "View".ToLowerInvariant();

            if(table.ContainsKey(viewScriptFunctionName))
            {
                script.SetMemberValue("View", table[viewScriptFunctionName].ToValue());
            }

            if(table.ContainsKey("postPaint"))
            {
                script.SetMemberValue("PostPaint", table["postPaint"].ToValue());
            }
        }

        /// <summary>
        /// The base handler always runs first. The size fallback below applies only when the parent
        /// is not a container and the host is a ScreenCanvas.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Design-time behavior - when placed directly on the screen, update ActualWidth/Height when Width/Height properties change, and if they are null, use the screen's width/height instead.
            if(this.Parent is IContainerElement)
            {
                return;
            }

            // Any other kind of host leaves ActualWidth and ActualHeight untouched.
            var screen = this.Host as ScreenCanvas;

            if(screen == null)
            {
                return;
            }

            switch(propertyName)
            {
                case nameof(this.Width):
                    // With Width null on a screen whose ScreenWidth is 800, ActualWidth becomes
                    // 800; a set Width is copied as it is.
                    this["ActualWidth"] = this.Width ?? screen.ScreenWidth;
                    break;

                case nameof(this.Height):
                    this["ActualHeight"] = this.Height ?? screen.ScreenHeight;
                    break;
            }
        }

        /// <summary>
        /// Applies bellero arrangment of graphic content.
        /// </summary>
        public void ArrangeChild(IElement child)
        {
            // Skip, if is not required
            if(this.RequireScript == false || child == null)
            {
                // No script work happens when the element does not require a script or when there
                // is no child.
                return;
            }

            var script = this.Script;

            // Explicit method
            if(script.ContainsKey("arrangeObject"))
            {
                // A per-child arrangeObject takes precedence, so arrange is not called when both
                // are defined.
                script.Invoke("arrangeObject", this, child);

                return;
            }

            // Implicit - Apply bellero action, eventually (for example - to support Stack panel layout).
            if(script.ContainsKey("arrange"))
            {
                // Falls back to laying out the whole container with its current ActualWidth and
                // ActualHeight, not just the given child.
                script.Invoke("arrange", this, this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// Runs only the whole-container arrange member. arrangeObject is per child and is reached
        /// only through ArrangeChild.
        /// </summary>
        protected override void ArrangeOverride()
        {
            // Apply bellero action, eventually
            if(this.Script.ContainsKey("arrange"))
            {
                this.Script.Invoke("arrange", this, this.ActualWidth, this.ActualHeight);
            }
        }

        public override void ResetTheme()
        {
            base.ResetTheme();

            // Resets every child that is a GraphicVisualBase. Other children give null from As and
            // are skipped.
            this.Children.DoForAll(c => c.As<GraphicVisualBase>()?.ResetTheme());
        }

        protected override void DrawOverride(DrawingContext dc, DrawingParams drawingParams)
        {
            // Set if it is visible - by data sources if available, otherwise, simple binding or static value

            var isVisible = drawingParams.IsVisibleEvaluated == true;

            // Only an evaluated true counts as visible. Otherwise the base drawing and hit area
            // are skipped.
            if(isVisible)
            {
                base.DrawOverride(dc, drawingParams);
                DrawHitTestArea(dc);
            }

            // Draw children

            foreach(var element in this.Children.OfType<ElementBase>())
            {
                // Children are drawn even when the container is hidden; each receives the same
                // drawingParams and decides for itself.
                element.Draw(drawingParams);
            }

            if(isVisible == false)
            {
                // Container is not visible - do not draw anything
                return;
            }


            // Draw container's graphic
            DrawContainer(dc);

            // Draw custom drawings (after all the children drawings..
            this.PostPaint(dc);
        }

        /// <summary>
        /// Creates one renderer only when View or DesignPaint exists. If both exist, View draws
        /// first and DesignPaint draws over it on the same renderer.
        /// </summary>
        private void DrawContainer(DrawingContext dc)
        {
            var view = Script.ContainsKey("View");
            var designPaint = Script.ContainsKey("DesignPaint");

            if(!view && !designPaint)
            {
                return;
            }

            var graphic = new GraphicRenderer(new Graphic2D(dc));

            if(view)
            {
                // Invoke the 'View' bellero script.
                this.Script.Invoke("View", this, graphic);
            }

            if(designPaint)
            {
                // Invoke the 'DesignPaint' bellero script.
                Script.Invoke("DesignPaint", this, graphic);
            }
        }

        /// <summary>
        /// Runs after the children have been drawn, so anything it paints lies on top of them.
        /// </summary>
        private void PostPaint(DrawingContext dc)
        {
            var postPaint = Script.ContainsKey("PostPaint");

            if(!postPaint)
            {
                return;
            }

            var graphic = new GraphicRenderer(new Graphic2D(dc));

            this.Script.Invoke("PostPaint", this, graphic);
        }

        /// <summary>
        /// Draws the element's hit test area.
        /// </summary>
        protected virtual void DrawHitTestArea(DrawingContext dc)
        {
            // A transparent brush rather than a null brush makes the whole ActualWidth by
            // ActualHeight area hit-testable in WPF without showing anything.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        /// <summary>
        /// Serves two derived values from the host's layout guide-line pen. Both are null when
        /// there is no host or no pen, and every other name goes to the base.
        /// </summary>
        protected override object GetValueOverride(string propertyName)
        {
            if(propertyName == "LayoutGuideLineBrush")
            {
                return ToBrush(this.Host?.LayoutGuideLinePen);
            }

            if(propertyName == "LayoutGuideLineThickness")
            {
                var guideLineThickness = this.Host?.LayoutGuideLinePen?.Thickness;
                // Thickness is cut to an int, so 1.7 becomes 1.
                return guideLineThickness.HasValue ? ((int)guideLineThickness.Value) : (int?)null;
            }

            return base.GetValueOverride(propertyName);
        }

        private static object ToBrush(Pen layoutGuideLinePen)
        {
            if(layoutGuideLinePen == null)
            {
                return null;
            }

            // The pen's brush and dash style are passed for both brush/dash-style argument pairs
            // of a solid BRASANOBrush.
            return new BRASANOBrush(BrushType.Solid, layoutGuideLinePen.Brush, layoutGuideLinePen.DashStyle, layoutGuideLinePen.Brush, layoutGuideLinePen.DashStyle, null);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            var v = visualAdded as Visual;

            // Removals (visualAdded null) pass. An added visual that is not an IElement is
            // detached again before the exception, so it does not remain in the tree.
            if(v != null && !(v is IElement))
            {
                RemoveVisualChild(v);
                throw new InvalidOperationException("Child must be an IElement.");
            }

            // Invalidate the parent to trigger arrange (important when removing graphics object that are not related to custom Lua table).
            this.InvalidateArrange();

            // The base notification runs only after the check and the arrange invalidation.
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        /// <summary>
        /// Position changes are handed to ContainerExtensions with this container as the target.
        /// </summary>
        public bool SetElementPosition(IElement element, Point position)
        {
            return ContainerExtensions.SetElementPosition(this, element, position);
        }

        /// <summary>
        /// Virtual hooks that by default build undo/redo data through the shared container
        /// extension methods.
        /// </summary>
        public virtual UndoRedoDataCollection PrepareUndoRedoDataForElementDrag(DragInfo dragInfo, IList<IElement> elements)
        {
            return this.PrepareUndoRedoDataForDrag(dragInfo, elements);
        }

        public virtual UndoRedoDataCollection PrepareUndoRedoDataForElementPositionalPropertyChange(IList<IElement> elements)
        {
            return this.PrepareUndoRedoDataForPositionalPropertyChange(elements);
        }

        /// <summary>
        /// Empty by default so subclasses can react to the start of a drag.
        /// </summary>
        public virtual void BeginDrag()
        {
        }

        public virtual void EndDrag()
        {
        }

        /// <summary>
        /// Preview and move calls pair up: the PreviewDragResult returned here is the one later
        /// passed to MoveElementTo, and the resize-handle pair below works the same way.
        /// </summary>
        public virtual PreviewDragResult PreviewMoveElementTo(PreviewDragArgs args)
        {
            return ContainerExtensions.PreviewMoveElementTo(this, args);
        }

        public virtual void MoveElementTo(IElement element, PreviewDragResult previewMoveResult)
        {
            ContainerExtensions.MoveElementTo(this, element, previewMoveResult);
        }

        public virtual PreviewDragResult PreviewMoveElementResizeHandleTo(PreviewDragArgs args)
        {
            return ContainerExtensions.PreviewMoveElementResizeHandleTo(this, args);
        }

        public virtual void MoveElementResizeHandleTo(IElement element, PreviewDragResult previewMoveResult)
        {
            ContainerExtensions.MoveElementResizeHandleTo(this, element, previewMoveResult);
        }

        public virtual void NotifyElementDragStateChange(DraggingState draggingState)
        {
        }

        /// <summary>
        /// Model sync is switched on before each child initializes. The base initialization runs
        /// only after all children are done.
        /// </summary>
        protected override void InitializeOverride()
        {
            // Children were added after the Element was constructed -
            // and the children were added when the object was uninitialized (when the application had "broken" designer).
            // Assure correct state of children collection - this collection has synch-ed model children collection enabled now.
            if(_children != null)
            {
                _children.EnableModelChildrenSync = true;

                _children.DoForAll(c =>
                {
                    c.Initialize();
                });
            }

            base.InitializeOverride();
        }

        /// <summary>
        /// Children are cleaned up before the base cleanup, the reverse of the order in
        /// InitializeOverride.
        /// </summary>
        protected override void CleanupOverride()
        {
            // Prevent synchronizing of the children collection with the model children
            // when the visual children are removed while the object is left uninitialized.
            if(_children != null)
            {
                _children.EnableModelChildrenSync = false;

                _children.DoForAll(c =>
                {
                    c.Cleanup();
                });
            }

            base.CleanupOverride();
        }

        #endregion
    }
}
