namespace Bellero.Core.ViewManagement
{
    /// <summary>
    /// Where a tool pane docks.
    /// </summary>
    public enum ToolPaneLocation
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A tool pane of the shell.
    /// </summary>
    public interface ITool
    {
        string Id { get; }

        string DisplayName { get; }

        bool IsVisible { get; set; }

        bool IsActive { get; set; }

        bool IsSelected { get; set; }

        double PreferredHeight { get; set; }

        double PreferredWidth { get; set; }

        ToolPaneLocation PreferredLocation { get; set; }

        void Activate();

        void Deactivate(bool close);
    }
}
