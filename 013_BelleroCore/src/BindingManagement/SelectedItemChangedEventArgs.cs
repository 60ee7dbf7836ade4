using System;

namespace Bellero.Core.BindingManagement
{
    /// <summary>
    ///     Private use.
    /// </summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
        #region Construction and Destruction

        /// <summary>
        ///     Initializes a new instance of the <see cref="SelectedItemChangedEventArgs" /> class.
        /// </summary>
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            // The item may be null; it is passed through as given.
            SelectedItem = selectedItem;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem { get; }

        #endregion
    }
}
