using System.Collections.Generic;

namespace MELSALIO.Swf.Infrastructure.Contracts
{
    /// <summary>
    /// Keeps the list of recently used sources, newest first.
    /// </summary>
    public interface ICachingService
    {
        bool AddRecentItem(string element);

        bool RemoveItem(string element);

        IEnumerable<string> GetRecentItems();
    }
}
