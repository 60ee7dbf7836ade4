/*
 * Turns a navigation identifier into a navigation event shown in preview mode and publishes it
 * through the event manager.
 */
namespace Bellero.Core.Events
{
    using Domain.Core.Common;

    public class JumpToObjectNavigationManager : IJumpToObjectNavigationManager
    {
        private readonly IEventManager _eventManager;

        public JumpToObjectNavigationManager(IEventManager eventManager)
        {
            _eventManager = eventManager;
        }

        public void NavigateToObject(NavigationObjectIdentifier objectIdentifier)
        {
            var jumpToObjectEvent = PrepareNavigationArgs(objectIdentifier);
            if (jumpToObjectEvent != null)
                _eventManager.Publish(jumpToObjectEvent);
        }

        private static NavigateToViewEventArgs PrepareNavigationArgs(NavigationObjectIdentifier id)
        {
            // If the identifier is null or its ObjectType is null, nothing is published.
            if (id?.ObjectType == null)
            {
                return null;
            }

            // No view key is given; the target is the identifier, which is the only item in
            // ObjectsToNavigate, and its screen id.
            return new NavigateToViewEventArgs(viewKey: null, id.ScreenUniqueId)
            {
                ShowInPreviewMode = true,
                ObjectsToNavigate =
                { 
                    id
                }
            };
        }
    }
}
