/*
 * GraphicVisual builds a script table for a graphic object from theme and script parts, and draws
 * the object by calling that table's functions. CreateScript fills a new table that the drawing
 * code later reads through this.Script. DrawOverride does base drawing, then calls the script's
 * "View" function and, if present, "PostPaint".
 */
namespace BRASANO.Core.GraphicObjects
{
    using System;
    using System.Drawing.Drawing2D;
    using BelleRo.ScreenDesigner.Core.Contracts;
    using Bellero.ScriptServices;
    using Bellero.ScriptServices.Core;
    using Bellero.ScriptServices.Interfaces;
    using DrawingContext = System.Windows.Media.DrawingContext;
    using BRASANO.Core.Contracts;
    using BRASANO.Core.Internals;
    using BRASANO.Core.Rendering;

    public class GraphicVisual : GraphicVisualBase
    {
        public GraphicVisual(Domain.Core.ScreenDesign.GraphicObject model) : base(model)
        {           
        }

        #region Overrides

        /// <summary>
        /// Builds the behaviour table by merging script parts in a fixed order, then the bellero
        /// script for typeName last.
        /// </summary>
        protected override IScriptTable CreateScript(string typeName)
        {
            var type = this.Type;
            var table = NeoLuaHelper.CreateTable();
            var currentThemeScriptPath = DependencyProvider.ThemeService.GetCurrentThemeScriptPath();

            MergeScript("PrivatePropertyValues", type, table, currentThemeScriptPath);
            MergeScript("View", type, table, currentThemeScriptPath, FilePaths.GraphicObjectsBaseDirPath);
            // Sets BTViewModel to null before its own part is merged into the table.
            table.SetMemberValue("BTViewModel", null);
            MergeScript("BTViewModel", type, table, currentThemeScriptPath, FilePaths.GraphicObjectsBaseDirPath);
            MergeScript("Settings", type, table, currentThemeScriptPath);

            this.MergeBelleRoScript(typeName, table);

            return table;
        }

        protected override string[] GetBelleRoScriptFolders()
        {
            // Folders are returned in this order: theme, default, then one named after the
            // object's type.
            return new[] { "Theme", "Default", this.Type };
        }

        public override IPathHandler GetPathHandler()
        {
            return new PathHandler(this);
        }

        protected override void DrawOverride(DrawingContext dc, DrawingParams drawingParams)
        {
            // IsVisibleEvaluated is compared with true, so both null and false skip all drawing.
            if (drawingParams.IsVisibleEvaluated != true)
                return;

            var scriptTable = this.Script;

            // Without a script or a "View" entry, nothing is drawn, not even the base drawing.
            if (scriptTable == null || scriptTable.ContainsKey("View") != true)
                return;

            base.DrawOverride(dc, drawingParams);

            var graphics = new Graphic2D(dc);
            var graphicsRenderer = new GraphicRenderer(new Graphic2D(dc));

            // View receives the renderer wrapper, while PostPaint below receives a plain
            // Graphic2D.
            scriptTable.Invoke("View", this, graphicsRenderer);


            // PostPaint is optional and runs after View.
            if (scriptTable.ContainsKey("PostPaint") == true)
            {
                scriptTable.Invoke("PostPaint", this, graphics);
            }
        }

        #endregion
    }
}
