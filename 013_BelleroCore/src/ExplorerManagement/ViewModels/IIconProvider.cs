namespace Bellero.Core.ExplorerManagement.ViewModels
{
    /// <summary>
    /// Gives the icon the explorer shows for an icon name.
    /// </summary>
    public interface IIconProvider
    {
        object GetIcon(string iconName);
    }
}
