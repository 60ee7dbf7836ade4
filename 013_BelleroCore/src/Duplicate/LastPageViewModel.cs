/*
 * Gives the final step for the duplicate wizard. The step shows Finish, hides Next, always reports
 * it can finish, and is never skipped. Moving next always succeeds, and only the title and
 * activation hook can be overridden.
 */
using System.Threading.Tasks;
using Xceed.Wpf.Toolkit;

namespace Bellero.Core.Duplicate
{
    public class LastPageViewModel : BindableBase, IDuplicatePageViewModel
    {
        public WizardPageButtonVisibility FinishButtonVisibility = WizardPageButtonVisibility.Visible;

        public object DuplicateContext { get; set; }

        public virtual string Title { get; set; }

        public string IconName { get; set; }
        
        public Task<bool> CanSkipAsync()
        {
            return Task.FromResult(false);
        }

        public Task<bool> MoveNextAsync()
        {
            return Task.FromResult(true);
        }
        public virtual Task OnActiveAsync()
        {
            return Task.CompletedTask;
        }

        public bool? CanFinish => true;

        public WizardPageButtonVisibility NextButtonVisibility => WizardPageButtonVisibility.Collapsed;
    }
}
