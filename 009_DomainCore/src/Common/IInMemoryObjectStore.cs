/*
 * Stores objects in memory for one StoreInfo. GetOrAddAsync is keyed by ObjectType and file path
 * and awaits an optional callback when an object is created, and MarkAsDirtyAsync flags an
 * ObjectType.
 */
namespace Domain.Core.Common
{
    internal interface IInMemoryObjectStore
    {
        StoreInfo StoreInfo { get; }

        [Obsolete]
        Task<TObject> GetOrAddAsync<TObject>(
            ObjectType objectType,
            string filePath,
            Func<TObject, Task> objectCreatedCallback = null,
            CancellationToken cancellationToken = default) where TObject : class;

        /// <summary>
        /// Unlike the obsolete overload, this one takes an ObjectFactoryCallback that receives the
        /// same ObjectType and file path.
        /// </summary>
        Task<TObject> GetOrAddAsync<TObject>(
              ObjectType objectType,
              ObjectFactoryCallback<TObject> objectFactory,
              string filePath,
              Func<TObject, Task> objectCreatedCallback = null,
              CancellationToken cancellationToken = default) where TObject : class;

        Task MarkAsDirtyAsync(ObjectType objectType, CancellationToken cancellationToken = default);
    }
}
