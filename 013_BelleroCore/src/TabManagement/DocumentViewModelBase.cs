using System;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// Base of a document (tab) view model: it is activated for a store, deactivated or closed by
    /// its host, and initializes itself on its first activation.
    /// </summary>
    public abstract class DocumentViewModelBase : ViewModelBase, IDisposable, IApplicationLanguageChangeImpacted
    {
        private bool _isActive;
        private bool _isSelected;
        private bool _isVisible;

        protected DocumentViewModelBase(IUIServiceProvider uiServiceProvider)
        {
            UiServiceProvider = uiServiceProvider;
        }

        protected IUIServiceProvider UiServiceProvider { get; }

        public StoreInfo StoreInfo { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// True once the first activation has finished.
        /// </summary>
        public bool IsActivatedAtleastOnce { get; private set; }

        public virtual bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Whether the view is shown now; a view shown again is not reloaded.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The view that takes selection and navigation requests: the active one.
        /// </summary>
        public bool IsFocusedView => IsActive;

        public virtual bool SupportsPropertyUpdateThroughPi => true;

        public virtual bool SupportMultiSelectUpdate => true;

        public virtual bool IsObjectHandled(PropertyObject currentObject) => false;

        public virtual void OnUserActivatedNotification()
        {
        }

        public virtual void OnApplicationLanguageChanged()
        {
        }

        protected bool IsStoreOpened()
        {
            return StoreInfo != null &&
                   (UiServiceProvider?.GetDomainService<IAppEnvService>()?.IsStoreOpened(StoreInfo) ?? false);
        }

        /// <summary>
        /// Takes the store to work on; the first activation initializes the view model before
        /// OnActivate runs.
        /// </summary>
        public void Activate(StoreInfo storeInfo)
        {
            StoreInfo = storeInfo;
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }

            OnActivate();
            IsActivatedAtleastOnce = true;
        }

        public void Deactivate(bool close) => OnDeactivate(close);

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
