/*
 * Internal resource provider operations: save or reset the resource cache for an application path,
 * look up a ResourceValue's key, and list resources.
 */
using System.Collections.Generic;

namespace Domain.Core.Common
{
    internal interface IResourceProviderInternalService
    {
        void SaveResource(string applicationPath);

        void ResetResourceCache(string applicationPath, bool saveCurrentState = false);

        string GetAssociatedKey(ResourceValue resourceValue);

        IList<ResourceValue> GetResources();
    }
}
