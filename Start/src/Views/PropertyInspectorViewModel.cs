/*
 * Rebuilds the inspector's editors on the WPF dispatcher whenever the event manager reports a
 * selection-context change. RebuildAsync reads the current application context, drops null entries
 * from the selection and asks the builder for editors. An empty selection or a missing store
 * clears the list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Bellero.Core;
using Bellero.Core.Localization;
using Bellero.Core.PropertyInspector;
using Domain.Core.Common;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The property inspector's items: the editors PropertyEditorBuilder builds for the selected objects, rebuilt on each
    /// selection change.
    /// </summary>
    public sealed class PropertyInspectorViewModel : BindableBase
    {
        private readonly IPropertyEditorBuilder _propertyEditorBuilder;
        /// <summary>
        /// Starts as an empty array, not null, so bindings see an empty list before the first
        /// selection.
        /// </summary>
        private IList<PropertyEditorItem> _items = Array.Empty<PropertyEditorItem>();

        public PropertyInspectorViewModel(IPropertyEditorBuilder propertyEditorBuilder, IEventManager eventManager)
        {
            _propertyEditorBuilder = propertyEditorBuilder ?? throw new ArgumentNullException(nameof(propertyEditorBuilder));
            // The event's arguments are ignored; the rebuild reads the selection as it stands when
            // the dispatcher runs it.
            eventManager.Subscribe<SelectionContextChangedEventArgs>(_ => Application.Current.Dispatcher.InvokeAsync(RebuildAsync));
        }

        public IList<PropertyEditorItem> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        private async System.Threading.Tasks.Task RebuildAsync()
        {
            var context = AppContextProvider.CurrentContext;
            var selectedObjects = context.SelectionContext.SelectedObjects?.Where(o => o != null).ToList();
            // The project store is the fallback when the context has no current store.
            var storeInfo = context.CurrentStoreInfo ?? ProjectStore.Current;
            // For example, a selection of two nulls filters down to an empty list, and Items is
            // cleared.
            if (selectedObjects == null || selectedObjects.Count == 0 || storeInfo == null)
            {
                Items = Array.Empty<PropertyEditorItem>();
                return;
            }

            var editorContext = new PropertyEditorContext(selectedObjects, storeInfo, context.CurrentScreenId, LocalizationTextProvider.Default)
            {
                CustomEditorProvider = context.CurrentEditor?.GetPropertyEditorProvider()
            };
            // ConfigureAwait(true) keeps the continuation on the dispatcher thread, where Items is
            // set and the bindings update.
            var result = await _propertyEditorBuilder.BuildAsync(editorContext).ConfigureAwait(true);
            Items = result.PropertyEditorItems;
        }
    }
}
