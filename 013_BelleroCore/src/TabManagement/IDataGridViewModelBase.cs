using Bellero.Core.Controls;
using Bellero.ThemesShared.Controls;
using Domain.Core.Common;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// What a grid view hands its view model: the grid itself, its live selected ranges and each
    /// selection change; the view model answers with the selection to show.
    /// </summary>
    public interface IDataGridViewModelBase
    {
        RangeCollection SelectedRanges { get; set; }

        IBaseGrid BaseGrid { get; set; }

        SelectionInfo DataGridSelectionInfo { get; set; }

        void SelectedItemsChanged(RangeCollection selectedItems);
    }
}
