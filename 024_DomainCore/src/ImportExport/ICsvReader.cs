/*
 * A CSV reader that asynchronously yields each row as a string array and exposes its progress and
 * the current path.
 */
using System.Collections.Generic;
using Domain.Core.ImportExport;

namespace Domain.Core.ImportExport
{
    public interface ICsvReader : IAsyncEnumerable<string[]>
    {
        double Progress { get; }

        bool ShouldReset();

        string CurrentPath { get; }
    }
}
