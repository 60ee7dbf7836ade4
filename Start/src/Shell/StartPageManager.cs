/*
 * Keeps the start page's visibility and a list of provider types. Every read of Items resolves
 * each registered type from the UI container, gathers its items and sorts them by Order.
 * ShowStartPage raises a change for Items so bindings read it again, which also picks up types
 * registered since the last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Core;
using Bellero.Core.ApplicationServices;
using Bellero.UI.Shared.Common;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The start page the main window shows while no project is open (create and open a project, and the items of the
    /// registered providers, which are resolved from the UI container).
    /// </summary>
    public sealed class StartPageManager : BindableBase, IStartPageManager
    {
        private readonly IUIServiceProvider _uiServiceProvider;
        /// <summary>
        /// Types are stored, not instances, so each GetProviders call resolves them again.
        /// Registering a type twice lists its items twice.
        /// </summary>
        private readonly List<Type> _providerTypes = new List<Type>();
        private bool _isVisible;

        public StartPageManager(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// OrderBy is stable, so items with equal Order keep the order in which their provider
        /// types were registered.
        /// </summary>
        public IEnumerable<IStartPageItem> Items => GetProviders().SelectMany(p => p.GetStartPageItems()).OrderBy(i => i.Order).ToList();

        public void ShowStartPage()
        {
            IsVisible = true;
            // Items has no backing field, so this is the only signal that tells bindings the list
            // may differ.
            OnPropertyChanged(nameof(Items));
        }

        public void HideStartPage() => IsVisible = false;

        public void RegisterItemProvider(Type type)
        {
            // A null type is rejected with this ArgumentException too, not with
            // ArgumentNullException.
            if (type == null || !typeof(IStartPageItemProvider).IsAssignableFrom(type))
            {
                throw new ArgumentException("The type must implement IStartPageItemProvider.", nameof(type));
            }

            _providerTypes.Add(type);
        }

        public IEnumerable<IStartPageItemProvider> GetProviders()
        {
            return _providerTypes.Select(t => (IStartPageItemProvider)_uiServiceProvider.Resolve(t)).ToList();
        }
    }
}
