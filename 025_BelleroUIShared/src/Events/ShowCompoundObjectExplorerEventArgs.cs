namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    /// <summary>
    /// Определяет событие открытия окна редактирования окна составных объектов.
    /// </summary>
    public class ShowCompoundObjectExplorerEventArgs : IEventPayload
    {
    }
}
