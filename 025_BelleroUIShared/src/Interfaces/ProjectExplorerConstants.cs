/*
 * Shared keys for the project explorer view model and toolbar region, plus a process-wide item
 * count.
 */
namespace Bellero.UI.Shared.Interfaces
{
    public static class ProjectExplorerConstants
    {
        public static readonly string ProjectExplorerManagerKey = "ProjectExplorerViewModel";

        public static readonly string ProjectExplorerToolbarHostRegion = "ProjectExplorerToolbarHostRegion";

        /// <summary>
        /// A settable static, so every reader sees the last value written anywhere.
        /// </summary>
        public static int ProjectExplorerItemCount { get; set; }
    }
}
