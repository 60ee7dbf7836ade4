using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;

namespace Domain.Core.TextScripting
{
	/// <summary>
	/// Handles script editor messages; most calls take the ICommunicationManager to answer through.
	/// </summary>
	public interface IScriptMessageManager
    {
        /// <summary>
        /// Process message
        /// </summary>
        /// <param name="communicationManager">Communication manager to post message.</param>
        /// <param name="message">Message to process.</param>
        Task ProcessMessageAsync(ICommunicationManager communicationManager, string message);

        /// <summary>
        /// Runs after navigation completes, replying through the given communication manager.
        /// </summary>
        Task HandleNavigationCompletedAsync(ICommunicationManager communicationManager);

        /// <summary>
        /// Sets the focus to editor.
        /// </summary>
        /// <param name="communicationManager">The communication manager.</param>
        void SetFocusToEditor(ICommunicationManager communicationManager);

        /// <summary>
        /// Sends the text script short cut message to application.
        /// </summary>
        /// <param name="communicationManager">The communication manager.</param>
        /// <param name="textScriptShortcut">The text script shortcut.</param>
        Task SendTextScriptShortCutMessageAsync(ICommunicationManager communicationManager, TextScriptShortcut textScriptShortcut);

        /// <summary>
        /// Post message to external TextScript POU formatting window and all open POUs..
        /// </summary>
        Task PostMessageToAllOpenCommunicationManagersAsync(string messageType, object data);

        /// <summary>
        /// Returns a bool, so a mode switch can be reported as not performed.
        /// </summary>
        Task<bool> SwitchScriptModeAsync(ScriptMode newMode, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        /// <summary>
        /// Validates every script in the store; ValidateSectionsAsync limits this to the given
        /// section indices.
        /// </summary>
        Task ValidateAllScriptsAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task ValidateSectionsAsync(SectionIndices sectionIndices, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        /// <summary>
        /// Needs the rename info and the store; cancellation is optional and defaults to none.
        /// </summary>
        Task MigrateLegacyTextScriptCode(AllLegacyTextScriptRenameInfo allLegacyTextScriptRenameInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default);

        Task ConvertTextScriptCodeToBlock(TextScriptToBlockConversionInfo textScriptToBlockConversionInfo, StoreInfo storeInfo, CancellationToken cancellationToken = default);
    }
}
