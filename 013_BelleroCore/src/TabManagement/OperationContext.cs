/*
 * Carries one settable flag telling callers whether an operation may run.
 */
namespace Bellero.Core.TabManagement
{
    public class OperationContext
    {
        public bool CanExecute { get; set; }
    }
}
