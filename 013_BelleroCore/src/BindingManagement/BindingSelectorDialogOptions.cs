/*
 * Holds everything the binding selector dialog needs: the binding type, the target object and
 * property, the store and screen context, and flags for which panels to show. The context-based
 * constructor reads the current store, screen and selected object from AppContextProvider. The
 * copy constructor lets a caller clone and adjust a configuration. The view models read it after
 * InitializeAsync assigns it.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.Annotations;
    using Bellero.Core.ApplicationServices;

    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class BindingSelectorDialogOptions
    {
        /// <summary>
        /// These static sizes are read by the DialogOptions initializer when each instance is
        /// built, so a change only affects options created afterwards.
        /// </summary>
        public static double WindowWidth { get; set; } = 800;

        public static double WindowHeight { get; set; } = 600;

        /// <summary>
        /// Chains to the store/screen constructor first, so a null storeInfo throws before
        /// targetPropertyFullName is checked.
        /// </summary>
        public BindingSelectorDialogOptions(
            BindingType bindingType,
            ObjectType targetType,
            string targetSubType,
            [NotNull] string targetPropertyFullName,
            StoreInfo storeInfo,
            Guid? screenId)
            : this(bindingType, storeInfo, screenId)
        {
            this.TargetType = targetType;
            this.TargetSubType = targetSubType;
            this.TargetPropertyFullName = targetPropertyFullName ?? throw new ArgumentNullException(nameof(targetPropertyFullName));
        }

        public BindingSelectorDialogOptions(BindingType bindingType, StoreInfo storeInfo)
            : this(bindingType, storeInfo, null)
        {
        }

        public BindingSelectorDialogOptions(BindingType bindingType, StoreInfo storeInfo, Guid? screenId)
        {
            this.StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            this.BindingType = bindingType;
            this.ScreenId = screenId;
        }

        /// <summary>
        /// Takes the store and screen from the current application context and the target type and
        /// subtype from the selected object. It throws InvalidOperationException when nothing is
        /// selected. Because the chained constructor runs first, a null current store throws before
        /// the property name is checked.
        /// </summary>
        public BindingSelectorDialogOptions(BindingType bindingType, [NotNull] string targetPropertyFullName)
            : this(bindingType, AppContextProvider.CurrentContext.CurrentStoreInfo, AppContextProvider.CurrentContext.CurrentScreenId)
        {
            if (targetPropertyFullName == null)
            {
                throw new ArgumentNullException(nameof(targetPropertyFullName));
            }

            var selectedObject = AppContextProvider.SelectionContext.GetSelectedObject();
            if (selectedObject == null)
            {
                throw new InvalidOperationException("At least one object should be selected.");
            }
            
            this.TargetType = selectedObject.Type;
            this.TargetSubType = selectedObject.SubType;
            this.TargetPropertyFullName = targetPropertyFullName;
        }

        /// <summary>
        /// Copies each property value across, so the Filters collection and InitialBindingValue are
        /// shared with the source rather than duplicated. PrimaryBindingSource is computed, so it
        /// needs no copying.
        /// </summary>
        public BindingSelectorDialogOptions(BindingSelectorDialogOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            this.BindingType = options.BindingType;
            this.TargetType = options.TargetType;
            this.TargetSubType = options.TargetSubType;
            this.TargetPropertyFullName = options.TargetPropertyFullName;
            this.DialogOptions = options.DialogOptions;
            this.ShowBindingText = options.ShowBindingText;
            this.ShowSourceSearch = options.ShowSourceSearch;
            this.ShowBindingMode = options.ShowBindingMode;
            this.ShowConverter = options.ShowConverter;
            this.ShowAddOption = options.ShowAddOption;
            this.ShowCrossReferenceSelector = options.ShowCrossReferenceSelector;
            this.AllowMultiSelection = options.AllowMultiSelection;
            this.Filters = options.Filters;
            this.InitialBindingValue = options.InitialBindingValue;
            this.StoreInfo = options.StoreInfo;
            this.ScreenId = options.ScreenId;
            this.ScreenOrContentId = options.ScreenOrContentId;
            this.SelectedScreenOption = options.SelectedScreenOption;
            this.InitialBindingSource = options.InitialBindingSource;
        }

        public BindingType BindingType { get; }

        public StoreInfo StoreInfo { get; }

        public Guid? ScreenId { get; set; }

        public ObjectType TargetType { get; }

        public string TargetSubType { get; }

        public string TargetPropertyFullName { get; }

        public DialogOptions DialogOptions { get; set; } = new DialogOptions
        {
            SizeToContent = SizeToContent.Manual,
            Width         = WindowWidth,
            Height        = WindowHeight
        };

        public bool ShowBindingText { get; set; } = true;

        public bool ShowSourceSearch { get; set; } = true;

        public bool ShowBindingMode { get; set; } = true;

        public bool ShowConverter { get; set; } = true;

        public bool ShowAddOption { get; set; } = true;

        /// <summary>
        /// Unlike the Show flags above, which default to true, the cross-reference selector and
        /// multi-selection stay off unless a caller enables them.
        /// </summary>
        public bool ShowCrossReferenceSelector { get; set; }

        public bool AllowMultiSelection { get; set; }

        public ICollection<PageFilterItem> Filters { get; set; }

        public BindingValue InitialBindingValue { get; set; }

        public BindingSource InitialBindingSource { get; set; }
        
        /// <summary>
        /// Prefers the first source of the initial binding value and falls back to
        /// InitialBindingSource. For example, when no initial value is given, or it has no sources,
        /// InitialBindingSource is returned.
        /// </summary>
        public BindingSource PrimaryBindingSource => this.InitialBindingValue?.BindingSources?.FirstOrDefault() ?? this.InitialBindingSource;

        public int ScreenOrContentId { get; set; } = 1;

        public string SelectedScreenOption { get; set; }
    }
}
