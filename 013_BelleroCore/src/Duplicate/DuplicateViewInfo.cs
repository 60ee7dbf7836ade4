using System.Windows;

namespace Bellero.Core.Duplicate
{
    public class DuplicateViewInfo
    {
        /// <summary>
        /// Bundles a title, a view and its view model; the properties can only be set here.
        /// </summary>
        public static DuplicateViewInfo CreateInstance(string title, FrameworkElement view, IDuplicatePageViewModel viewModel)
        {
            return new DuplicateViewInfo { Title = title, View = view, ViewModel = viewModel};
        }

        /// <summary>
        ///     Gets the title.
        /// </summary>
        /// <value>
        ///     The title.
        /// </value>
        public string Title { get; private set; }

        /// <summary>
        ///     Gets the view.
        /// </summary>
        /// <value>
        ///     The view.
        /// </value>
        public FrameworkElement View { get; private set; }

        /// <summary>
        ///     Gets the view model.
        /// </summary>
        /// <value>
        ///     The view model.
        /// </value>
        public IDuplicatePageViewModel ViewModel { get; private set; }
    }
}
