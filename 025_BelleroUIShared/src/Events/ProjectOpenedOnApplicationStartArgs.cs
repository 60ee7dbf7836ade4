namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    /// <summary>
    /// Определяет данные о проекте, открытом при старте приложения.
    /// </summary>
    public class ProjectOpenedOnApplicationStartArgs : IEventPayload
    {
        /// <summary>
        /// The path of the project opened at application start, as given.
        /// </summary>
        public ProjectOpenedOnApplicationStartArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
