/*
 * Publishes a ValidationDataChangeEventArgs with the inline-validation flag and store to the
 * injected event manager; it keeps no state of its own.
 */
using Bellero.Shared;
using Domain.Core.Common;


namespace Domain.Core.ValidationSystem
{
    internal class ValidationDataChangeTracker : IValidationDataChangeTracker
    {
        private readonly IEventManager _eventManager;

        public ValidationDataChangeTracker(IEventManager eventManager)
        {
            _eventManager = eventManager ?? throw Exceptions.ArgumentNull(nameof(eventManager));
        }

        void IValidationDataChangeTracker.PublishAndTrackChanges(bool isInlineValidation, StoreInfo storeinfo)
        {
            _eventManager.Publish(new ValidationDataChangeEventArgs(isInlineValidation, storeinfo));
        }
    }
}
