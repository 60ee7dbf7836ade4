namespace Domain.Core;

public enum NavigationRootFolderType
{
    Others,
    Contents,
    Screens
}
