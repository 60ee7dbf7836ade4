/*
 * Reads and writes legacy serialized files under the project cache folder, addressed by paths
 * relative to it. Reads are cached by relative path, so later reads of a path return the first
 * deserialized result, and Write can replace that cached content. Files that do not exist are
 * neither read nor written, and errors are logged rather than thrown.
 */
using System.Collections.Concurrent;
using Bellero.Shared.Serialization;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility;

internal class LegacyFileMigrator : ILegacyFileMigrator
{
    private readonly ConcurrentDictionary<string, object?> _fileContentsCache = new ();

    public LegacyFileMigrator(string currentProjectCachePath)
    {
        CurrentProjectCachePath = currentProjectCachePath;
    }

    public string CurrentProjectCachePath { get; }

    public IDictionary<string, object?>? Read(string relativePath)
    {
        return ReadFile<IDictionary<string, object?>>(relativePath);
    }

    private T? ReadFile<T>(string relativePath) where T : class
    {
        // A cached entry is returned before the file is checked again, even if the file has since
        // been removed.
        if (_fileContentsCache.TryGetValue(relativePath, out object? fileContents))
        {
            return (T?)fileContents;
        }

        try
        {
            if (!IsValidPath(relativePath))
            {
                return default;
            }

            // A result that is not a T is cached as null, so later reads of that path return null
            // as well.
            fileContents = _fileContentsCache.GetOrAdd(relativePath, (fileName) => LegacyPropertyObjectDeserializer.Deserialize(GetFullPath(fileName)) as T);
            return fileContents as T;
        }
        catch (Exception e)
        {
            CompatibilityHelper.LogError(e);
        }

        return default;
    }

    public IList<object?>? ReadList(string relativePath)
    {
        return ReadFile<IList<object?>>(relativePath);
    }

    public bool Write(string relativePath, object? fileContent, bool saveToFile)
    {
        if (!IsValidPath(relativePath))
        {
            return false;
        }

        // With saveToFile false, the cache entry is replaced so later reads return this content;
        // the file is serialized in either case.
        if (!saveToFile)
        {
            _fileContentsCache.AddOrUpdate(relativePath, fileContent, (_, _) => fileContent);
        }

        try
        {
            Serializer.SerializeToFile(fileContent, GetFullPath(relativePath), false, false);
            return true;
        }
        catch (Exception e)
        {
            CompatibilityHelper.LogError(e);
        }

        return false;
    }

    private string GetFullPath(string relativePath)
    {
        return Path.Combine(CurrentProjectCachePath, relativePath);
    }

    private bool IsValidPath(string relativePath)
    {
        return File.Exists(GetFullPath(relativePath));
    }
}
