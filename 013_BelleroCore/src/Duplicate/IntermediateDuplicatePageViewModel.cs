/*
 * Gives a default middle step for the duplicate wizard: the step is never skipped, always lets the
 * user move on, and does nothing when it becomes active. Subclasses override these members.
 */
using System.Threading.Tasks;

namespace Bellero.Core.Duplicate
{
    public class IntermediateDuplicatePageViewModel : BindableBase, IDuplicatePageViewModel
    {
        public virtual object DuplicateContext { get; set; }

        public virtual string Title { get; set; }

        public string IconName { get; set; }

        public virtual Task<bool> CanSkipAsync()
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> MoveNextAsync()
        {
            return Task.FromResult(true);
        }

        public virtual Task OnActiveAsync()
        {
            return Task.CompletedTask;
        }
    }
}
