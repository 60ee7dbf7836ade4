using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.TabManagement;
using Bellero.UI.Shared.Common;
using BelleRo.ScreenDesigner.Core.Contracts;
using BRASANO.Core.GraphicObjects;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.TextScripting;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The screen editor's document: the open screen's layout as the visuals GraphicObjectFactory makes, the root
    /// element of the editor's canvas. Selecting visuals on the canvas selects their models for the property inspector.
    /// </summary>
    public sealed class ScreenEditorViewModel : EditableToolViewModelBase, IScreenAssociated
    {
        private IContainerElement _rootElement;
        private Context _scriptContext;
        private string _screenName;

        public ScreenEditorViewModel(IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
        {
        }

        public override string Id => "ScreenEditor";

        public override string DisplayName => string.IsNullOrEmpty(_screenName) ? "Screen" : _screenName;

        public override StoreInfo StoreInfo => ProjectStore.Current;

        public Guid ScreenUniqueId { get; private set; }

        public IContainerElement RootElement
        {
            get => _rootElement;
            private set => SetProperty(ref _rootElement, value);
        }

        /// <summary>
        /// The open screen's graphic objects the editor adds (through <see cref="ScreenElementFactory"/>); null when no
        /// screen is open.
        /// </summary>
        public ScreenGraphicObjects GraphicObjects { get; private set; }

        /// <summary>
        /// The open screen's script, for the text-script editor beside the screen editor; null when no screen is open.
        /// </summary>
        public Context ScriptContext
        {
            get => _scriptContext;
            private set => SetProperty(ref _scriptContext, value);
        }

        public async Task OpenScreenAsync(Guid screenUniqueId)
        {
            var domain = UiServiceProvider.Resolve<IDomainServiceProvider>();
            var screen = await domain.GetService<IScreenDesignService>().GetScreenAsync(screenUniqueId).ConfigureAwait(true);
            var layout = screen.Children.OfType<GraphicObject>().FirstOrDefault();
            ScreenUniqueId = screenUniqueId;
            GraphicObjects = new ScreenGraphicObjects(domain, StoreInfo, screen);
            _screenName = screen.Name;
            RootElement = layout == null ? null : GraphicObjectFactory.CreateVisual(layout) as IContainerElement;
            OnPropertyChanged(nameof(DisplayName));
            ScriptContext = new Context { ScreenId = screenUniqueId, StoreInfo = StoreInfo };
            AppContextProvider.CurrentContext.SetCurrentEditor(this);
        }

        public void Close()
        {
            RootElement = null;
            ScreenUniqueId = Guid.Empty;
            GraphicObjects = null;
            _screenName = null;
            ScriptContext = null;
            OnPropertyChanged(nameof(DisplayName));
        }

        /// <summary>
        /// The canvas's selection changed: its graphic visuals' models become the selection.
        /// </summary>
        public void OnCanvasSelectionChanged(IEnumerable<IElement> selectedElements)
        {
            IList<PropertyObject> models = selectedElements.OfType<GraphicVisualBase>().Select(v => (PropertyObject)v.Model).ToList();
            AppContextProvider.CurrentContext.SetCurrentEditor(this);
            AppContextProvider.SelectionContext.Select(new SelectedObjectArgs { SelectedObjects = models, ScreenId = ScreenUniqueId });
        }
    }
}
