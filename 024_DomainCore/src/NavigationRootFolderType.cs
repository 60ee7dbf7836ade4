/*
 * Kinds of navigation root folder; Others is first, so it is the default value.
 */
namespace Domain.Core;

public enum NavigationRootFolderType
{
    Others,
    Contents,
    Screens,
    Content,
    ContentTemplate,
    Layout,
    Left,
    Master,
    ProcessStudio,
    RootFolder,
    Screen,
    ScreenContent,
    ScreenRoot,
    ScreenTypeFolders,
    SharedScripts
}
