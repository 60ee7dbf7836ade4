/*
 * Plain holder of four strings describing an action, an event type and a selected object.
 */
namespace Domain.Core.TextScripting;

public class EventInfo
{
    public string Action { get; set; }

    public string EventType { get; set; }

    public string SelectedObjectName { get; set; }

    public string SelectedObjectType { get; set; }
}
