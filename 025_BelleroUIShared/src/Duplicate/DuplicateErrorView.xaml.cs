namespace Bellero.UI.Shared.Duplicate
{
    /// <summary>
    /// Interaction logic for Duplicate Error View.
    /// </summary>
    public partial class DuplicateErrorView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateErrorView" /> class.
        /// </summary>
        public DuplicateErrorView()
        {
            // Loads the XAML markup, which creates the ErrorListView field, so it must run before
            // that list is used.
            this.InitializeComponent();
        }
    }
}
