using System.Threading.Tasks;

namespace Bellero.Core
{
    /// <summary>
    /// Gets notified when a property change begins and when it is completed.
    /// </summary>
    public interface IPropertyChangeListener
    {
        /// <summary>
        /// Notifies that the described property changes are about to begin.
        /// </summary>
        /// <param name="propertyChangeInfo">The property change information.</param>
        void NotifyBeginChanges(PropertyChangeInfo propertyChangeInfo);

        /// <summary>
        /// Notifies that the described property changes are completed.
        /// </summary>
        /// <param name="propertyChangeInfo">The property change information.</param>
        Task NotifyCompleteChangesAsync(PropertyChangeInfo propertyChangeInfo);
    }
}
