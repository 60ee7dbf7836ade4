/*
 * Edits a master screen's navigation: it adds, removes and reorders child items, switches parent
 * and child roles, renumbers ids, and changes navigation type. It also reacts to resolution,
 * folder property and header or footer changes. Add, remove, role conversion and navigation type
 * changes return a ScreenNavigationChangeInfoCollection, and the other members return nothing.
 */
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
    internal interface IMasterScreenModifier
    {
        ScreenNavigationChangeInfoCollection AddChildItem(PropertyObject childItem, int index);

        ScreenNavigationChangeInfoCollection ConvertMasterScreenAsParent();

        ScreenNavigationChangeInfoCollection ConvertMasterScreenAsChild();

        ScreenNavigationChangeInfoCollection RemoveChildItem(int id);

        void ModifyOnChangeId(int newId, int oldId);

        void UpdateAllNavigationIDs(int changeIdsBy);

        void ModifyOnChangeInitialScreenId(int id);

        /// <summary>
        /// parentNavigationType is nullable, and the folder's children are passed in with it.
        /// </summary>
        ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(
            NavigationType toType,
            NavigationType? parentNavigationType,
            IList<PropertyObject> folderChildren);

        void ModifyOnTargetResolutionChange();

        void ModifyOnScreensFolderPropertyChange(string propertyName);

        void ModifyOnEnableHeaderFooterChange(string propertyName);

        void ModifyChildIndex(int newIndex, int childId);
    }
}
