/*
 * Creates screen design objects: screens with a layout type and numeric id, folders and content
 * folders from their info records, and other objects by ObjectType.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.ScreenDesign
{
    internal interface IScreenDesignFactory
    {
        PropertyObject CreateScreen(ObjectType objectType, LayoutType layoutType, int screenId);

        Folder CreateFolder(ScreenFolderInfo folderInfo);

        ContentFolder CreateContentFolder(ContentFolderInfo contentFolderInfo);

        PropertyObject Create(ObjectType objectType);
    }
}
