using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Bellero.ScriptServices;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using BRASANO.Core.GraphicObjects;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The screen editor's element factory: the element of the active tool and the copies of a clone drag are new
    /// graphic objects of the open screen (its <see cref="ScreenEditorViewModel.GraphicObjects"/>) shown by the visuals
    /// GraphicObjectFactory makes. The canvas adds the visuals to their layout's right after, which puts the objects
    /// into the layout; the screen's service is told of them then. Only the tools' types are added.
    /// </summary>
    public sealed class ScreenElementFactory : EditorExtensionBase, IElementFactory
    {
        private readonly ScreenEditorViewModel _editor;

        public ScreenElementFactory(ScreenEditorViewModel editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// The tools the main window offers: the graphic-object types whose scripts ship (a folder with a View.lua)
        /// and whose settings put them in the tool chest, in the settings' order.
        /// </summary>
        public static IReadOnlyList<string> ToolNames { get; } = Directory.GetDirectories(FilePaths.GraphicObjectsBaseDirPath)
            .Where(d => File.Exists(Path.Combine(d, "View.lua"))).Select(Path.GetFileName)
            .Where(t => ObjectSettings.GetSettings(t).IsToolChestItem).OrderBy(t => ObjectSettings.GetSettings(t).Order).ToList();

        public bool CanAdd(EditorContext context, IEnumerable<string> typeNames)
        {
            return typeNames.All(ToolNames.Contains);
        }

        public IList<IElement> CreateCopy(EditorContext context, IList<IElement> elements)
        {
            return Show(_editor.GraphicObjects.CreateCopies(elements.Cast<GraphicVisualBase>().Select(e => e.Model)));
        }

        public IElement CreateElementFromTool(EditorContext context, string toolName, Point position, IContainerElement parentContainer)
        {
            return Show(new[] { _editor.GraphicObjects.Create(toolName, (int)position.X, (int)position.Y) })[0];
        }

        private IList<IElement> Show(IList<GraphicObject> graphicObjects)
        {
            var objects = _editor.GraphicObjects;
            Dispatcher.CurrentDispatcher.InvokeAsync(() => objects.AddedAsync(graphicObjects.ToList<PropertyObject>()));
            return graphicObjects.Select(o => (IElement)GraphicObjectFactory.CreateVisual(o)).ToList();
        }
    }
}
