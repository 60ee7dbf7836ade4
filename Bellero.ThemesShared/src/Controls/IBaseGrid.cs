namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// What a grid view offers the view model behind it.
    /// </summary>
    public interface IBaseGrid
    {
        bool IsKeyboardFocusWithin { get; }

        /// <summary>
        /// The item of the row at the index, or null when the row is not realized.
        /// </summary>
        object GetItemByIndex(int index);

        /// <summary>
        /// The index of the column showing the property, or -1.
        /// </summary>
        int GetColumnIndex(string propertyName);

        /// <summary>
        /// Commits the row being edited.
        /// </summary>
        void EndEdit();

        /// <summary>
        /// Removes the filter of every column.
        /// </summary>
        void ClearAllFilters();
    }
}
