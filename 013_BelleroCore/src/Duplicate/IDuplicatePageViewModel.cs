using System.Threading.Tasks;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    /// A page of the duplicate wizard: it gets the wizard's context, may be skipped, may refuse to
    /// move on, and is told when it becomes the current page.
    /// </summary>
    public interface IDuplicatePageViewModel
    {
        object DuplicateContext { get; set; }

        string Title { get; set; }

        string IconName { get; set; }

        Task<bool> CanSkipAsync();

        Task<bool> MoveNextAsync();

        Task OnActiveAsync();
    }

    /// <summary>
    /// Asked of the wizard's owner when the user restarts the wizard.
    /// </summary>
    public delegate Task RequestRestartAsync();

    /// <summary>
    /// Kinds of problems the duplicate wizard lists.
    /// </summary>
    public enum DuplicateErrorTypes
    {
        Error,
        Warning
    }
}
