/*
 * Base for the per-navigation-type modifiers. It holds the master screen, the store info and the
 * property object factory for its subclasses. Optional operations are virtual no-ops that return
 * ScreenNavigationChangeInfoCollection.Empty, and the four type-specific operations are abstract.
 * Shared helpers locate the main screen and blank grid, toggle header and footer canvases, set the
 * initial screen, and copy a screen's or folder's display properties onto a navigation switch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
    internal abstract class MasterScreenModifier : IMasterScreenModifier
    {
        /// <summary>
        /// These four names match the switch properties written by
        /// UpdateNavigationSwitchAllScreenRelatedProperty and listed in the ChangeInfo it returns.
        /// </summary>
        protected static readonly ReadOnlyCollection<string> NavigationSwitchScreenRelatedPropertyNames =
            new ReadOnlyCollection<string>(new[]
            {
                "Text",
                "ImagePath",
                "SecurityLevel",
                "NavigationId"
            });

        /// <summary>
        /// All three dependencies are required and a null one throws at construction.
        /// </summary>
        protected MasterScreenModifier(MasterScreen masterScreen, StoreInfo storeInfo, IPropertyObjectFactory propertyObjectFactory)
        {
            MasterScreen = masterScreen ?? throw Exceptions.ArgumentNull(nameof(masterScreen));
            StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            PropertyObjectFactory = propertyObjectFactory ?? throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
        }

        protected IPropertyObjectFactory PropertyObjectFactory { get; }

        protected MasterScreen MasterScreen { get; }

        public StoreInfo StoreInfo { get; }

        /// <summary>
        /// Each call returns a new collection bound to the store and this master screen's id.
        /// Subclasses start one per operation.
        /// </summary>
        public ScreenNavigationChangeInfoCollection CreateChanges()
        {
            return new ScreenNavigationChangeInfoCollection(StoreInfo, MasterScreen.UniqueId);
        }

        public virtual ScreenNavigationChangeInfoCollection AddChildItem(PropertyObject childItem, int index)
        {
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        public virtual ScreenNavigationChangeInfoCollection ConvertMasterScreenAsParent()
        {
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        public virtual ScreenNavigationChangeInfoCollection ConvertMasterScreenAsChild()
        {
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        public virtual ScreenNavigationChangeInfoCollection RemoveChildItem(int id)
        {
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        /// <summary>
        /// Writes the new id into frame "F1" of the blank grid, the same frame LeftModifier reads
        /// when converting to Slide.
        /// </summary>
        public virtual void ModifyOnChangeInitialScreenId(int id)
        {
            OnInitialScreenChanged(GetBlankGrid(), id);
        }

        public virtual void ModifyOnTargetResolutionChange()
        {
        }

        public virtual void ModifyOnScreensFolderPropertyChange(string propertyName)
        {
        }

        /// <summary>
        /// Only "EnableHeader" and "EnableFooter" are accepted, each mapped to a canvas in the
        /// blank grid. A missing flag reads as false and hides the canvas.
        /// </summary>
        public void ModifyOnEnableHeaderFooterChange(string propertyName)
        {
            var enableHeaderFooter = MasterScreen.GetValueOrDefault(propertyName, false);

            string controlName;
            switch (propertyName)
            {
                case "EnableHeader":
                    controlName = "_HeaderCanvas";
                    break;
                case "EnableFooter":
                    controlName = "_FooterCanvas";
                    break;
                default:
                    throw Exceptions.InvalidOperation("only EnableHeader/EnableFooter is supported");
            }

            var controlHeaderFooter = (GraphicObject)GetBlankGrid().Children[controlName];
            controlHeaderFooter.IsVisible = enableHeaderFooter;
        }

        protected PropertyObject GetMainScreen()
        {
            return MasterScreen.Children["_MainScreen"];
        }

        protected PropertyObject GetBlankGrid()
        {
            return MasterScreen.Children["_MainScreen.Blank1"];
        }

        /// <summary>
        /// Maps the source's label, icon path, security level and ScreenID onto the switch's Text,
        /// ImagePath, SecurityLevel and NavigationId. A ResourceFileNameMap icon is stored as a
        /// ResourceValue of its user file path. Any other icon value is set as is.
        /// </summary>
        public ChangeInfo UpdateNavigationSwitchAllScreenRelatedProperty(PropertyObject navigationSwitch, PropertyObject screenOrFolder)
        {
            PropertyObjectFactory.CopyPropertyValue(screenOrFolder, navigationSwitch, "NavigationSwitch.Label", "Text");
            var imagePath = screenOrFolder.GetValue("NavigationSwitch.IconPath");
            if (imagePath is ResourceFileNameMap resourceFileNameMap)
            {
                imagePath = new ResourceValue(resourceFileNameMap.UserFilePath);
            }
            navigationSwitch.SetValue("ImagePath", imagePath);
            PropertyObjectFactory.CopyPropertyValue(screenOrFolder, navigationSwitch, "NavigationSwitch.SecurityLevel", "SecurityLevel");
            PropertyObjectFactory.CopyPropertyValue(screenOrFolder, navigationSwitch, "ScreenID", "NavigationId");

            var changeInfo = new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType,
                                            navigationSwitch.UniqueId, navigationSwitch.Name, MasterScreen.UniqueId);
            changeInfo.PropertyFullNames.AddRange(NavigationSwitchScreenRelatedPropertyNames);
            return changeInfo;
        }

        /// <summary>
        /// Static so any subclass can point the "F1" frame of a grid it passes in at a screen.
        /// </summary>
        protected static void OnInitialScreenChanged(PropertyObject grid, int value)
        {
            grid.Children["F1"].SetValue("ScreenId", value);
        }

        public abstract void ModifyOnChangeId(int newId, int oldId);

        public abstract void ModifyChildIndex(int newIndex, int childId);

        public abstract void UpdateAllNavigationIDs(int changeIdsBy);

        public abstract ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren);
    }
}
