using Bellero.Core.ApplicationServices;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The about box service; its interface has no members.
    /// </summary>
    public sealed class AboutBoxService : IAboutBoxService
    {
    }
}
