namespace Bellero.UI.Shared.Duplicate
{
    /// <summary>
    /// The VariableDuplicateDialogView class.
    /// </summary>
    public partial class VariableDuplicateDialogView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableDuplicateDialogView" /> class.
        /// </summary>
        public VariableDuplicateDialogView()
        {
            // Loads the XAML markup, which creates the NumberOfDuplicatesNumberBox field, so it
            // must run before it is read.
            this.InitializeComponent();
        }
    }
}
