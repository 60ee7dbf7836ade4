using JaldeMex.SymbolSharing;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Defines structure of user interface filter.
    /// </summary>
    public class SymbolFileInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolFileInformation"/> class.
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="fileExtensionIndex">The file extension index.</param>
        /// <param name="fileOpenFilterText">The file open filter text.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="displayText">The display text.</param>
        public SymbolFileInformation(string fileExtension, int fileExtensionIndex, string fileOpenFilterText, LinkFormat owner, string displayText)
        {
            // DisplayExtension is set from displayText, which the callers build as filter text, a
            // pipe, then the extension.
            FileExtension = fileExtension;
            FileExtensionIndex = fileExtensionIndex;
            FileOpenFilterText = fileOpenFilterText;
            DisplayExtension = displayText;
            Owner = owner;
        }

        /// <summary>
        /// Gets or sets the display extension.
        /// </summary>
        /// <value>
        /// The display extension.
        /// </value>
        public string DisplayExtension { get; set; }

        /// <summary>
        /// Gets or sets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public string FileExtension { get; set; }

        /// <summary>
        /// Gets or sets the file extension index.
        /// </summary>
        /// <value>
        /// The file extension index.
        /// </value>        
        public int FileExtensionIndex { get; set; }

        /// <summary>
        /// Gets or sets the file open filter text.
        /// </summary>
        /// <value>
        /// The file open filter text.
        /// </value>        
        public string FileOpenFilterText { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>        
        public LinkFormat Owner { get; set; }

    }
}
