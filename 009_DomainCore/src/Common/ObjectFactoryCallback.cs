/*
 * Asynchronous factory that produces an object from its ObjectType and file path.
 */
namespace Domain.Core.Common
{
    public delegate Task<TObject> ObjectFactoryCallback<TObject>(
                                          ObjectType objectType,
                                          string filePath);
}
