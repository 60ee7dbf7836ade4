/*
 * Adds a second step to source selection: after an object is picked, its usable property names are
 * loaded, filtered by text, and combined with the object into the binding text. Setting
 * SelectedItem or PropertyFilter triggers LoadPropertiesAsync. That method reads names either from
 * the property definition store or from the condition checker, depending on UsePropertyStore. The
 * _loadingProperties flag holds back binding text updates during a load, and the text is
 * recomputed once at the end. Derived classes supply the binding text format through
 * GetBindingText.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.TabManagement;
    using Bellero.Shared.Extensions;
    using Bellero.UI.Shared.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.ValidationSystem;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public abstract class BindingSourceAndPropertySelectorViewModelBase : BindingSourceSelectorViewModelBase
    {
        private IReadOnlyCollection<string>                _properties;

        private PropertyObject                             _selectedItem;
        private string                                     _propertyFilter;

        private string                                     _selectedProperty;

        private readonly IConditionChecker                 _conditionChecker;

        /// <summary>
        /// While this is true, UpdateBindingText does nothing, so clearing SelectedProperty during
        /// a load does not rebuild the text midway.
        /// </summary>
        private bool                                       _loadingProperties;
        private readonly IPropertyDefinitionStore          _store;

        protected BindingSourceAndPropertySelectorViewModelBase(IUIServiceProvider uiServiceProvider,
                                                                 IServiceClientFactory serviceClientFactory)
        {
            this.UiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
            this.ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));

            // Both services are resolved once, here, and used for every later property load.
            _conditionChecker = serviceClientFactory.GetInstance<IConditionChecker>();
            _store = serviceClientFactory.GetInstance<IPropertyDefinitionStore>();
        }

        protected IUIServiceProvider UiServiceProvider { get; }

        protected IServiceClientFactory ServiceClientFactory { get; }

        public IReadOnlyCollection<string> Properties
        {
            get => _properties;
            private set => SetProperty(ref _properties, value);
        }

        public string SelectedProperty
        {
            get => _selectedProperty;
            set
            {
                // The binding text is only rebuilt when the value actually changes.
                if (SetProperty(ref _selectedProperty, value))
                {
                    UpdateBindingText();
                }
            }
        }

        public string PropertyFilter
        {
            get => _propertyFilter;
            set
            {
                _propertyFilter = value;
                // Each assignment starts a reload of the property list without awaiting it.
                SetFilteredTextAsync();
            }
        }

        public PropertyObject SelectedItem
        {
            get => _selectedItem;
            // The setter cannot await, so Properties is filled in later, after the load finishes.
            set => SetSelectedItemAsync(value);
        }

        /// <summary>
        /// OnSelectedItemChanged runs even when the same item is set again, and only after any
        /// property load has completed.
        /// </summary>
        protected async Task SetSelectedItemAsync(PropertyObject item)
        {
            if (SetProperty(ref _selectedItem, item))
            {
                await LoadPropertiesAsync();
            }

            OnSelectedItemChanged();
        }

        protected virtual void OnSelectedItemChanged()
        {
        }

        protected async Task SetFilteredTextAsync()
        {
            await LoadPropertiesAsync()
                .ConfigureAwait(false);
        }

        private async Task LoadPropertiesAsync()
        {
            // Nothing loads until InitializeAsync has set Options.
            if (Options == null)
            {
                return;
            }

            try
            {
                _loadingProperties = true;

                var selectedItem = this.SelectedItem;
                if (selectedItem != null)
                {
                    // The definition store path is synchronous. The condition checker path awaits
                    // with ConfigureAwait(true), which resumes on the captured context before
                    // Properties is assigned.
                    IReadOnlyCollection<string> properties = UsePropertyStore ?
                                                                 GetPropertiesFromDefinitionStore(selectedItem) :
                                                                 await GetAvailablePropertiesAsync(selectedItem)
                                                                     .ConfigureAwait(true);

                    // The filter is a case-insensitive substring match. For example, "val" keeps
                    // "Value" and "MinValue" but drops "Text".
                    if (!string.IsNullOrEmpty(this.PropertyFilter))
                    {
                        var filter = this.PropertyFilter
                            .ToLower();
                        properties = properties
                            .Where(p => p.ToLower()
                                         .Contains(filter))
                            .ToList();
                    }

                    this.Properties = properties;
                    return;
                }

                // With no selected item, both the list and the selected property are cleared. The
                // text update from SelectedProperty is suppressed here, and the finally block
                // recomputes it once.
                this.Properties = null;
                this.SelectedProperty = null;
            }
            finally
            {
                _loadingProperties = false;
                UpdateBindingText();
            }
        }

        /// <summary>
        /// Flattens the whole definition tree and keeps every node marked AllowAsBindingSource,
        /// parent nodes included. The condition checker path, by contrast, filters with
        /// CanUseAsBindingSource.
        /// </summary>
        private IReadOnlyCollection<string> GetPropertiesFromDefinitionStore(PropertyObject propertyObject)
        {
            return _store
                .GetPropertyDefinitions(propertyObject.Type, propertyObject.SubType, null)
                .EnumerateHierarchy(p => p.Children)
                .Where(p => p.AllowAsBindingSource)
                .Select(p => p.PropertyFullName)
                .ToList();
        }

        protected virtual bool UsePropertyStore => false;

        private async Task<IReadOnlyCollection<string>> GetAvailablePropertiesAsync(PropertyObject source)
        {
            // Includes the screen in the object identity only when the options carry a screen id.
            var objectInfo = Options.ScreenId.HasValue ?
                                 new Domain.Core.Common.ObjectInfo(source.Type, source.SubType, source.UniqueId, Options.ScreenId.Value) :
                                 new Domain.Core.Common.ObjectInfo(source.Type, source.SubType, source.UniqueId);

            var properties = await _conditionChecker.GetPropertiesWithStatusAsync
                                 (objectInfo, Options.StoreInfo)
                                                    .ConfigureAwait(true);

            // Drops properties the checker reports as Unavailable, as well as those whose
            // definitions fail CanUseAsBindingSource.
            return properties.Where(p => p.Value.PropertyStatus != PropertyStatus.Unavailable && CanUseAsBindingSource(p.Value.PropertyDefinition))
                             .Select(p => p.Key)
                             .ToList(properties.Count);
        }

        private static bool CanUseAsBindingSource(PropertyDefinition definition)
        {
            // A property counts as a usable source only when it has a definition, is not a list,
            // has no child properties and allows binding.
            return definition != null &&
                   !definition.IsList &&
                   definition.Children.Count == 0 &&
                   definition.AllowAsBindingSource;
        }

        private void UpdateBindingText()
        {
            if (!_loadingProperties)
            {
                BindingText = GetBindingText(this.SelectedItem, this.SelectedProperty);
            }
        }

        public override string CreateBindingText(object clickedItem)
        {
            // Only clicked items that are strings are treated as property names. Anything else
            // gives null.
            return clickedItem is not string selectedProperty ? null : GetBindingText(SelectedItem, selectedProperty);
        }

        protected abstract string GetBindingText(PropertyObject source, string property);
    }
}
