namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// The shell's about box, handed out by IApplicationService; the shell implements it.
    /// </summary>
    public interface IAboutBoxService
    {
    }
}
