/*
 * The composition keys are static so other code can navigate by a view key, as the screens
 * explorer does with the editor's. StoreViewCompositionKeysForSharing registers each of the three
 * key instances in the UI container under its own ViewKey. ShowApplicationViews builds each view
 * through CreateViewInfo and places it in its region of the main window. It then wires the screen
 * editor's control to its view model and swaps the Script tab's content whenever the view model's
 * ScriptContext changes.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Bellero.Core.ExplorerManagement.Views;
using Bellero.Core.ViewManagement;
using Bellero.Start.Views;
using Bellero.TextScriptAgent.Control;
using Bellero.UI.Shared.Common;
using BelleRo.ScreenDesigner.Core.Editor;
using BelleRo.ScreenDesigner.Core.Extensions;
using Domain.Core.TextScripting;

namespace Bellero.Start
{
    /// <summary>
    /// Shows the shell's views in the main window: the explorer (left), the screen editor and, in the tab beside it, the
    /// open screen's text-script editor (centre) and the property inspector (right). The keys are shared in the UI container under their view names.
    /// </summary>
    public sealed class ShellScreenController : ScreenControllerBase
    {
        public static readonly ViewCompositionKey ExplorerKey = new ViewCompositionKey("ExplorerView", "ProjectExplorerViewModel");
        public static readonly ViewCompositionKey ScreenEditorKey = new ViewCompositionKey("ScreenEditorView", "ScreenEditorViewModel");
        public static readonly ViewCompositionKey PropertiesKey = new ViewCompositionKey("PropertyInspectorView", "PropertyInspectorViewModel");

        private readonly IUIServiceProvider _uiServiceProvider;
        private readonly MainWindow _mainWindow;

        public ShellScreenController(IUIServiceProvider uiServiceProvider, MainWindow mainWindow)
        {
            _uiServiceProvider = uiServiceProvider;
            _mainWindow = mainWindow;
        }

        public override void StoreViewCompositionKeysForSharing()
        {
            // Each key is registered under its ViewKey string, so a later registration under the
            // same name would replace it.
            foreach (var key in new[] { ExplorerKey, ScreenEditorKey, PropertiesKey })
            {
                _uiServiceProvider.RegisterInstance(key.ViewKey, key);
            }
        }

        public override void ShowApplicationViews()
        {
            // The explorer view is given a new ExplorerTree as its data area before it is placed
            // in the left region.
            var explorer = CreateViewInfo(ExplorerKey, _uiServiceProvider);
            ((ExplorerView)explorer.View).DataAreaContent = new ExplorerTree();
            _mainWindow.ExplorerRegion.Content = explorer.View;

            var screenEditor = CreateViewInfo(ScreenEditorKey, _uiServiceProvider);
            var editorControl = (ScreenEditorControl)screenEditor.View;
            var editorViewModel = (ScreenEditorViewModel)screenEditor.ViewModel;
            // The element factory gets the view model, so tool drops and clone drags become
            // graphic objects of whichever screen the view model has open.
            editorControl.Extensions = new EditorExtensions(new EditorCommands(), new UndoRedoStackProvider(), new ScreenElementFactory(editorViewModel));
            // The canvas's root element follows RootElement, so opening or closing a screen
            // replaces the canvas content without touching the control itself.
            editorControl.ScreenCanvas.SetBinding(ScreenCanvas.RootElementProperty, new Binding(nameof(ScreenEditorViewModel.RootElement)) { Source = editorViewModel });
            // Selection flows from the canvas to the view model, which turns the selected visuals
            // into models and puts them into the selection context.
            editorControl.ScreenCanvas.SelectionChanged += (_, _) => editorViewModel.OnCanvasSelectionChanged(editorControl.ScreenCanvas.SelectedItems);
            _mainWindow.EditorRegion.Items.Add(new TabItem { Header = editorViewModel.DisplayName, Content = editorControl });
            // The Script tab starts empty; its content arrives through the handler below once a
            // screen is opened.
            var scriptTab = new TabItem { Header = "Script" };
            _mainWindow.EditorRegion.Items.Add(scriptTab);
            editorViewModel.PropertyChanged += (_, e) =>
            {
                // Only ScriptContext changes matter here; Close sets it to null, which empties the
                // tab.
                if (e.PropertyName == nameof(ScreenEditorViewModel.ScriptContext))
                {
                    ShowScriptEditor(scriptTab, editorViewModel.ScriptContext);
                }
            };

            var properties = CreateViewInfo(PropertiesKey, _uiServiceProvider);
            ((ItemsControl)properties.View).SetBinding(ItemsControl.ItemsSourceProperty, nameof(PropertyInspectorViewModel.Items));
            _mainWindow.PropertiesRegion.Content = properties.View;
        }

        /// <summary>
        /// The previous screen's script editor is closed; the opened screen's (if any) takes its place.
        /// </summary>
        private void ShowScriptEditor(TabItem scriptTab, Context context)
        {
            (scriptTab.Content as TextScriptEditorView)?.Dispose();
            scriptTab.Content = context == null ? null : new TextScriptEditorView(_uiServiceProvider, context);
        }
    }
}
