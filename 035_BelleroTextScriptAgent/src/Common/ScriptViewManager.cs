/*
 * Keeps a registry of open script editor web views, each keyed by its communication manager, plus
 * one hidden view that is created on first use. It routes messages in both directions. Outgoing
 * messages go to views picked by store, by store and screen, or to all views. Incoming messages
 * from a view are decoded by type and handed to that view's editor. Busy reports from the hidden
 * view and from the editors drive the global processing flag, which is cleared only when none of
 * them is busy. Changes to the main window's blur state are copied onto floating layout windows
 * and onto every open browser control.
 */
using Bellero.Core.Annotations;
using Bellero.Core.TextScripting;
using Bellero.Logging;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using Bellero.TextScriptAgent.Control;
using Bellero.TextScriptAgent.MessageHandlers;
using Domain.Core.Common;
using Domain.Core.TextScripting;
using JaldeMex.BrandIdentity.Controls.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TextScriptEditorMessages = Domain.Core.TextScripting.TextScriptMessageType;

namespace Bellero.TextScriptAgent.Common
{
    public sealed class ScriptViewManager : IScriptViewManager, IDisposable
    {
        /// <summary>
        /// Keys are the wrappers made in CreateWebView and values are the editors that asked for
        /// them. The hidden view is never added, so it gets no store or screen messages and
        /// GetContext does not find it.
        /// </summary>
        private readonly IDictionary<ICommunicationManager, ITextScriptEditor> _openViews = new Dictionary<ICommunicationManager, ITextScriptEditor>();
        /// <summary>
        /// Created once by GetSilentView and reused until Dispose; its EditorStatus reports are
        /// handled on a separate path in SendMessageToContainerViewAsync.
        /// </summary>
        private IWebViewWrapper _silentView;
        private readonly IUIServiceProvider _uiServiceProvider;
        /// <summary>
        /// JSON property name read from UpdateUndoRedoStack payloads; a payload without it is
        /// rejected.
        /// </summary>
        private const string MessageType = "MessageType";
        /// <summary>
        /// Last busy state reported by the hidden view, kept so that an idle report from an editor
        /// cannot clear the global flag while the hidden view is still working.
        /// </summary>
        private bool _isSilentViewProcessing;

        // window class names
        private const string LayoutDocumentFloatingWindowControl = "LayoutDocumentFloatingWindowControl";
        private const string LayoutAnchorableFloatingWindowControl = "LayoutAnchorableFloatingWindowControl";

        public ScriptViewManager(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider ?? throw Exceptions.ArgumentNull(nameof(uiServiceProvider));
        }

        /// <summary>
        /// Setting the flag takes effect at once, but clearing it waits until the hidden view and
        /// every open editor are idle. Example: two editors are busy and one reports idle; the
        /// other still has IsProcessingScript true, so the flag stays set.
        /// </summary>
        private void UpdateIsProcessingScript(bool isProcessingScript)
        {
            if (isProcessingScript)
            {
                if (TextScriptProcessingStatus.IsProcessingScript)
                    return;
                TextScriptProcessingStatus.IsProcessingScript = true;
            }
            else
            {
                if (!TextScriptProcessingStatus.IsProcessingScript || _isSilentViewProcessing || _openViews.Values.Any( x => x.IsProcessingScript))
                    return;
                TextScriptProcessingStatus.IsProcessingScript = false;
            }
        }

        /// <summary>
        /// The same wrapper is returned on every call after the first.
        /// </summary>
        public IWebViewWrapper GetSilentView()
        {
            return _silentView ?? (_silentView = new WebViewWrapper(_uiServiceProvider));
        }

        /// <summary>
        /// Sends to every open view whose store type and id match, whatever its screen. The one
        /// message object is given each matched view's context before posting, so after the loop it
        /// carries the context of the last matched view.
        /// </summary>
        public void PostMessageAsync([NotNull] StoreInfo storeInfo, [NotNull] TextScriptMessage textScriptMessage)
        {
            if(textScriptMessage == null)
                throw Exceptions.ArgumentNull(nameof(textScriptMessage));
            if(storeInfo == null)
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            
            foreach (var item in _openViews)
            {
                var itemStoreInfo = item.Value.Context.StoreInfo;

                if (itemStoreInfo.StoreType != storeInfo.StoreType || itemStoreInfo.StoreId != storeInfo.StoreId)
                    continue;

                textScriptMessage.Context = item.Value.Context;
                item.Key.PostMessageAsync(textScriptMessage);
            }
        }

        /// <summary>
        /// Sends to the first open view whose screen id, store id and store type all match the
        /// message's context, then stops. If none match, nothing is sent. The message keeps its own
        /// context.
        /// </summary>
        public void PostMessageAsync(TextScriptMessage textScriptMessage)
        {
            if(textScriptMessage == null)
                throw Exceptions.ArgumentNull(nameof(textScriptMessage));
            if (textScriptMessage.Context == null)
                throw Exceptions.ArgumentCannotBeEmpty(nameof(textScriptMessage), nameof(textScriptMessage.Context));

            foreach (var item in _openViews)
            {
                var itemContext = item.Value.Context;

                if (itemContext.ScreenId != textScriptMessage.Context.ScreenId 
                    || itemContext.StoreInfo.StoreId != textScriptMessage.Context.StoreInfo.StoreId
                    || itemContext.StoreInfo.StoreType != textScriptMessage.Context.StoreInfo.StoreType)
                    continue;

                item.Key.PostMessageAsync(textScriptMessage);
                return;
            }
        }

        /// <summary>
        /// Returns null for a manager that is not registered, such as the hidden view.
        /// </summary>
        public Context GetContext([NotNull] ICommunicationManager communicationManager)
        {
            if (communicationManager == null)
                throw new ArgumentNullException(nameof(communicationManager));

            return _openViews.TryGetValue(communicationManager, out var textScriptEditor) ? textScriptEditor.Context : null;
        }

        /// <summary>
        /// A manager that is not registered is ignored.
        /// </summary>
        public void HandelNavigationCompleted(ICommunicationManager communicationManager)
        {
            if (communicationManager == null)
                throw new ArgumentNullException(nameof(communicationManager));

            if (_openViews.TryGetValue(communicationManager, out var textScriptEditor))
                textScriptEditor.HandleNavigationCompleted();
        }

        /// <summary>
        /// Posts to each open view in turn and awaits each post before the next, rewriting the
        /// shared message's context each time. ConfigureAwait(true) resumes on the captured context
        /// between posts.
        /// </summary>
        public async Task PostMessageToAllOpenCommunicationManagersAsync(TextScriptMessage textScriptMessage)
        {
            if(textScriptMessage is null)
                throw Exceptions.ArgumentNull(nameof(textScriptMessage));

            foreach (var item in _openViews)
            {
                textScriptMessage.Context = item.Value.Context;
                await item.Key.PostMessageAsync(textScriptMessage).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only message types listed in TextEditorContainerHandleMessagesTypes, coming from a
        /// registered view, reach the switch. All other messages are dropped, except an
        /// EditorStatus from the hidden view, which updates the hidden view's busy state. Listed
        /// types that have no case below are ignored.
        /// </summary>
        public async Task SendMessageToContainerViewAsync(ICommunicationManager communicationManager, TextScriptMessage message)
        {
            if (communicationManager == null)
                throw new ArgumentNullException(nameof(communicationManager));
            
            if (message == null)
                throw Exceptions.ArgumentNull(nameof(message));

            if (!ScriptMessageManager.TextEditorContainerHandleMessagesTypes.Contains(message.MessageType) ||
                !_openViews.TryGetValue(communicationManager, out var textScriptEditor))
            {
                if (message.MessageType != TextScriptEditorMessages.EditorStatus.ToString() || !communicationManager.Equals(_silentView))
                    return;

                var silentViewStatus = Serializer.Deserialize<TextEditorStatus>(message.Payload.ToString(), applyConverter: false);
                _isSilentViewProcessing = silentViewStatus.IsBusy;
                UpdateIsProcessingScript(_isSilentViewProcessing);
                return;
            }

            switch (message.MessageType)
            {
                case nameof(TextScriptEditorMessages.IsEditorFocus):
                    var textEditorFocus = Serializer.Deserialize<TextEditorFocus>(message.Payload.ToString(), applyConverter: false);
                    textScriptEditor.HandleIsEditorFocused(textEditorFocus.IsFocus);
                    break;
                case nameof(TextScriptEditorMessages.ActiveEditorStatus):
                    var sectionSelectionStatus = Serializer.Deserialize<TextScriptSectionSelectionStatus>(message.Payload.ToString(), applyConverter: false);
                    textScriptEditor.HandleSectionSelection(sectionSelectionStatus.IsActive);
                    break;
                // The editor is updated before the global flag because clearing the flag reads
                // each editor's IsProcessingScript.
                case nameof(TextScriptEditorMessages.EditorStatus):
                    var textEditorStatus = Serializer.Deserialize<TextEditorStatus>(message.Payload.ToString(), applyConverter: false);
                    textScriptEditor.HandleTextEditorStatus(textEditorStatus.IsBusy);
                    UpdateIsProcessingScript(textEditorStatus.IsBusy);
                    break;
                // The parsed info and the raw payload string are both passed on; a payload without
                // the MessageType property parses to null and throws.
                case nameof(TextScriptEditorMessages.UpdateUndoRedoStack):
                    var payload = message.Payload.ToString();
                    var textScriptUndoDescriptionInfo = Serializer.GetValueFromJsonString<TextScriptUndoDescriptionInfo>(payload, MessageType);
                    if (textScriptUndoDescriptionInfo == null)
                        throw Exceptions.InvalidOperation($"{TextScriptEditorMessages.UpdateUndoRedoStack} message should have {MessageType} property");
                    await textScriptEditor.PushToUndoStackAsync(textScriptUndoDescriptionInfo, payload).ConfigureAwait(true);
                    break;
                // The payload is cast, not deserialized, so it must already be a
                // VariableCreationInfo object, or an InvalidCastException follows.
                case nameof(TextScriptEditorMessages.VariableCreation):
                    var variableCreationInfo = (VariableCreationInfo)message.Payload;
                    await textScriptEditor.AddLocalVariableAsync(variableCreationInfo.VariableName, variableCreationInfo.VariableType).ConfigureAwait(true);
                    break;
                // A mouse press focuses the editor with true, while the public SetFocusToEditor
                // passes false.
                case nameof(TextScriptEditorMessages.IsMouseDown):
                    textScriptEditor.SetFocusToEditor(true);
                    break;
                case nameof(TextScriptEditorMessages.DisableMovement):
                    var textScriptMoveUpDownEnableInfo = Serializer.Deserialize<TextScriptMoveUpDownEnableInfo>(message.Payload.ToString(), applyConverter: false);
                    if(textScriptMoveUpDownEnableInfo == null)
                        throw Exceptions.InvalidOperation($"{TextScriptEditorMessages.DisableMovement} message should have proper payload");
                    ChangeMoveUpDownStatus(textScriptMoveUpDownEnableInfo.Status, textScriptEditor);
                    break;
                // IsDisable is inverted, so IsDisable true turns find and replace off.
                case nameof(TextScriptEditorMessages.DisableFindAndReplace):
                    var textScriptFindReplaceEnableInfo = Serializer.Deserialize<TextScriptFindReplaceEnableInfo>(message.Payload.ToString(), applyConverter: false);
                    if (textScriptFindReplaceEnableInfo == null)
                        throw Exceptions.InvalidOperation($"{TextScriptEditorMessages.DisableFindAndReplace} message should have proper payload");
                    textScriptEditor.ChangeFindReplaceStatus(!textScriptFindReplaceEnableInfo.IsDisable);
                    break;
            }
        }

        /// <summary>
        /// Maps the status string to two flags: "Enable" gives (true, true), "EnableMoveUp" gives
        /// (true, false) and "EnableMoveDown" gives (false, true). Any other value, null included,
        /// falls to default and disables both.
        /// </summary>
        private static void ChangeMoveUpDownStatus(string status, ITextScriptEditor textScriptEditor)
        {
            var moveUpStatus = false;
            var moveDownStatus = false;

            switch (status)
            {
                case "Enable":
                    moveUpStatus = true;
                    moveDownStatus = true;
                    break;
                case "EnableMoveUp":
                    moveUpStatus = true;
                    break;
                case "EnableMoveDown":
                    moveDownStatus = true;
                    break;
                default:
                    textScriptEditor.ChangeMoveUpDownStatus(false, false);
                    return;
            }

            textScriptEditor.ChangeMoveUpDownStatus(moveUpStatus, moveDownStatus);
        }

        public void SetFocusToEditor(ICommunicationManager communicationManager)
        {
            if (communicationManager == null)
                throw new ArgumentNullException(nameof(communicationManager));

            if (_openViews.TryGetValue(communicationManager, out var textScriptEditor))
                textScriptEditor.SetFocusToEditor(false);
        }

        /// <summary>
        /// Each call makes a new wrapper and registers it as the key through which this editor's
        /// messages are routed from then on. It stays registered until RemoveWebView and is not
        /// disposed by Dispose.
        /// </summary>
        public IWebViewWrapper CreateWebView(ITextScriptEditor textScriptEditor)
        {
            if(textScriptEditor == null)
                throw Exceptions.ArgumentNull(nameof(textScriptEditor));

            var textScriptWebView = new WebViewWrapper(_uiServiceProvider);
            _openViews.Add(textScriptWebView, textScriptEditor);

            return textScriptWebView;
        }

        /// <summary>
        /// Removing a manager that is not registered has no effect.
        /// </summary>
        public void RemoveWebView([NotNull] ICommunicationManager communicationManager)
        {
            if(communicationManager == null)
                throw Exceptions.ArgumentNull(nameof(communicationManager));

            _openViews.Remove(communicationManager);
        }

        /// <summary>
        /// Each call adds one more value-changed handler for the attached EnableBlur property, so
        /// configuring the same window twice runs OnEnableBlurChanged twice for each change.
        /// </summary>
        public void ConfigureMainWindow([NotNull] Window mainWindow)
        {
            if(mainWindow == null)
                throw new ArgumentNullException(nameof(mainWindow));

            var descriptor = DependencyPropertyDescriptor.FromProperty(ControlExtensions.EnableBlurProperty, mainWindow.GetType());
            descriptor.AddValueChanged(mainWindow, OnEnableBlurChanged);
        }

        /// <summary>
        /// Blurring the main window blurs and disables the floating layout windows and disables the
        /// browser controls of open views; unblurring reverses both. Only WebViewWrapper keys with
        /// a created BrowserControl are touched, and the hidden view is left alone because it is
        /// not in the registry.
        /// </summary>
        private void OnEnableBlurChanged(object sender, EventArgs e)
        {
            var isBlur = ControlExtensions.GetEnableBlur((Window)sender);

            foreach (var wnd in Application.Current.Windows.OfType<Window>())
            {
                var windowClassName = wnd.GetType().Name;

                if (windowClassName.Equals(LayoutDocumentFloatingWindowControl, StringComparison.Ordinal) ||
                    windowClassName.Equals(LayoutAnchorableFloatingWindowControl, StringComparison.Ordinal))
                {
                    ControlExtensions.SetEnableBlur(wnd, isBlur);
                    wnd.IsEnabled = !isBlur;
                }
            }

            _openViews.Keys.OfType<WebViewWrapper>().ForEach(x =>
            {
                if (x.BrowserControl != null) x.BrowserControl.IsEnabled = !isBlur;
            });
        }

        /// <summary>
        /// Uses the same match as the single-target PostMessageAsync and returns null when no open
        /// editor shows that screen.
        /// </summary>
        public ITextScriptEditor GetTextScriptEditor(Context context)
        {
            if(context == null)
                throw Exceptions.ArgumentNull(nameof(context));

            if(context.StoreInfo == null)
                throw Exceptions.ArgumentCannotBeEmpty(nameof(context), nameof(Context.StoreInfo));

            return _openViews.Values.FirstOrDefault(editor =>
                editor.Context.ScreenId == context.ScreenId &&
                editor.Context.StoreInfo.StoreId == context.StoreInfo.StoreId &&
                editor.Context.StoreInfo.StoreType == context.StoreInfo.StoreType);
        }

        /// <summary>
        /// Only the hidden view is disposed; registered views are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _silentView?.Dispose();
        }
    }
}
