using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Core.Events;
using Bellero.Core.UndoRedo;
using Bellero.Shared;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.TextScripting;
using Domain.Core.VariableManagement;

namespace Bellero.TextScriptAgent.Control
{
    /// <summary>
    /// The editor of one screen's script: gets its browser from the script view manager (CreateWebView) and shows it
    /// once the page has loaded; the page's UI state reaches it through the manager and is kept in its properties.
    /// Dispose closes the editor: the manager forgets the view and the browser is disposed.
    /// </summary>
    public sealed class TextScriptEditorView : ContentControl, ITextScriptEditor, IDisposable
    {
        private readonly IServiceClientFactory _serviceClientFactory;
        private readonly IScriptViewManager _scriptViewManager;
        private readonly IWebViewWrapper _webView;

        public TextScriptEditorView([NotNull] IUIServiceProvider uiServiceProvider, [NotNull] Context context)
        {
            if (uiServiceProvider is null)
            {
                throw Exceptions.ArgumentNull(nameof(uiServiceProvider));
            }

            Context = context ?? throw Exceptions.ArgumentNull(nameof(context));
            _serviceClientFactory = uiServiceProvider.Resolve<IServiceClientFactory>();
            _scriptViewManager = uiServiceProvider.Resolve<IScriptViewManager>();
            _webView = _scriptViewManager.CreateWebView(this);
            _webView.PropertyChanged += OnWebViewPropertyChanged;
        }

        public Context Context { get; }

        public bool IsProcessingScript { get; private set; }

        public bool IsEditorFocused { get; private set; }

        public bool IsSectionSelected { get; private set; }

        public bool CanMoveUp { get; private set; }

        public bool CanMoveDown { get; private set; }

        public bool CanFindReplace { get; private set; }

        /// <summary>
        /// The browser is handed out once the page is navigated; it then leaves the hidden host for this view.
        /// </summary>
        private void OnWebViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IWebViewWrapper.BrowserControl))
            {
                Content = _webView.BrowserControl;
            }
        }

        /// <summary>
        /// The script message manager has posted the screen's script to the page: the editor takes the focus when it
        /// is shown.
        /// </summary>
        public void HandleNavigationCompleted()
        {
            if (IsVisible)
            {
                _webView.SetWebViewFocus();
            }
        }

        public void HandleIsEditorFocused(bool isFocused)
        {
            IsEditorFocused = isFocused;
        }

        public void HandleSectionSelection(bool isActive)
        {
            IsSectionSelected = isActive;
        }

        public void HandleTextEditorStatus(bool isBusy)
        {
            IsProcessingScript = isBusy;
        }

        /// <summary>
        /// The page's edit goes on the program's undo stack; undoing or redoing it posts the edit back to the page.
        /// </summary>
        public Task PushToUndoStackAsync(TextScriptUndoDescriptionInfo textScriptUndoDescriptionInfo, string payload)
        {
            AppContextProvider.CurrentContext.PushToUndoStack(
                new TextScriptUndoCommand(_scriptViewManager, Context, textScriptUndoDescriptionInfo, payload));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A local variable the page names is added to the screen's local variables.
        /// </summary>
        public async Task AddLocalVariableAsync(string variableName, string variableType)
        {
            var variable = _serviceClientFactory.GetInstance<IPropertyObjectFactory>()
                .CreatePropertyObject<LocalVariable>(ObjectType.LocalVariable, null, variableName);
            variable.DataType = variableType;
            await _serviceClientFactory.GetInstance<ILocalVariableService>(Context.StoreInfo, Context.ScreenId)
                .AddAsync(variable).ConfigureAwait(true);
        }

        /// <summary>
        /// A click in the page does not move the program's focus, so the browser is focused; a browser that got the
        /// focus needs nothing more.
        /// </summary>
        public void SetFocusToEditor(bool isMouseDown)
        {
            if (isMouseDown)
            {
                _webView.SetWebViewFocus();
            }
        }

        public void ChangeMoveUpDownStatus(bool moveUpStatus, bool moveDownStatus)
        {
            CanMoveUp = moveUpStatus;
            CanMoveDown = moveDownStatus;
        }

        public void ChangeFindReplaceStatus(bool isEnabled)
        {
            CanFindReplace = isEnabled;
        }

        public void Dispose()
        {
            _scriptViewManager.RemoveWebView(_webView);
            _webView.PropertyChanged -= OnWebViewPropertyChanged;
            Content = null;
            _webView.Dispose();
        }

        /// <summary>
        /// One edit of the page: its undo and redo post the page's own description of the edit back to the open
        /// editor of the same screen (Undo, Redo), which puts the old or the new text back.
        /// </summary>
        private sealed class TextScriptUndoCommand : UndoCommand
        {
            private readonly IScriptViewManager _scriptViewManager;
            private readonly Context _context;
            private readonly TextScriptUndoDescriptionInfo _descriptionInfo;
            private readonly string _payload;

            public TextScriptUndoCommand(IScriptViewManager scriptViewManager, Context context,
                TextScriptUndoDescriptionInfo descriptionInfo, string payload)
                : base(null, UndoableAction.Update, context.StoreInfo)
            {
                _scriptViewManager = scriptViewManager;
                _context = context;
                _descriptionInfo = descriptionInfo;
                _payload = payload;
            }

            public override string CommandDescription =>
                string.Join(" ", new[] { _descriptionInfo.Type }.Concat(_descriptionInfo.Params ?? Array.Empty<string>()));

            protected override ObjectType ObjectType => ObjectType.ScriptSection;

            protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                return PostAsync(TextScriptMessageType.Undo);
            }

            protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                return PostAsync(TextScriptMessageType.Redo);
            }

            protected override NavigateToViewEventArgs GetViewToNavigateOverride()
            {
                return new NavigateToViewEventArgs(null, _context.ScreenId);
            }

            private Task<bool> PostAsync(string messageType)
            {
                _scriptViewManager.PostMessageAsync(new TextScriptMessage
                {
                    MessageType = messageType,
                    Id = Guid.NewGuid(),
                    Context = _context,
                    Payload = _payload
                });
                return Task.FromResult(true);
            }
        }
    }
}
