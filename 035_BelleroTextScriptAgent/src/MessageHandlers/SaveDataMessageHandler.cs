/*
 * Applies save messages from the text script editor to a screen's script sections and keeps the
 * screen's validation errors in step. The payload's Type string selects the script service calls
 * to make: add or replace sections, delete, move, update texts, or convert. Most branches then
 * rebuild the errors from each section's FeedbackInfo, and may post a refresh message back to the
 * script view. The rebuild collects section indices and feedback items, rewrites some error keys,
 * and adds a max-count error when the section count exceeds the ActionPerScreen app setting. It
 * then passes everything to the validation service in one call. An unrecognised Type does nothing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;
using Bellero.Shared.Extensions;
using Bellero.TextScriptAgent.Common;
using Bellero.UI.Shared.Interfaces;

namespace Bellero.TextScriptAgent.MessageHandlers
{
    internal class SaveDataMessageHandler : EditorToBelleRoMessageHandler<SaveDataInfo>
    {
        private static readonly string ActionPerScreen = "ActionPerScreen";
        private const string SectionIndex = "SectionIndex";
        private const string TextInfo = "TextInfo";
        private const string TextScript = "TextScript";
        /// <summary>
        /// Read once in the constructor. If the setting is absent, Convert.ToInt32 of a null string
        /// gives 0, so any screen with at least one section gets the max-count error. A non-numeric
        /// value throws when the handler is constructed.
        /// </summary>
        private readonly int _actionPerScreen;
        private readonly IScriptViewManager _scriptViewManager;
        [NotNull]
        private readonly IDomainServiceProvider _serviceProvider;
        private readonly IServiceClientFactory _serviceClientFactory;
        private readonly IValidationServiceFactory _validationServiceFactory;

        public SaveDataMessageHandler([NotNull] IDomainServiceProvider serviceProvider, [NotNull] IServiceClientFactory serviceClientFactory,
            [NotNull] IScriptViewManager scriptViewManager)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _serviceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            _scriptViewManager = scriptViewManager ?? throw new ArgumentNullException(nameof(scriptViewManager));
            // Resolved eagerly and not checked for null. It is used by every error rebuild.
            _validationServiceFactory = serviceProvider.GetService<IValidationServiceFactory>();
            _actionPerScreen = Convert.ToInt32(ConfigurationManager.AppSettings[ActionPerScreen], CultureInfo.InvariantCulture);
        }

        protected override async Task ProcessMessageAsync(ICommunicationManager communicationManager, TextScriptMessage<SaveDataInfo> message)
        {
            // A script service is obtained for each message, scoped to that message's screen and
            // store.
            var scriptService = _serviceProvider.GetService<IScriptBlockServiceFactory>()
                .GetService(message.Context.ScreenId, message.Context.StoreInfo);
            // Matching is on exact, case-sensitive strings. Any other value leaves sections and
            // errors unchanged.
            switch (message.Payload.Type)
            {
                // Blank and EditorWithCode call AddOrReplaceEditorDataAsync with isReplace false,
                // while Update passes true.
                case "Blank":
                case "EditorWithCode":
                    await AddOrReplaceEditorDataAsync(scriptService, message)
                        .ConfigureAwait(true);
                    break;
                case "Update":
                    await AddOrReplaceEditorDataAsync(scriptService, message, true)
                        .ConfigureAwait(true);
                    break;
                case "Delete":
                    await DeleteEditor(scriptService, message.Payload, message.Context).ConfigureAwait(true);
                    break;
                case "Arrange":
                    await ArrangeEditor(scriptService, message.Payload, message.Context)
                        .ConfigureAwait(true);
                    break;
                // No sections are written for NoSave. Only the errors are rebuilt, and a
                // RefreshErrors message is posted if the editor asked for one.
                case "NoSave":
                    if (message.Payload?.Data is null) break;
                    await RemoveAndAddTextScriptErrorsAsync(scriptService, message.Context, message.Payload.Data)
                        .ConfigureAwait(true);
                    if (message.Payload.RefreshEditor)
                    {
                        // The post is not awaited, so the handler finishes without waiting for
                        // delivery.
                        _scriptViewManager.PostMessageAsync(new TextScriptMessage
                        {
                            Context = message.Context,
                            Id = Guid.NewGuid(),
                            MessageType = "RefreshErrors",
                            Payload = message.Payload.Data
                        });
                    }
                    break;
                // These two types only write script texts. They do no error rebuild and post no
                // refresh.
                case "BlockModeSave":
                case "ReplaceReferenceSave":
                    if (message.Payload?.Data is null) break;
                    await UpdateTextScriptsAsync(scriptService, message.Payload.Data).ConfigureAwait(false);
                    break;
                // Writes the sections in replace mode and rebuilds no errors.
                case "ConvertToBlock":
                    await ConvertToBlockAsync(scriptService, message.Payload).ConfigureAwait(true);
                    break;
                // Texts are written before the errors are rebuilt, so the section count read
                // during the rebuild reflects the saved state.
                case "ObjectModified":
                    if (message.Payload?.Data is not null)
                    {
                        await UpdateTextScriptsAsync(scriptService, message.Payload.Data).ConfigureAwait(true);
                        await RemoveAndAddTextScriptErrorsAsync(scriptService, message.Context, message.Payload.Data).ConfigureAwait(true);
                        if (message.Payload.RefreshEditor)
                        {
                            _scriptViewManager.PostMessageAsync(new TextScriptMessage
                            {
                                Context = message.Context,
                                Id = Guid.NewGuid(),
                                MessageType = "RefreshSections",
                                Payload = message.Payload.Data
                            });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes the listed sections, then rebuilds errors with removeAllExistingErrorsInScreen
        /// set. That leaves ScriptIndices null, so the whole screen's errors are replaced rather
        /// than only those of the sections in Data.
        /// </summary>
        private async Task DeleteEditor(IScriptService scriptService, SaveDataInfo payload, Context context)
        {
            await scriptService.DeleteSectionAsync(payload.DeletedIndex).ConfigureAwait(false);
            await RemoveAndAddTextScriptErrorsAsync(scriptService, context, payload.Data, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the sections before rebuilding errors, so the max-count check counts the sections
        /// that were just added. Nothing happens when Data is null.
        /// </summary>
        private async Task AddOrReplaceEditorDataAsync(IScriptService scriptService, TextScriptMessage<SaveDataInfo> message, bool isReplace = false)
        {
            var payload = message.Payload;
            if (!(payload?.Data is null))
            {
                await scriptService.AddOrUpdateTextScriptSectionsAsync(
                    new AddOrUpdateTextScriptSectionsInfo(payload.Data, isReplace)).ConfigureAwait(true);
                await RemoveAndAddTextScriptErrorsAsync(scriptService, message.Context, payload.Data)
                    .ConfigureAwait(true);
                if (payload.RefreshEditor)
                {
                    _scriptViewManager.PostMessageAsync(new TextScriptMessage
                    {
                        Context = message.Context,
                        Id = Guid.NewGuid(),
                        MessageType = "RefreshSections",
                        Payload = message.Payload.Data
                    });
                }
            }
        }

        private static async Task ConvertToBlockAsync(IScriptService scriptService, SaveDataInfo payload)
        {
            if (payload.Data is null)
            {
                return;
            }

            await scriptService.AddOrUpdateTextScriptSectionsAsync(
                new AddOrUpdateTextScriptSectionsInfo(payload.Data, true)).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves are awaited one at a time in array order, so each move runs after the previous one
        /// has completed. Afterwards, errors are rebuilt for the whole screen, as with deletion.
        /// </summary>
        private async Task ArrangeEditor(IScriptService scriptService, SaveDataInfo payload,
            Context context)
        {
            foreach (var rearrangedIndexInfo in payload.RearrangedIndex)
            {
                await scriptService.MoveSectionAsync(rearrangedIndexInfo.OldIndex, rearrangedIndexInfo.NewIndex)
                    .ConfigureAwait(false);
            }
            await RemoveAndAddTextScriptErrorsAsync(scriptService, context, payload.Data, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a single TextScriptValidationInfo and sends it to the validation service.
        /// ScriptIndices lists the sections whose errors are replaced, or is null to cover the
        /// whole screen. ErrorsToAdd holds the feedback items, and ErrorsToRemoveAndAdd holds the
        /// data-location errors that UpdateTextScriptValidationInfo may fill.
        /// </summary>
        private async Task RemoveAndAddTextScriptErrorsAsync(IScriptService scriptService,
            Context context, IEnumerable<Dictionary<string, object>> payloadData, bool removeAllExistingErrorsInScreen = false)
        {
            var validationService =
                _validationServiceFactory.CreateValidationService(context.StoreInfo);
            var textScriptValidationInfo = new TextScriptValidationInfo()
            {
                ScreenId = context.ScreenId,
                ScriptIndices = removeAllExistingErrorsInScreen ? null : new List<int>(),
                ErrorsToAdd = new List<TextScriptValidationItemInfo>(),
                ErrorsToRemoveAndAdd = new List<ErrorInfo>()
            };
            // A null Data collection is treated as empty. Even then, the max-count check and the
            // validation call still run.
            foreach (var payload in payloadData ?? Enumerable.Empty<Dictionary<string, object>>())
            {
                // Stays -1 when SectionIndex is missing or cannot be converted. That entry's
                // feedback is then filed under -1 and its index is not added.
                var sectionIndex = -1;
                if (payload.TryGetValue(SectionIndex, out var objSectionIndex)
                    && PrimitiveValueConverter.TryConvert(objSectionIndex, out int scriptIndex))
                {
                    textScriptValidationInfo.ScriptIndices?.Add(scriptIndex);
                    sectionIndex = scriptIndex;
                }

                // Entries without FeedbackInfo contribute only their index, so their existing
                // errors are cleared and none are added.
                if (!payload.TryGetValue("FeedbackInfo", out var objFeedback))
                {
                    continue;
                }

                // FeedbackInfo must be an IList<object>. Items that are not string-keyed
                // dictionaries are skipped by OfType.
                if (objFeedback is IList<object> feedbacks)
                {
                    textScriptValidationInfo.ErrorsToAdd.AddRange(
                        feedbacks.OfType<IDictionary<string, object>>().Select(feedback =>
                            TextScriptMessageHelper.GetTextScriptValidationItemInfo(feedback,
                                sectionIndex)));
                }
            }

            // Keys are rewritten before the max-count error is appended, so that error is not
            // passed through the rewriting step.
            await UpdateTextScriptValidationInfo(textScriptValidationInfo).ConfigureAwait(false);
            // Adding -1 also covers errors filed without a section index. When ScriptIndices is
            // null, the null-conditional leaves the screen-wide case unchanged.
            textScriptValidationInfo.ScriptIndices?.Add(-1);
            // Despite its name, this is the list of sections, and its Count is compared. For
            // example, with ActionPerScreen set to 10, eleven sections add one error and ten add
            // none.
            var sectionCount = await scriptService.GetSectionsAsync().ConfigureAwait(false);
            if (sectionCount.Count > _actionPerScreen)
            {
                textScriptValidationInfo.ErrorsToAdd.Add(
                    TextScriptMessageHelper.GetMaxScriptCountErrorItem(_actionPerScreen));
            }

            await validationService.RemoveAndAddTextScriptErrorsAsync(textScriptValidationInfo)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Normalises each feedback item in place. A null ErrorKey throws and aborts the whole
        /// rebuild before the validation service is called.
        /// </summary>
        private async Task UpdateTextScriptValidationInfo(TextScriptValidationInfo textScriptValidationInfo)
        {
            foreach (var textScriptValidationItemInfo in textScriptValidationInfo.ErrorsToAdd)
            {
                string errorKey = textScriptValidationItemInfo.ErrorKey;
                if (errorKey == null)
                {
                    throw new ArgumentException("Null entries found.", nameof(textScriptValidationInfo));
                }

                // Any key that contains "Unexpected token" is replaced by the generic editor key,
                // and the switch below is skipped for it.
                if (errorKey.Contains("Unexpected token"))
                {
                    textScriptValidationItemInfo.ErrorKey = "EDITOR_GENERIC_ERROR";
                    continue;
                }

                switch (errorKey)
                {
                    case "ERROR_EXTERNAL_STORAGE_OPERATIONS":
                        // Data-location errors are fetched only while the list is still empty.
                        // Several external-storage errors therefore cause one fetch, unless that
                        // fetch returns no items.
                        if (textScriptValidationInfo.ErrorsToRemoveAndAdd.Count == 0)
                        {
                            var errorInfos = await TextScriptEditorInitMessageHelper
                                .GetDataLocationErrorsForExternalOperations(_serviceClientFactory);
                            textScriptValidationInfo.ErrorsToRemoveAndAdd.AddRange(errorInfos);
                        }
                        break;
                    case "EDITOR_MAX_OPERATION":
                        // The extra info is the raw setting string, or null if the setting is
                        // absent. The same applies to ValuesPerOperation below.
                        textScriptValidationItemInfo.ErrorMessageExtraInfo = new List<object>()
                            { ConfigurationManager.AppSettings["OperationPerSection"] };
                        break;
                    case "EDITOR_MAX_VALUES":
                        textScriptValidationItemInfo.ErrorMessageExtraInfo = new List<object>()
                            { ConfigurationManager.AppSettings["ValuesPerOperation"] };
                        break;
                }
            }
        }

        /// <summary>
        /// Collects one update per entry that has a convertible SectionIndex and a TextInfo
        /// dictionary with a TextScript value. Other entries are skipped without notice. Callers
        /// check Data for null before calling.
        /// </summary>
        private static async Task UpdateTextScriptsAsync(IScriptService scriptService, IEnumerable<Dictionary<string, object>> payloadData)
        {
            var updatingTextInfo = new List<UpdateTextScriptInfo>();
            foreach (var payload in payloadData)
            {
                if (payload.TryGetValue(SectionIndex, out var objSectionIndex)
                    && PrimitiveValueConverter.TryConvert(objSectionIndex, out int scriptIndex)
                    && payload.TryGetValue(TextInfo, out var objTextInfo))
                {
                    if (objTextInfo is IDictionary<string, object> textInfo
                        && textInfo.TryGetValue(TextScript, out var objTextScript))
                    {
                        updatingTextInfo.Add(new UpdateTextScriptInfo
                        {
                            Index = scriptIndex,
                            TextScript = objTextScript.ToString()
                        });
                    }

                }
            }

            // The service is called once with the whole batch, and not at all when no entry
            // qualified.
            if (updatingTextInfo.Count > 0)
            {
                await scriptService.UpdateTextScriptsAsync(updatingTextInfo).ConfigureAwait(false);
            }
        }
    }
}
