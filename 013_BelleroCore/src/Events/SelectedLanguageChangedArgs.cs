namespace Bellero.Core.Events
{
    using Domain.Core.Common;

    /// <summary>
    /// Event which carry the selected application language table and payload from event is used to check for source selection from language switcher
    /// </summary>
    public class SelectedLanguageChangedArgs : IEventPayload
    {
        /// <summary>
        /// Initializes the new instance of <see cref="SelectedLanguageChangedArgs"/>
        /// </summary>
        /// <param name="selectedTableId">Selected application language table id</param>
        /// <param name="isInvokedByLanguageTableSelection">Argument which detects whether invoked by language switcher</param>
        public SelectedLanguageChangedArgs(long selectedTableId, bool isInvokedByLanguageTableSelection)
        {
            this.SelectedTableId = selectedTableId;
            this.IsInvokedByLanguageTableSelection = isInvokedByLanguageTableSelection;
        }

        /// <summary>
        /// Table id of the language the application switched to.
        /// </summary>
        public long SelectedTableId { get; }

        /// <summary>
        /// Gets a value indicating whether selected application language table is coming from language switcher or search text renderer
        /// </summary>
        public bool IsInvokedByLanguageTableSelection { get; }
    }
}
