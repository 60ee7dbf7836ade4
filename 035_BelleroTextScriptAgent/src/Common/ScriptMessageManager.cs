/*
 * Routes JSON messages from script editor web views, sends updates out to open editors, and runs
 * the switch between text and block script modes. ProcessMessageCoreAsync reads only the message
 * type first. It then either handles the message locally (dialog, progress bar, focus, editor
 * loaded), answers a request and posts the result back, hands it to a registered handler, or
 * forwards it to the container view. Event subscriptions set up in the constructor push changes to
 * the editors: language changes, binding-source changes and project script settings. Bulk edits
 * such as binding-source updates, legacy rename migration and text-to-block conversion go through
 * the script view manager's silent view. The static ScriptModeConfiguration.IsTextScriptMode flag
 * is shared state that decides message types and validation paths throughout, and
 * SwitchScriptModeAsync changes it only after a fixed series of checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Bellero.Core;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Annotations;
using Bellero.Core.Events;
using Bellero.Core.Localization;
using Bellero.Core.TextScripting;
using Bellero.Shared;
using Bellero.Shared.Serialization;
using Domain.Core;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.Scripting;
using Domain.Core.ScreenDesign;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;
using Bellero.TextScriptAgent.MessageHandlers;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Events;
using Bellero.UI.Shared.Helpers;
using Bellero.UI.Shared.Interfaces;
using WPFLocalizeExtension.Engine;
using TextScriptMessage = Domain.Core.TextScripting.TextScriptMessage;
using WebViewHandleMessages = Domain.Core.TextScripting.TextScriptMessageType;
using EditorContentRequestMessages = Domain.Core.TextScripting.TextScriptMessageType;


namespace Bellero.TextScriptAgent.Common
{
  /// <summary>
  /// One instance acts as message router, script validator and legacy code migrator. Its event
  /// subscriptions and message handlers are set up once, in the constructor.
  /// </summary>
  public class ScriptMessageManager : IScriptMessageManager, ITextScriptValidator, ILegacyTextScriptCodeMigrator
  {
    /// <summary>
    /// Message types that belong to the view hosting the editor. They are forwarded only after the
    /// request set and the handler dictionary have been checked. VariableCreation is in this set
    /// and also has a registered handler, so it always goes to VariableCreationMessageHandler and
    /// never reaches the container view.
    /// </summary>
    internal static readonly HashSet<string> TextEditorContainerHandleMessagesTypes = new HashSet<string>
    {
      WebViewHandleMessages.IsEditorFocus,
      WebViewHandleMessages.ActiveEditorStatus,
      WebViewHandleMessages.UpdateUndoRedoStack,
      WebViewHandleMessages.VariableCreation,
      WebViewHandleMessages.IsMouseDown,
      WebViewHandleMessages.EditorStatus,
      WebViewHandleMessages.DisableMovement,
      WebViewHandleMessages.DisableFindAndReplace
    };
    //Project properties change which can trigger Scripts reload
    internal static readonly HashSet<string> TextScriptProjectProperties = new HashSet<string>
    {
      AutoFormat,
      TextScriptFontSize,
      TextScriptColorTheme,
    };
    /// <summary>
    /// Request types that expect an answer: each one is deserialized, resolved by
    /// TextScriptRequestMessageProvider, and the response is posted back to the same communication
    /// manager that sent it.
    /// </summary>
    private readonly HashSet<string> _textEditorRequestMessages = new HashSet<string>
    {
      EditorContentRequestMessages.Intellisense,
      EditorContentRequestMessages.ObjectDetails,
      EditorContentRequestMessages.ObjectDetailsList,
      EditorContentRequestMessages.VariableType,
      EditorContentRequestMessages.GetLocalizedString,
      EditorContentRequestMessages.PreVariableCreationInfo,
      EditorContentRequestMessages.Configurations,
      EditorContentRequestMessages.SupportedTokens,
      EditorContentRequestMessages.ProjectDetails,
      EditorContentRequestMessages.TargetDetails,
    };

    private readonly IUIServiceProvider _uiServiceProvider;

    [NotNull]
    private readonly IServiceClientFactory _serviceClientFactory;

    private readonly IDomainServiceProvider _serviceProvider;
    private readonly IScriptViewManager _scriptViewManager;
    /// <summary>
    /// These must match the PropertyFullNames reported in project change info exactly, because
    /// OnObjectModifiedEvent compares them as plain strings through TextScriptProjectProperties.
    /// </summary>
    private const string AutoFormat = "Scripts.AutoFormat";
    private const string TextScriptFontSize = "Scripts.FontSize";
    private const string TextScriptColorTheme = "Scripts.ColorTheme";
    private readonly IValidationServiceFactory _validationServiceFactory;
    private readonly IValidationContextFactory _validationContextFactory;
    private readonly IEventManager _eventManager;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IProgressService _progressService;
    /// <summary>
    /// A count of one lets only one OnBindingSourcesModifiedEvent batch run at a time; a later
    /// event waits here until the earlier batch of silent-view invocations has finished and
    /// released it.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Keyed by message type and filled once by RegisterMessageHandlers; Dictionary.Add throws on a
    /// duplicate key, so each type can have only one handler.
    /// </summary>
    private readonly Dictionary<string, EditorToBelleRoMessageHandler> _messageHandlers =
      new Dictionary<string, EditorToBelleRoMessageHandler>();

    /// <summary>
    /// Only the three services and the view manager are null-checked; the validation factories and
    /// the event manager are taken from serviceProvider without a check, and the event
    /// subscriptions run during construction.
    /// </summary>
    public ScriptMessageManager(
      [NotNull] IUIServiceProvider uiServiceProvider,
      [NotNull] IServiceClientFactory serviceClientFactory,
      [NotNull] IDomainServiceProvider serviceProvider,
      IScriptViewManager scriptViewManager)
    {
      _uiServiceProvider = uiServiceProvider ?? throw Exceptions.ArgumentNull(nameof(uiServiceProvider));
      _serviceClientFactory = serviceClientFactory ?? throw Exceptions.ArgumentNull(nameof(serviceClientFactory));
      _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
      _scriptViewManager = scriptViewManager ?? throw Exceptions.ArgumentNull(nameof(scriptViewManager));
      _validationServiceFactory = serviceProvider.GetService<IValidationServiceFactory>();
      _validationContextFactory = serviceProvider.GetService<IValidationContextFactory>();

      _eventManager = _serviceProvider.GetService<IEventManager>();
      _eventManager.Subscribe<BindingSourcesModifiedEventArgs>(OnBindingSourcesModifiedEvent);
      _eventManager.Subscribe<ObjectModifiedEventArgs>(OnObjectModifiedEvent);

      // The handler is bound to this instance, so removing it first only drops an earlier
      // registration by this same instance, which keeps the language message from being sent
      // twice.
      LocalizeDictionary.Instance.PropertyChanged -= OnApplicationLanguageChanged;
      LocalizeDictionary.Instance.PropertyChanged += OnApplicationLanguageChanged;

      _progressService = _uiServiceProvider.Resolve<IProgressService>();
      _messageDialogService = _uiServiceProvider.Resolve<IMessageDialogService>();

      // Must stay after the field assignments, because the handlers are constructed from
      // _serviceProvider, _serviceClientFactory, _uiServiceProvider and _scriptViewManager.
      RegisterMessageHandlers();
    }

    private void RegisterMessageHandlers()
    {
      _messageHandlers.Add(
        WebViewHandleMessages.SaveData,
        new SaveDataMessageHandler(_serviceProvider, _serviceClientFactory, _scriptViewManager));
      _messageHandlers.Add(
        WebViewHandleMessages.VariableCreation,
        new VariableCreationMessageHandler(_uiServiceProvider, _scriptViewManager));
    }

    /// <summary>
    /// The arguments are checked outside the async method, so a null argument throws at the call
    /// itself instead of inside the returned task.
    /// </summary>
    public Task ProcessMessageAsync(
      [NotNull] ICommunicationManager communicationManager,
      [NotNull] string message)
    {
      if (communicationManager == null)
      {
        throw Exceptions.ArgumentNull(nameof(communicationManager));
      }

      if (message == null)
      {
        throw Exceptions.ArgumentNull(nameof(message));
      }

      return ProcessMessageCoreAsync(communicationManager, message);
    }

    private async Task ProcessMessageCoreAsync(
      [NotNull] ICommunicationManager communicationManager,
      [NotNull] string message)
    {
      // Only the MessageType property is read here; the full message is deserialized later into a
      // type that depends on the branch taken.
      var messageType = Serializer.GetValueFromJsonString<string>(message, nameof(TextScriptMessage.MessageType));
      // ShowDialog and ProgressBar return from this switch. EditorLoaded and
      // FeedbackClickCompleted break, so they still pass through the set lookups below. A type
      // that matches nothing anywhere is ignored.
      switch (messageType)
      {
        case WebViewHandleMessages.EditorLoaded:
          // Only a web view wrapper can react to the editor being loaded; any other communication
          // manager skips this step.
          if (communicationManager is IWebViewWrapper webViewWrapper)
          {
            await webViewWrapper.HandleEditorLoaded().ConfigureAwait(true);
          }

          break;
        case WebViewHandleMessages.FeedbackClickCompleted:
          if (communicationManager is IWebViewWrapper view)
          {
            view.SetWebViewFocus();
          }
          break;
        case WebViewHandleMessages.ShowDialog:
          HandleShowDialogMessage(message);
          return;
        case WebViewHandleMessages.ProgressBar:
          HandleProgressBarMessage(message);
          return;
      }

      // The checks run in a fixed order and the first match wins: request set, then registered
      // handlers, then container-view types.
      if (_textEditorRequestMessages.Contains(messageType))
      {
        var deserializedMessage = Serializer.Deserialize<TextScriptMessage>(message, false);
        // The response is awaited before it is posted, so each request gets exactly one reply on
        // the manager that asked.
        var response = await TextScriptRequestMessageProvider.GetRequestResultAsync(deserializedMessage, _serviceClientFactory).ConfigureAwait(true);
        await communicationManager.PostMessageAsync(response).ConfigureAwait(true);
      }
      else if (_messageHandlers.TryGetValue(messageType, out var handler))
      {
        await handler.ProcessMessageAsync(communicationManager, message).ConfigureAwait(true);
      }
      else if (TextEditorContainerHandleMessagesTypes.Contains(messageType))
      {
        var deserializedMessage = Serializer.Deserialize<TextScriptMessage>(message, false);
        await _scriptViewManager.SendMessageToContainerViewAsync(communicationManager, deserializedMessage).ConfigureAwait(true);
      }
    }

    /// <summary>
    /// The payload carries localization keys, not display text; both are resolved in the Main
    /// localization resource and shown in an information dialog with only an OK button, whose
    /// result is not used.
    /// </summary>
    private void HandleShowDialogMessage(string message)
    {
      var textScriptMessage = Serializer.Deserialize<TextScriptMessage<TextEditorShowDialog>>(message, true);
      var messageHead = LocalizationTextProvider.Default.GetLocalizedText(
        "Bellero.Main.Localization",
        textScriptMessage.Payload.MessageHead);
      var localizedMessage = LocalizationTextProvider.Default.GetLocalizedText(
        "Bellero.Main.Localization",
        textScriptMessage.Payload.MessageKey!);

      var dialogInfo = new MessageDialogInfo
      {
        Title = messageHead,
        Message = localizedMessage,
        DefaultButton = MessageDialogResult.OK,
        DialogButtons = MessageDialogButtonGroup.OK,
        Image = MessageDialogImage.Information
      };
      _messageDialogService.ShowMessageDialog(
        dialogInfo,
        new MessageDialogOptions(),
        null);
    }

    /// <summary>
    /// A payload with IsStart false ends the current progress and ignores the header and message.
    /// Otherwise an empty header or message becomes an empty string without any lookup. Lookups use
    /// the ScreenDesign resource, and a null lookup result is also replaced by an empty string
    /// before an indeterminate progress is started.
    /// </summary>
    private void HandleProgressBarMessage(string textScriptMessage)
    {
      var textEditorProgressBar =
        Serializer.Deserialize<TextScriptMessage<TextEditorProgressBar>>(textScriptMessage, true);

      if (!textEditorProgressBar.Payload.IsStart)
      {
        _progressService.EndProgress();
        return;
      }

      var header = string.IsNullOrEmpty(textEditorProgressBar.Payload.Header)
        ? string.Empty
        : LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.ScreenDesign.Localization",
          textEditorProgressBar.Payload.Header);

      var message = string.IsNullOrEmpty(textEditorProgressBar.Payload.Message)
        ? string.Empty
        : LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.ScreenDesign.Localization",
          textEditorProgressBar.Payload.Message);

      _progressService.StartProgress(
        header ?? string.Empty,
        message ?? string.Empty,
        indeterminate: true);
    }

    /// <summary>
    /// If the view manager has no context for this manager, nothing is sent. Otherwise the screen
    /// script details are posted before the view manager is told that navigation has completed, so
    /// the editor receives its content first.
    /// </summary>
    public async Task HandleNavigationCompletedAsync([NotNull] ICommunicationManager communicationManager)
    {
      if (communicationManager == null)
      {
        throw Exceptions.ArgumentNull(nameof(communicationManager));
      }

      var context = _scriptViewManager.GetContext(communicationManager);
      if (context == null)
      {
        return;
      }

      var screenDetailsMessage =
        await TextScriptEditorInitMessageHelper.GetScreenScriptDetailsMessageAsync(
            context,
            _serviceClientFactory.GetInstance<IScriptBlockServiceFactory>(),
            _serviceClientFactory.GetInstance<ITextScriptService>())
          .ConfigureAwait(true);

      await communicationManager.PostMessageAsync(screenDetailsMessage).ConfigureAwait(true);
      _scriptViewManager.HandelNavigationCompleted(communicationManager);
    }

    public void SetFocusToEditor(ICommunicationManager communicationManager)
    {
      if (communicationManager == null)
      {
        throw Exceptions.ArgumentNull(nameof(communicationManager));
      }

      _scriptViewManager.SetFocusToEditor(communicationManager);
    }

    /// <summary>
    /// TextScriptShortcut.None sends nothing. Any other value is sent by its enum name, and a
    /// missing context throws InvalidOperationException. The returned task is always already
    /// completed.
    /// </summary>
    public Task SendTextScriptShortCutMessageAsync(
      [NotNull] ICommunicationManager communicationManager,
      TextScriptShortcut textScriptShortcut)
    {
      if (communicationManager == null)
      {
        throw Exceptions.ArgumentNull(nameof(communicationManager));
      }

      if (textScriptShortcut != TextScriptShortcut.None)
      {
        communicationManager.PostMessageAsync(new TextScriptMessage
        {
          MessageType = EditorContentRequestMessages.Shortcut,
          Id = Guid.NewGuid(),
          Context = _scriptViewManager.GetContext(communicationManager) ?? throw Exceptions.InvalidOperation("to send message context is required"),
          Payload = new TextScriptShortcutMessage { Shortcut = textScriptShortcut.ToString() }
        });
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Runs on every PropertyChanged of LocalizeDictionary, whatever the property, and sends a
    /// LanguageChanged message to every open editor.
    /// </summary>
    private async void OnApplicationLanguageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      await PostMessageToAllOpenCommunicationManagersAsync(TextScriptEditorInitMessageHelper.LanguageChanged, null)
        .ConfigureAwait(true);
    }

    /// <summary>
    /// Only two message types are allowed; any other type throws InvalidOperationException before
    /// anything is posted. The LanguageChanged payload holds ResourceHelper.ApplicationLanguage as
    /// it is when this method is called.
    /// </summary>
    public Task PostMessageToAllOpenCommunicationManagersAsync(string messageType, object? data)
    {
      var message = messageType switch
      {
        TextScriptEditorInitMessageHelper.ApplicationGotFocusFromEditor => new TextScriptMessage
        {
          MessageType =
            TextScriptEditorInitMessageHelper.ApplicationGotFocusFromEditor,
          Id = Guid.NewGuid(),
          Payload = string.Empty
        },
        TextScriptEditorInitMessageHelper.LanguageChanged => new TextScriptMessage
        {
          MessageType = TextScriptEditorInitMessageHelper.LanguageChanged,
          Id = Guid.NewGuid(),
          Payload = new TextScriptLanguage(ResourceHelper.ApplicationLanguage)
        },
        _ => throw Exceptions.InvalidOperation(
          $"{messageType} MessageType is not supposed to send  all open editors")
      };

      return _scriptViewManager.PostMessageToAllOpenCommunicationManagersAsync(message);
    }

    /// <summary>
    /// The text script service first reports which scripts are affected. An empty result returns
    /// before the semaphore is taken. Otherwise each entry becomes one message to the silent view:
    /// the key is the ScreenId and the value is the payload. All messages run at once. For example,
    /// three affected screens produce three concurrent InvokeAsync calls. The message type depends
    /// on whether text mode is active.
    /// </summary>
    private async void OnBindingSourcesModifiedEvent(
      [NotNull] BindingSourcesModifiedEventArgs bindingSourcesModifiedEventArgs)
    {
      var modifiedInfo = await _serviceClientFactory
        .GetInstance<ITextScriptService>()
        .GetObjectModifiedInfoAsync(bindingSourcesModifiedEventArgs)
        .ConfigureAwait(true);

      if (modifiedInfo.Count == 0)
      {
        return; //no scripts affected
      }

      try
      {
        await _semaphore.WaitAsync().ConfigureAwait(true);

        var silentManager = _scriptViewManager.GetSilentView();

        // The shared validation context stays open until all invocations have completed and is
        // disposed when the try block ends, before the semaphore is released.
        using var _ = _validationContextFactory.CreateShared(bindingSourcesModifiedEventArgs.StoreInfo);
        await Task.WhenAll(modifiedInfo.Select(info => silentManager.InvokeAsync<SaveDataInfo>(
            new TextScriptMessage
            {
              MessageType =
                ScriptModeConfiguration.IsTextScriptMode
                  ? EditorContentRequestMessages.ObjectModified
                  : EditorContentRequestMessages.BlockModeObjectModified,
              Context = new Context
              {
                ScreenId = info.Key,
                StoreInfo = bindingSourcesModifiedEventArgs.StoreInfo
              },
              Id = Guid.NewGuid(),
              Payload = info.Value
            })))
          .ConfigureAwait(false);
      }
      finally
      {
        // Released in finally, so a failing invocation still lets the next binding-source event
        // proceed.
        _semaphore.Release();
      }
    }

    /// <summary>
    /// A null rename info or store ends the call without work. Otherwise each renamed entry becomes
    /// a ReplaceReferenceObject message for its screen, and all are sent to the silent view at
    /// once. This path does not take the semaphore.
    /// </summary>
    public async Task MigrateLegacyTextScriptCode(
      AllLegacyTextScriptRenameInfo? allLegacyTextScriptRenameInfo,
      StoreInfo? storeInfo,
      CancellationToken cancellationToken = default)
    {
      if (allLegacyTextScriptRenameInfo == null)
      {
        return;
      }

      if (storeInfo == null)
      {
        return;
      }

      var renamedInfo = await _serviceClientFactory
        .GetInstance<ITextScriptService>()
        .GetLegacyObjectRenamedInfoAsync(allLegacyTextScriptRenameInfo, storeInfo, cancellationToken)
        .ConfigureAwait(true);

      if (renamedInfo.Count == 0)
      {
        return; //no scripts affected
      }

      var silentManager = _scriptViewManager.GetSilentView();

      await Task.WhenAll(renamedInfo.Select(info => new TextScriptMessage
          {
            MessageType = EditorContentRequestMessages.ReplaceReferenceObject,
            Context = new Context
            {
              ScreenId = info.Key,
              StoreInfo = storeInfo
            },
            Id = Guid.NewGuid(),
            Payload = info.Value
          }).Select(t => silentManager.InvokeAsync<SaveDataInfo>(t)))
        .ConfigureAwait(false);
    }

    /// <summary>
    /// Works like MigrateLegacyTextScriptCode: each script section found by index becomes a
    /// ConvertTextScriptToBlock message for its screen, and all are sent to the silent view at
    /// once. A null argument or an empty result returns without sending.
    /// </summary>
    public async Task ConvertTextScriptCodeToBlock(
      TextScriptToBlockConversionInfo? textScriptToBlockConversionInfo,
      StoreInfo? storeInfo,
      CancellationToken cancellationToken = default)
    {
      if (textScriptToBlockConversionInfo == null)
      {
        return;
      }

      if (storeInfo == null)
      {
        return;
      }

      var sectionTypeInfo = await _serviceClientFactory
        .GetInstance<ITextScriptService>()
        .GetSectionInfoByIndexAsync(textScriptToBlockConversionInfo, storeInfo, cancellationToken)
        .ConfigureAwait(true);

      if (sectionTypeInfo.Count == 0)
      {
        return; //no scripts affected
      }

      var silentManager = _scriptViewManager.GetSilentView();

      await Task.WhenAll(sectionTypeInfo.Select(info => new TextScriptMessage
          {
            MessageType = EditorContentRequestMessages.ConvertTextScriptToBlock,
            Context = new Context
            {
              ScreenId = info.Key,
              StoreInfo = storeInfo
            },
            Id = Guid.NewGuid(),
            Payload = info.Value
          }).Select(t => silentManager.InvokeAsync<SaveDataInfo>(t)))
        .ConfigureAwait(false);
    }

    /// <summary>
    /// Reacts only when five conditions all hold: the arguments are non-null, text mode is active,
    /// the change involves the project, modified changes exist, and at least one modified project
    /// property is in TextScriptProjectProperties. For example, a change to Scripts.FontSize
    /// passes, while a project change that touches none of the three properties returns here.
    /// </summary>
    private void OnObjectModifiedEvent(ObjectModifiedEventArgs? obj)
    {
      if (obj == null)
      {
        return; //no changes
      }

      if (!ScriptModeConfiguration.IsTextScriptMode)
      {
        return;
      }

      if (!obj.ObjectTypes.Contains(ObjectType.Project))
      {
        return;
      }

      var projectChanges = obj.ChangeInfo.GetChanges(ChangeType.Modified);
      if (projectChanges == null)
      {
        return;
      }

      if (!projectChanges.Where(x => x.ObjectType == ObjectType.Project).SelectMany(x => x.PropertyFullNames)
        .Any(property=>TextScriptProjectProperties.Contains(property)))
      {
        return;
      }

      // The project details are read once, when the event is handled, and the same message object
      // goes to every open editor.
      var projectMessage = new TextScriptMessage
      {
        MessageType = EditorContentRequestMessages.ProjectDetails,
        Id = Guid.NewGuid(),
        Payload = TextScriptEditorInitMessageHelper.GetProjectDetailsMessage(
          _serviceClientFactory.GetInstance<IProjectService>())
      };

      // The post is queued on the application dispatcher and this method returns without waiting
      // for it; if Dispatcher is null, nothing is posted.
      Application.Current.Dispatcher?.InvokeAsync(() =>
        _scriptViewManager.PostMessageToAllOpenCommunicationManagersAsync(projectMessage));
    }

    /// <summary>
    /// Checks both arguments and then hands the message to the view manager for the given store;
    /// the returned task is not awaited here.
    /// </summary>
    private void PostMessageToAllOpenCommunicationManagers(
      [NotNull] StoreInfo storeInfo,
      [NotNull] TextScriptMessage textScriptMessage)
    {
      if (storeInfo == null)
      {
        throw Exceptions.ArgumentNull(nameof(storeInfo));
      }

      if (textScriptMessage == null)
      {
        throw Exceptions.ArgumentNull(nameof(textScriptMessage));
      }

      _scriptViewManager.PostMessageAsync(storeInfo, textScriptMessage);
    }

    /// <summary>
    /// The steps run in order, and any failure returns false before anything changes: same mode,
    /// busy, user declines, save not confirmed, or a script that cannot convert. Only after all of
    /// them pass does the switch clear undo history, remove old errors, persist the new mode,
    /// publish the change and revalidate everything under a progress indicator.
    /// </summary>
    public async Task<bool> SwitchScriptModeAsync(ScriptMode newMode, StoreInfo? storeInfo, CancellationToken cancellationToken = default)
    {
      // Example: with text mode active, a request for ScriptMode.Text matches the first clause and
      // returns false, so no dialog is shown.
      if ((ScriptModeConfiguration.IsTextScriptMode && newMode == ScriptMode.Text) ||
          (!ScriptModeConfiguration.IsTextScriptMode && newMode == ScriptMode.Block))
      {
        return false;
      }

      if (await ShowDialogIfBusy(newMode).ConfigureAwait(true))
      {
        return false;
      }

      if (!ConfirmModeSwitch(newMode))
      {
        return false;
      }

      if (!await ConfirmSaveProject().ConfigureAwait(true))
      {
        return false;
      }

      if (!await ValidateAndRemoveOrphansBeforeModeSwitchAsync(newMode, storeInfo, cancellationToken).ConfigureAwait(true))
      {
        return false;
      }

      var progressId = _progressService.StartProgress(LocalizationTextProvider.Default.GetLocalizedText(
        "Bellero.Main.Localization",
        "MSG_VALIDATING"), indeterminate: true);
      try
      {
        // Undo history for the store is cleared before the mode changes, so no step recorded under
        // the old mode remains to be undone afterwards.
        AppContextProvider.CurrentContext.ClearUndoRedoStack(storeInfo);

        await RemoveErrorsAsync(storeInfo).ConfigureAwait(false);
        // SetScriptModeAsync updates the static flag, so the ScriptModeChangeEventArgs subscribers
        // and ValidateAllScriptsAsync below already see the new mode when they choose their
        // validation path.
        await SetScriptModeAsync(newMode).ConfigureAwait(false);

        _eventManager.Publish<ScriptModeChangeEventArgs>(null);

        await ValidateAllScriptsAsync(storeInfo, cancellationToken).ConfigureAwait(false);

        return true;
      }
      finally
      {
        // Disposing the progress handle in finally ends the indicator even when a step above
        // throws.
        progressId?.Dispose();
      }
    }

    /// <summary>
    /// The static flag is set before the patch is applied, so it holds the new mode even if
    /// applying the patch to the project settings throws.
    /// </summary>
    private async Task SetScriptModeAsync(ScriptMode newMode)
    {
      ScriptModeConfiguration.IsTextScriptMode = newMode == ScriptMode.Text;

      var projectService = _serviceClientFactory.GetInstance<IProjectService>();
      var patchFactory = _serviceProvider.GetService<IPatchFactory>();

      var projectSettings = projectService.GetProjectSettings();
      var projectSettingsPatch = patchFactory.CreatePatch<ProjectSettings>(projectSettings.UniqueId);
      projectSettingsPatch.Replace("Scripts.ScriptMode", newMode);
      await projectService.ApplyPatchToProjectSettingAsync(projectSettingsPatch).ConfigureAwait(false);
    }

    /// <summary>
    /// Only Block and ScriptSection errors are removed, so that validation in the new mode starts
    /// without errors from the old representation.
    /// </summary>
    private async Task RemoveErrorsAsync(StoreInfo storeInfo)
    {
      // The scripts' errors (screens' and the global script's) are kept under their blocks and sections.
      await _validationServiceFactory
        .CreateValidationService(storeInfo)
        .RemoveErrorsAsync(new RemoveErrorOptions { ObjectTypes = { ObjectType.Block, ObjectType.ScriptSection } })
        .ConfigureAwait(false);
    }

    /// <summary>
    /// Gathers every screen, content and the global script, then validates them as text scripts or
    /// as blocks according to the mode in effect now. The helper is created anew on each call with
    /// the current silent view.
    /// </summary>
    public async Task ValidateAllScriptsAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default)
    {
      var scriptInfos = await GetAllScriptIdsAsync(storeInfo, cancellationToken).ConfigureAwait(true);

      var validationHelper = new ScriptValidationHelper(_serviceClientFactory, _validationServiceFactory, _validationContextFactory, _scriptViewManager.GetSilentView());
      if (ScriptModeConfiguration.IsTextScriptMode)
      {
        await validationHelper.ValidateAllTextScriptsAsync(scriptInfos, storeInfo, cancellationToken).ConfigureAwait(false);
      }
      else
      {
        await validationHelper.ValidateAllScreenBlocksAsync(scriptInfos, storeInfo, cancellationToken).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Both arguments are required. In block mode this method does nothing and returns a completed
    /// task, because only text scripts are validated by section.
    /// </summary>
    public Task ValidateSectionsAsync([NotNull] SectionIndices sectionIndices,[NotNull] StoreInfo storeInfo, CancellationToken cancellationToken = default)
    {
      if (sectionIndices == null)
      {
        throw new ArgumentNullException(nameof(sectionIndices));
      }

      if (storeInfo == null)
      {
        throw new ArgumentNullException(nameof(storeInfo));
      }

      if (!ScriptModeConfiguration.IsTextScriptMode)
      {
        return Task.CompletedTask;
      }

      var validationHelper = new ScriptValidationHelper(_serviceClientFactory, _validationServiceFactory, _validationContextFactory, _scriptViewManager.GetSilentView());

      return validationHelper.ValidateSectionsAsync(sectionIndices, storeInfo, cancellationToken);
    }

    /// <summary>
    /// Only a Yes result confirms the switch; No or any other dialog result returns false.
    /// </summary>
    private bool ConfirmModeSwitch(ScriptMode newMode)
    {
      var title =
        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "MSG_CONFIRMATION_LABEL");

      var scriptModeSwitchingLabel =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          newMode == ScriptMode.Block
            ? "DLG_TITLE_EDITOR_TEXT_TO_BLOCKLY"
            : "DLG_TITLE_EDITOR_BLOCKLY_TO_TEXT");

      // Builds a header of the form "Title (Label)" with the invariant culture.
      var header = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", title, scriptModeSwitchingLabel);

      var message =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          newMode == ScriptMode.Block
            ? "MSG_EDITOR_TEXT_TO_BLOCKLY"
            : "MSG_EDITOR_BLOCKLY_TO_TEXT");

      var dialogInfo = new MessageDialogInfo
      {
        Title = header,
        Message = message,
        DefaultButton = MessageDialogResult.OK,
        DialogButtons = MessageDialogButtonGroup.YesNo,
        Image = MessageDialogImage.Information
      };

      var confirmationResult = _messageDialogService.ShowMessageDialog(
        dialogInfo,
        new MessageDialogOptions(),
        null);

      return confirmationResult == MessageDialogResult.Yes;
    }

    /// <summary>
    /// The switch continues only if the task left in SaveTask after Publish returns completes with
    /// true; ValidateAndRemoveOrphansBeforeModeSwitchAsync depends on the project being saved
    /// first.
    /// </summary>
    private Task<bool> ConfirmSaveProject()
    {
      var saveRequestEventArgs = new SaveRequestEventArgs();
      _eventManager.Publish(saveRequestEventArgs);

      return saveRequestEventArgs.SaveTask;
    }

    /// <summary>
    /// Every script is checked before anything is changed, and each failure is collected by
    /// category. If any script fails, progress ends, a dialog lists the failures and false is
    /// returned, so no orphan blocks are removed. Orphan removal runs only for a switch to text
    /// mode, and only after all checks pass.
    /// </summary>
    private async Task<bool> ValidateAndRemoveOrphansBeforeModeSwitchAsync(ScriptMode newMode, StoreInfo? storeInfo, CancellationToken cancellationToken = default)
    {
      var progressId = _progressService.StartProgress(LocalizationTextProvider.Default.GetLocalizedText(
        "Bellero.Main.Localization",
        "MSG_VALIDATING"), indeterminate: true);
      try
      {
        var errorInfo = new ScriptModeErrorInfo();
        var scriptInfos = await GetAllScriptIdsAsync(storeInfo, cancellationToken).ConfigureAwait(true);
        var removeOrphansScripts = new List<IScriptService>();
        foreach (var scriptInfo in scriptInfos)
        {
          var scriptService = _serviceClientFactory.GetInstance<IScriptService>(storeInfo, scriptInfo.UniqueId);
          var canSwitch = newMode == ScriptMode.Block
            ? await scriptService.CanSwitchToBlockModeAsync(cancellationToken).ConfigureAwait(true)
            : await scriptService.CanSwitchToTextModeAsync(cancellationToken).ConfigureAwait(true);
          if (!canSwitch)
          {
            errorInfo.SetError(scriptInfo.Category, scriptInfo.Id);
          }

          // Services are collected during the check loop and used only if no script failed, so a
          // partial failure leaves every script untouched.
          if (newMode == ScriptMode.Text)
          {
            removeOrphansScripts.Add(scriptService);
          }
        }

        if (errorInfo.HasError)
        {
          // Progress is ended before the dialog so the indicator does not stay over it; the handle
          // is still disposed in finally.
          _progressService.EndProgress();
          if (newMode == ScriptMode.Text)
          {
            ShowEditorConversionFailedMessage(errorInfo);
          }
          else
          {
            ShowBlockConversionFailedMessage(errorInfo);
          }
          return false;
        }

        foreach (var service in removeOrphansScripts)
        {
          await service.RemoveOrphanBlocksAsync(cancellationToken).ConfigureAwait(true);
        }

        return true;
      }
      finally
      {
        progressId?.Dispose();
      }
    }

    /// <summary>
    /// Shown when a switch to text mode fails; the base message is followed by lines naming the
    /// global script, screens or contents that failed.
    /// </summary>
    private void ShowEditorConversionFailedMessage(ScriptModeErrorInfo canSwitchInfo)
    {
      var title =
        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_TITLE_EDITOR_CONVERSION");

      var scriptModeConversionLabel =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          "DLG_TITLE_EDITOR_BLOCKLY_TO_TEXT");

      var header = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", title, scriptModeConversionLabel);

      var message =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          "DLG_EDITOR_BLOCKLY_TO_TEXT_FAILED");
      message = UpdateErrorMessage(message, canSwitchInfo);
      var dialogInfo = new MessageDialogInfo
      {
        Title = header,
        Message = message,
        DefaultButton = MessageDialogResult.OK,
        DialogButtons = MessageDialogButtonGroup.OK,
        Image = MessageDialogImage.Information
      };

      _messageDialogService.ShowMessageDialog(dialogInfo, new MessageDialogOptions(), null);
    }

    /// <summary>
    /// Same layout as the text-mode failure dialog, with the block-mode title and message keys.
    /// </summary>
    private void ShowBlockConversionFailedMessage(ScriptModeErrorInfo canSwitchInfo)
    {
      var title =
        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_TITLE_EDITOR_CONVERSION");

      var scriptModeConversionLabel =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          "DLG_TITLE_EDITOR_TEXT_TO_BLOCKLY");

      var header = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", title, scriptModeConversionLabel);

      var message =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          "MSG_EDITOR_TEXT_TO_BLOCKLY_FAILED");
      message = UpdateErrorMessage(message, canSwitchInfo);
      var dialogInfo = new MessageDialogInfo
      {
        Title = header,
        Message = message,
        DefaultButton = MessageDialogResult.OK,
        DialogButtons = MessageDialogButtonGroup.OK,
        Image = MessageDialogImage.Information
      };

      _messageDialogService.ShowMessageDialog(dialogInfo, new MessageDialogOptions(), null);
    }

    /// <summary>
    /// Adds up to three lines: the global scripts label, then screens with their ids, then contents
    /// with their ids. For example, a global failure plus screens 3 and 7 gives the message, a
    /// newline and the global label, then a newline and "&lt;screens label&gt; : (3,7)".
    /// </summary>
    private static string UpdateErrorMessage(string message, ScriptModeErrorInfo canSwitchInfo)
    {
      if (canSwitchInfo.HasGlobalScriptError)
      {
        var globalScriptText = LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.ScreenDesign.Localization",
          "GLOBAL_SCRIPTS");
        message += Environment.NewLine + globalScriptText;
      }

      if (canSwitchInfo.ScreenIds.Count > 0)
      {
        var errorText = GetErrorIdsText(canSwitchInfo.ScreenIds);
        var screensText = LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.ScreenDesign.Localization",
          "FOLDER_SCREENS");
        screensText = string.Format(CultureInfo.InvariantCulture, "{0} : ({1})", screensText, errorText);
        message += Environment.NewLine + screensText;
      }

      if (canSwitchInfo.ContentIds.Count > 0)
      {
        var errorText = GetErrorIdsText(canSwitchInfo.ContentIds);
        var contentText = LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.ScreenDesign.Localization",
          "FOLDER_CONTENTS");
        contentText = string.Format(CultureInfo.InvariantCulture, "{0} : ({1})", contentText, errorText);
        message += Environment.NewLine + contentText;
      }

      return message;
    }

    /// <summary>
    /// Joins ids with commas and no trailing comma, and inserts a line break after every eighth id
    /// up to the 32nd. For example, ten ids give "1,…,8," followed by a line break and "9,10". With
    /// exactly eight ids, the eighth is the last, so it gets neither a comma nor a break. An empty
    /// list gives an empty string.
    /// </summary>
    private static string GetErrorIdsText(IList<int> ids)
    {
      var index = 0;
      var lastItemIndex = ids.Count;
      var stringBuilder = new StringBuilder();
      foreach (var id in ids)
      {
        index++;
        if (index != lastItemIndex)
        {
          stringBuilder.Append(id.ToString(CultureInfo.InvariantCulture)).Append(',');
          if (index % 8 == 0 && index <= 32)
          {
            stringBuilder.AppendLine();
          }
        }
        else
        {
          stringBuilder.Append(id.ToString(CultureInfo.InvariantCulture));
        }
      }

      return stringBuilder.ToString();
    }

    /// <summary>
    /// Decides which collection ScriptModeErrorInfo.SetError records a failing script in.
    /// </summary>
    internal enum ScriptCategory
    {
      Screen,
      Content,
      Global
    }

    /// <summary>
    /// The order is fixed: screens from the screens folder tree first, then contents from the
    /// contents folder tree, and the global script last with Id 0.
    /// </summary>
    private async Task<IList<ScriptInfo>> GetAllScriptIdsAsync(StoreInfo? storeInfo, CancellationToken cancellationToken = default)
    {
      var service = _serviceClientFactory.GetInstance<IScreenDesignService>(storeInfo);
      var screenDesignHierarchyInfo = await service
        .GetScreenDesignHierarchyInfoAsync(cancellationToken)
        .ConfigureAwait(false);

      var screenIds = new List<ScriptInfo>();
      GetScreenOrContentIds(screenDesignHierarchyInfo.ScreensFolderInfo.Children, screenIds);
      GetScreenOrContentIds(screenDesignHierarchyInfo.ContentsFolderInfo.Children, screenIds);
      screenIds.Add(new ScriptInfo(ScriptCategory.Global, ScriptBlockHelper.GlobalScriptId, 0));

      return screenIds;
    }

    /// <summary>
    /// Walks the tree depth-first; items inside a folder are added where the folder sits, so the
    /// list follows the hierarchy order.
    /// </summary>
    private static void GetScreenOrContentIds(IEnumerable<UniqueObjectInfoBase> screens, List<ScriptInfo> screenIds)
    {
      foreach (var screen in screens)
      {
        if (screen is ScreenFolderInfo screenFolder)
        {
          GetScreenOrContentIds(screenFolder.Children, screenIds);
        }

        if (screen is ContentFolderInfo contentFolder)
        {
          GetScreenOrContentIds(contentFolder.Children, screenIds);
        }

        if (screen is ScreenInfo screenInfo)
        {
          screenIds.Add(
            new ScriptInfo(ScriptCategory.Screen, screenInfo.UniqueId, screenInfo.Id));
        }

        if (screen is ContentInfo contentInfo)
        {
          screenIds.Add(
            new ScriptInfo(ScriptCategory.Content, contentInfo.UniqueId, contentInfo.Id));
        }
      }
    }

    /// <summary>
    /// When no script is being processed, returns false without showing anything. Otherwise it
    /// shows a warning dialog asking the user to try again and returns true, which stops the mode
    /// switch.
    /// </summary>
    private Task<bool> ShowDialogIfBusy(ScriptMode newScriptMode)
    {
      if (!TextScriptProcessingStatus.IsProcessingScript)
      {
        return Task.FromResult(TextScriptProcessingStatus.IsProcessingScript);
      }

      var title =
        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_TITLE_EDITOR_CONVERSION");

      var scriptModeConversionLabel =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          newScriptMode == ScriptMode.Block
            ? "DLG_TITLE_EDITOR_TEXT_TO_BLOCKLY"
            : "DLG_TITLE_EDITOR_BLOCKLY_TO_TEXT");

      var header = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", title, scriptModeConversionLabel);

      var message =
        LocalizationTextProvider.Default.GetLocalizedText(
          "Bellero.Main.Localization",
          "MSG_APPLICATIONBUSY_TRYAGAIN");
      var dialogInfo = new MessageDialogInfo
      {
        Title = header,
        Message = message,
        DefaultButton = MessageDialogResult.OK,
        DialogButtons = MessageDialogButtonGroup.OK,
        Image = MessageDialogImage.Warning
      };

      _messageDialogService.ShowMessageDialog(
        dialogInfo,
        new MessageDialogOptions(),
        null);


      return Task.FromResult(TextScriptProcessingStatus.IsProcessingScript);
    }

    /// <summary>
    /// Collects the scripts that cannot switch mode. Any SetError call sets HasError; the global
    /// script only raises a flag, while screen and content ids are appended in order, and
    /// duplicates are kept.
    /// </summary>
    private sealed class ScriptModeErrorInfo
    {
      public IList<int> ScreenIds { get; } = new List<int>();

      public IList<int> ContentIds { get; } = new List<int>();

      public bool HasError { get; private set; }

      public bool HasGlobalScriptError { get; private set; }


      /// <summary>
      /// A category outside the three known values still sets HasError but is recorded in no list,
      /// so it would not appear in the failure message.
      /// </summary>
      public void SetError(ScriptCategory category, int id)
      {
        HasError = true;
        switch (category)
        {
          case ScriptCategory.Global:
            HasGlobalScriptError = true;
            break;
          case ScriptCategory.Screen:
            ScreenIds.Add(id);
            break;
          case ScriptCategory.Content:
            ContentIds.Add(id);
            break;
        }
      }
    }

    /// <summary>
    /// UniqueId is used to get the script's service, and Id is what failure messages show; the
    /// global script uses ScriptBlockHelper.GlobalScriptId with Id 0.
    /// </summary>
    internal class ScriptInfo
    {
      public ScriptInfo(
        ScriptCategory category,
        Guid uniqueId,
        int id)
      {
        Category = category;
        UniqueId = uniqueId;
        Id = id;
      }

      public ScriptCategory Category { get; }

      public Guid UniqueId { get; }

      public int Id { get; }
    }
  }
}
