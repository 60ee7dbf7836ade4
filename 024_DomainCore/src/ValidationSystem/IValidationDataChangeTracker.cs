using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Tells listeners that the stored validation data of a store changed.
    /// </summary>
    internal interface IValidationDataChangeTracker
    {
        void PublishAndTrackChanges(bool isInlineValidation, StoreInfo storeInfo);
    }
}
