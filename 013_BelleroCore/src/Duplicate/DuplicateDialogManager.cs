/*
 * Runs a multi-page duplicate wizard in a modal dialog. ShowDuplicateDialog builds one page per
 * participant whose view model is a duplicate page and gives every page a shared context from
 * getContext. It calls onOk when the dialog closes with a true result. NextAsync and BackAsync
 * move through WizardPages, and both end in SetButtonStates, which sets the back button and the
 * next-button caption.
 */
using Bellero.Core.ApplicationServices;
using Bellero.Core.Events;
using Bellero.Core.Localization;
using Bellero.Core.ViewManagement;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using JaldeMex.BrandIdentity.Controls.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Bellero.Core.Duplicate 
{
    public class DuplicateDialogManager : DialogViewModelBase
    {
        /// <summary>
        /// Set on each ShowDuplicateDialog call and read by RequestRestart, so every rebuild uses
        /// the same keys.
        /// </summary>
        private IList<ViewCompositionKey> _participants;

        private IUIServiceProvider _uiServiceProvider;

        private string _nextButtonText;

        private bool _isBackButtonEnabled;
        
        public override DialogContext DialogContext { get; protected set; }

        /// <summary>
        /// Rebuilt on each restart; the private setter raises no change notice, so the rebuild
        /// raises it explicitly.
        /// </summary>
        public IList<ContentControl> WizardPages { get; private set; }

        public string NextButtonText 
        { 
            get
            {
                return this._nextButtonText;
            }

            set
            {
                this.SetProperty(ref this._nextButtonText, value);
            }
        }

        public bool IsBackButtonEnabled
        {
            get
            {
                return this._isBackButtonEnabled;
            }

            set
            {
                this.SetProperty(ref this._isBackButtonEnabled, value);
            }
        }

        public async Task ShowDuplicateDialog<T>(DuplicateDialogOptions options, IList<ViewCompositionKey> participants, Func<Task<T>> getContext, Func<T, Task> onOk) where T : class
        {
            this._participants = participants ?? throw new ArgumentNullException(nameof(participants));
            this._uiServiceProvider = UIServiceProvider.Instance;
                
            // Captured by RequestRestart; each rebuild replaces it, so onOk receives the context
            // from the latest rebuild.
            T context = default(T);

            var applicationService = this._uiServiceProvider.Resolve<IApplicationService>();

            var view = new DuplicateWizardView
            {
                RequestRestart = async () =>
                {
                    this.IsBackButtonEnabled = false;
                    context = await getContext().ConfigureAwait(true);
                    this.DialogContext = new DialogContext();

                    this.WizardPages = new List<ContentControl>(this._participants.Count);

                    // Checked only after getContext has run; an empty list throws from the first
                    // build, before the dialog opens.
                    if (this._participants.Count == 0)
                    {
                        throw new NotSupportedException("Page count cannot be zero");
                    }

                    IDuplicatePageViewModel firstModel = null;
                    int step = 0;
                    foreach (var vck in this._participants)
                    {
                        var vc = ScreenControllerBase.CreateViewInfo(vck, this._uiServiceProvider);

                        // A participant whose view model is not a duplicate page gets no page and
                        // no step number.
                        if (!(vc.ViewModel is IDuplicatePageViewModel model))
                        {
                            continue;
                        }

                        if (firstModel == null)
                        {
                            firstModel = model;
                        }

                        model.DuplicateContext = context;

                        var page = new ContentControl
                        {
                            Content = vc.View,
                            DataContext = model
                        };

                        // Steps are 1-based and count only added pages: for participants
                        // [non-page, A, B], A gets step 1 and B gets step 2.
                        page.SetValue(ControlExtensions.WizardPageMetadataProperty, new WizardPageMetadata { Step = ++step, Label = model.Title });
                        this.WizardPages.Add(page);
                    }

                    // firstModel is null if no page was added; back is then enabled and the
                    // caption is the next label.
                    this.SetButtonStates(firstModel);
                    this.OnPropertyChanged(nameof(this.WizardPages));
                }
            };

            await view.RequestRestart().ConfigureAwait(true);

            // A null DialogResult counts as false, so closing without a result skips onOk.
            if (applicationService.DialogService.ShowDialog(
                new DialogViewInfo(
                    view,
                    this,
                    options),
                Application.Current.MainWindow)
                .DialogResult.GetValueOrDefault())
            {
                await onOk(context).ConfigureAwait(true);
            }
        }

        public async Task<IDuplicatePageViewModel> NextAsync(IDuplicatePageViewModel currentPage)
        {
            // Matches by reference; an unknown page is returned unchanged and the button states
            // are left as they were.
            var curIdx = this.WizardPages.IndexOf(x => x.DataContext as IDuplicatePageViewModel == currentPage);

            if (curIdx < 0)
            {
                return currentPage;
            }

            IDuplicatePageViewModel nextPage = currentPage;
            // Only an intermediate page whose CanSkipAsync is false stops the walk. With [First, A
            // skippable, B not, Last], starting from First returns B, and starting from B returns
            // Last.
            while (++curIdx < this.WizardPages.Count)
            {
                var cur = this.WizardPages[curIdx];
                nextPage = cur.DataContext as IDuplicatePageViewModel;

                if (cur.DataContext is IntermediateDuplicatePageViewModel i && !await i.CanSkipAsync().ConfigureAwait(true))
                {
                    break;
                }
            }

            this.SetButtonStates(nextPage);
            return nextPage;
        }

        public async Task<IDuplicatePageViewModel> BackAsync(IDuplicatePageViewModel currentPage)
        {
            var curIdx = this.WizardPages.IndexOf(x => x.DataContext as IDuplicatePageViewModel == currentPage);

            IDuplicatePageViewModel previousPage = currentPage;
            // Same rule, walking backwards; if nothing stops the walk, the first page's model is
            // returned.
            while (--curIdx >= 0)
            {
                var cur = this.WizardPages[curIdx];
                previousPage = cur.DataContext as IDuplicatePageViewModel;

                if (cur.DataContext is IntermediateDuplicatePageViewModel i && !await i.CanSkipAsync().ConfigureAwait(true))
                {
                    break;
                }
            }

            this.SetButtonStates(previousPage);
            return previousPage;
        }

        private void SetButtonStates(IDuplicatePageViewModel nextModel)
        {
            this.IsBackButtonEnabled = !(nextModel is FirstDuplicatePageViewModel);

            // The caption key is TXT_DUPLICATE on a LastPageViewModel and is read from the
            // Bellero.Variable.Localization resource.
            var text = nextModel is LastPageViewModel ? "TXT_DUPLICATE" : "BTN_LABEL_NEXT";
            this.NextButtonText = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Variable.Localization", text);
        }
    }
}
