using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Hands out validation contexts per store: a shared one kept alive while an
    /// <see cref="ISharedContext"/> is undisposed, or a default one that reuses the shared context
    /// when one is live.
    /// </summary>
    internal interface IValidationContextFactory
    {
        /// <summary>
        /// Creates or reuses the shared context of the store; disposing the result releases it.
        /// </summary>
        ISharedContext CreateShared(StoreInfo storeInfo);

        /// <summary>
        /// Gets the live shared context of the store; throws when none was created.
        /// </summary>
        IValidationContext GetShared(StoreInfo storeInfo);

        /// <summary>
        /// Gets the live shared context of the store, or a new unshared one.
        /// </summary>
        IValidationContext CreateDefault(StoreInfo storeInfo);
    }
}
