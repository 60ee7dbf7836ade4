using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.Events
{
    /// <summary>
    /// Event payload that details the information about the view our intending to navigate to
    /// </summary>
    public class NavigateToViewEventArgs : IEventPayload
    {
        /// <summary>
        /// Filled by the sender after construction; the list itself cannot be swapped.
        /// </summary>
        public IList<NavigationObjectIdentifier> ObjectsToNavigate { get; } = new List<NavigationObjectIdentifier>();

        /// <summary>Initializes new instance of <see cref="NavigateToViewEventArgs"/></summary>
        /// <param name="viewKey">View Key</param>
        /// <param name="screenUniqueId">Screen Unique Id</param>
        public NavigateToViewEventArgs(string viewKey, Guid? screenUniqueId)
        {
            ViewKey = viewKey;
            ScreenUniqueId = screenUniqueId;
        }

        /// <summary>Gets the specific view key we want to navigate to</summary>
        public string ViewKey { get; private set; }

        /// <summary>Gets or sets the value indicating whether our view navigation to the view key should be in preview mode</summary>
        public bool ShowInPreviewMode { get; set; }

        /// <summary>Gets unique id of the <see cref="INavigationContext"/> to which this application view should be referred to</summary>
        public Guid? ScreenUniqueId { get; }

        /// <summary>
        /// Lets receivers tell navigation caused by undo apart from user navigation.
        /// </summary>
        public bool IsFromUndoCommand { get; set; }

        /// <summary>Method to modify the View key</summary>
        /// <param name="viewKey">New view Key</param>
        public void ModifyViewKey(string viewKey)
        {
            ViewKey = viewKey;
        }
    }
}
