/*
 * Keeps a per-application catalogue of resources (files, folders and font ids) in a multi-value
 * cache, loads it from Resources.dat in the temp path at construction and writes it back on
 * SaveResource. Each resource gets a key: files are keyed by the SHA1 of their contents, folders
 * by the SHA1 of their path text, and fonts by their id. Added files are copied into a Resources
 * folder under the temp path, named by their key. A copy is deleted only when the last cache entry
 * for its key is removed. One reader-writer lock guards the cache: public members take it and
 * private helpers assume it is held.
 */
namespace Domain.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// Resource Provider where used to add/remove/save/load the list of all resources
    /// that are used during app runtime
    /// </summary>
    public sealed class ResourceProviderService : IResourceProviderService, IResourceProviderInternalService, IDisposable
    {
        /// <summary>
        /// Name of the JSON file that the cache is saved to and loaded from, relative to the folder
        /// passed to SaveResource or the constructor.
        /// </summary>
        public static readonly string FileName = "Resources.dat";
        public static readonly string ResourcesFolderName = "Resources";

        /// <summary>
        /// Root for both the loaded Resources.dat and the Resources folder that holds copied files,
        /// so loading and file lookup share one location.
        /// </summary>
        private readonly string _applicationTempPath;

        /// <summary>
        /// Maps a key to every ResourceValue added under it; adding the same file content twice
        /// yields two values under one key and a single copied file.
        /// </summary>
        private readonly MultiValueDictionary<string, ResourceValue> _cache;
        private readonly IFontInfoProvider _fontInfoProvider;
        /// <summary>
        /// Held as a writer by every add, remove and clear, and as a reader by lookups and
        /// SaveResource; must not be used after Dispose.
        /// </summary>
        private readonly ReaderWriterLockSlim _resourceValueLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Both arguments are checked before the cache is loaded, so a missing Resources.dat simply
        /// gives an empty cache rather than an error.
        /// </summary>
        internal ResourceProviderService(string applicationTempPath, IFontInfoProvider fontInfoProvider)
        {
            if (applicationTempPath == null)
            {
                throw new ArgumentNullException("applicationTempPath");
            }

            if (fontInfoProvider == null)
            {
                throw new ArgumentNullException("fontInfoProvider");
            }

            this._applicationTempPath = applicationTempPath;
            this._fontInfoProvider = fontInfoProvider;
            this._cache = LoadResource(applicationTempPath);
        }

        #region Add API

        /// <summary>
        /// A path that fails validation or names a missing file yields a ResourceValue built from
        /// the path alone and is never cached; the lock is taken only once the file is known to
        /// exist.
        /// </summary>
        private ResourceValue AddFile(string filePath)
        {
            FileInfo fileInfo;

            // Return a resource value (invalid) that will allow user to open an error dialog
            if (!PathUtils.TryGetValidatedFilePath(filePath, out fileInfo))
            {
                return new ResourceValue(filePath);
            }

            // Check if the file exists
            if (!fileInfo.Exists)
            {
                return new ResourceValue(filePath);
            }

            try
            {
                this._resourceValueLock.EnterWriteLock();

                // Hashing the file contents, copying it into the Resources folder and adding it to
                // the cache all happen inside the write lock.
                return this.AddResource(fileInfo.FullName, ResourceType.File);
            }
            finally
            {
                this._resourceValueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The file is hashed and copied from actualFilePath first; DisplayValue is overwritten
        /// only afterwards, so the copy never reads from pathToDisplay.
        /// </summary>
        public ResourceValue AddFile(string actualFilePath, string pathToDisplay)
        {
            var resourceValue = this.AddFile(actualFilePath);
            resourceValue.DisplayValue = pathToDisplay;
            return resourceValue;
        }

        /// <summary>
        /// Copies the file of the selected resource associated key to a new destination
        /// </summary>
        /// <param name="resourceValue">Resource value</param>
        /// <param name="destinationFilePath">Destination of the copied file</param>
        public void CopyFile(ResourceValue resourceValue, string destinationFilePath)
        {
            try
            {
                this._resourceValueLock.EnterReadLock();

                // Throws NotSupportedException for a null or non-file value; an empty result (no
                // key found) or a missing internal copy makes this method do nothing.
                string sourceFilePath = GetInternalFilePathForResource(resourceValue);
                if (!string.IsNullOrEmpty(sourceFilePath) && File.Exists(sourceFilePath))
                {
                    CopyFile(sourceFilePath, destinationFilePath);
                }
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null for folders and fonts; for files it returns the expected internal copy
        /// path, which may not exist on disk.
        /// </summary>
        public string GetResourcePath(ResourceValue resourceValue)
        {
            if (resourceValue == null)
            {
                throw new ArgumentNullException("resourceValue");
            }

            try
            {
                this._resourceValueLock.EnterReadLock();

                if (resourceValue.Type == ResourceType.File)
                {
                    return this.ComposeResourceInternalFilePath(this.GetAssociatedKeyForResource(resourceValue),
                        resourceValue);
                }

                return null;
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Only the text is checked (non-empty, no invalid path characters); the folder itself need
        /// not exist, and its key is the SHA1 of the path string.
        /// </summary>
        public ResourceValue AddFolder(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath) || folderPath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                throw new InvalidNameException("Not a valid folder path");
            }

            try
            {
                this._resourceValueLock.EnterWriteLock();

                return this.AddResource(folderPath, ResourceType.Folder);
            }
            finally
            {
                this._resourceValueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The id is validated against the font provider inside the write lock; its key is the
        /// invariant decimal text, e.g. 42 gives "42".
        /// </summary>
        public ResourceValue AddFont(int fontId)
        {
            try
            {
                this._resourceValueLock.EnterWriteLock();

                var isFontIdValid = this._fontInfoProvider.GetFontMetadata(fontId) != null;
                if (!isFontIdValid)
                {
                    throw new ArgumentException("Invalid fontId");
                }

                return this.AddResource(
                    fontId.ToString(CultureInfo.InvariantCulture),
                    ResourceType.Font);
            }
            finally
            {
                this._resourceValueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Re-adds a value that was serialized or built elsewhere by its type; unknown types return
        /// null without touching the cache.
        /// </summary>
        public ResourceValue AddResource(ResourceValue resourceValue)
        {
            if (resourceValue == null)
            {
                throw new ArgumentNullException("resourceValue");
            }

            switch (resourceValue.Type)
            {
                case ResourceType.File:
                    return this.AddFileCore(resourceValue);

                case ResourceType.Folder:
                    return this.AddFolderCore(resourceValue);

                case ResourceType.Font:
                    // Font values carry their id as text, so "42" parses to 42; non-numeric text
                    // throws before any lock is taken.
                    var fontId = Convert.ToInt32(resourceValue.Value, CultureInfo.InvariantCulture);
                    return this.AddFont(fontId);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Re-hashes the file named by DisplayValue and writes the new key back into the caller's
        /// object, so both objects end up with the same Value.
        /// </summary>
        private ResourceValue AddFileCore(ResourceValue resourceValue)
        {
            var newValue = this.AddFile(resourceValue.DisplayValue);
            resourceValue.Value = newValue.Value;
            return newValue;
        }

        private ResourceValue AddFolderCore(ResourceValue resourceValue)
        {
            var newValue = this.AddFolder(resourceValue.DisplayValue);
            resourceValue.Value = newValue.Value;
            return newValue;
        }

        #endregion

        #region Remove API

        /// <summary>
        /// Values with no Value are ignored, since there is no key to look up.
        /// </summary>
        public void RemoveResource(ResourceValue resourceValue)
        {
            if (resourceValue?.Value == null)
            {
                return;
            }

            try
            {
                this._resourceValueLock.EnterWriteLock();

                this.RemoveResourceInternal(resourceValue);
            }
            finally
            {
                this._resourceValueLock.ExitWriteLock();
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Takes no lock and looks only at the disk: the key is Value as text and the path is built
        /// from it. When no internal file matches, the path is null and File.Exists returns false.
        /// </summary>
        public bool DoesResourceExist(ResourceValue resourceValue)
        {
            if (resourceValue?.Value == null)
            {
                return false;
            }

            string resourcePath = this.ComposeResourceInternalFilePath(resourceValue.Value.ToString(), resourceValue);
            return File.Exists(resourcePath);
        }

        /// <summary>
        /// Gives the same lowercase hex key that a file added with AddFile would receive, without
        /// adding it.
        /// </summary>
        public string GetFileHash(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            return GetHashKey(filePath, ResourceType.File);
        }

        public bool DoesResourceExist(string sourceFilePath, ResourceType resourceType)
        {
            FileInfo fileInfo;
            if (!PathUtils.TryGetValidatedFilePath(sourceFilePath, out fileInfo))
            {
                throw new ArgumentException("Invalid source file path");
            }

            // For File the key comes from reading the whole file, done before the lock so readers
            // and writers are not blocked during the read.
            var key = GetHashKey(sourceFilePath, resourceType);

            try
            {
                this._resourceValueLock.EnterReadLock();

                return this._cache.ContainsKey(key);
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The cache is only read here, so a read lock is enough; an existing Resources.dat in
        /// applicationPath is overwritten.
        /// </summary>
        public void SaveResource(string applicationPath)
        {
            if (applicationPath == null)
            {
                throw new ArgumentNullException("applicationPath");
            }

            try
            {
                this._resourceValueLock.EnterReadLock();

                var filePath = Path.Combine(applicationPath, FileName);
                var serializer = new Newtonsoft.Json.JsonSerializer();
                using (var writer = new StreamWriter(filePath))
                {
                    using (JsonWriter writer1 = new JsonTextWriter(writer))
                    {
                        serializer.Serialize(writer1, this._cache);
                    }
                }
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Clear previous Resource cache before loading / using another active project
        /// </summary>
        /// <param name="applicationPath">Path of the application</param>
        /// <param name="saveCurrentState">Save Resource to disk before clearing resources from cache</param>
        public void ResetResourceCache(string applicationPath, bool saveCurrentState = false)
        {
            // The save and the clear take the lock separately, so a change made between them is
            // cleared without being saved. Clearing leaves files in the Resources folder on disk.
            if (saveCurrentState)
            {
                this.SaveResource(applicationPath);
            }

            try
            {
                this._resourceValueLock.EnterWriteLock();

                this._cache.Clear();
            }
            finally
            {
                this._resourceValueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Get the associated key of the currently selected resource in the resource dictionary
        /// </summary>
        /// <param name="resourceValue">ResourceValue object containing value of resource and type</param>
        /// <returns>Associated key for currently selected value</returns>
        public string GetAssociatedKey(ResourceValue resourceValue)
        {
            try
            {
                this._resourceValueLock.EnterReadLock();

                return this.GetAssociatedKeyForResource(resourceValue);
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        public IList<ResourceValue> GetResources()
        {
            try
            {
                this._resourceValueLock.EnterReadLock();

                if (this._cache != null)
                {
                    // Flattens every key's values into one new list, so callers can enumerate it
                    // after the lock is released.
                    return this._cache.SelectMany(resourceEntry => resourceEntry.Value).ToList();
                }

                return Array.Empty<ResourceValue>();
            }
            finally
            {
                this._resourceValueLock.ExitReadLock();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Turns a resource into its cache key: file contents and folder paths are SHA1-hashed,
        /// while font ids are kept as they are. BitConverter gives text like "AB-01-..."; removing
        /// dashes and lowering gives "ab01...", 40 hex characters for SHA1.
        /// </summary>
        private static string GetHashKey(string value, ResourceType resourceType)
        {
            string hashKeyAsString;
            switch (resourceType)
            {
                case ResourceType.Folder:
                    {
                        // Compute the SHA1 for the folder path
                        hashKeyAsString = GetHashFromString(value);
                        break;
                    }

                // Don't hash font ids
                case ResourceType.Font:
                    {
                        hashKeyAsString = value;
                        break;
                    }

                case ResourceType.File:
                default:
                    {
                        // Reads the file's contents, not its path, so two identical files at
                        // different paths share one key.
                        hashKeyAsString = GetSha1HashKey(value);
                        break;
                    }
            }

            return hashKeyAsString.Replace("-", "").ToLowerInvariant();
        }

        private static string GetSha1HashKey(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                using (var provider = GetSha1CryptoServiceProvider())
                {
                    var hashKeyAsString = BitConverter.ToString(provider.ComputeHash(stream));
                    return hashKeyAsString;
                }
            }
        }

        private static SHA1CryptoServiceProvider GetSha1CryptoServiceProvider()
        {
            return new SHA1CryptoServiceProvider();
        }

        private static string GetHashFromString(string value)
        {
            using (var provider = GetSha1CryptoServiceProvider())
            {
                // The path is hashed as UTF-16 bytes, so the key depends on exact case and
                // separators in the folder path.
                var bytesForString = Encoding.Unicode.GetBytes(value);
                var hashKeyAsString = BitConverter.ToString(provider.ComputeHash(bytesForString));
                return hashKeyAsString;
            }
        }

        /// <summary>
        /// Validates both paths, creates the destination folder if needed and overwrites any
        /// existing destination file. It throws ArgumentException, FileNotFoundException or
        /// FormatException for a bad source, a missing source or a bad destination.
        /// </summary>
        private static void CopyFile(string sourceFilePath, string destinationFilePath)
        {
            FileInfo file;
            if (!PathUtils.TryGetValidatedFilePath(sourceFilePath, out file))
            {
                throw new ArgumentException("Invalid source file path");
            }

            if (!file.Exists)
            {
                throw new FileNotFoundException("Source file not found");
            }

            FileInfo destFile;
            if (!PathUtils.TryGetValidatedFilePath(destinationFilePath, out destFile))
            {
                throw new FormatException("Destination file path is not in correct format");
            }

            Directory.CreateDirectory(destFile.DirectoryName);

            File.Copy(file.FullName, destFile.FullName, true);
        }

        /// <summary>
        /// Reads with a resolver so that DisplayValue and Type can be set on deserialized values. A
        /// missing file, or one that deserializes to null or to no entries, gives an empty cache.
        /// </summary>
        private static MultiValueDictionary<string, ResourceValue> LoadResource(string applicationPath)
        {
            var cache = new MultiValueDictionary<string, ResourceValue>();
            var filePath = Path.Combine(applicationPath, FileName);
            if (!File.Exists(filePath))
            {
                // No file to load from exit
                return cache;
            }

            using (var file = File.OpenText(filePath))
            {
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    ContractResolver = new ResourceValueContractResolver()
                };
                var serializer = JsonSerializer.Create(jsonSerializerSettings);
                object cachedObject = serializer.Deserialize(file, typeof(Dictionary<string, List<ResourceValue>>));
                var savedCache = cachedObject as Dictionary<string, List<ResourceValue>>;

                // Nothing to load
                if (savedCache == null || savedCache.Count == 0)
                {
                    return cache;
                }

                foreach (var keyValue in savedCache)
                {
                    // IList<T> is not compatible with IList<ResourceValue>, so need to convert to the 
                    // supported signature.
                    cache.AddRange(keyValue.Key, keyValue.Value);
                }

                return cache;
            }
        }

        private ResourceValue AddResource(string value, ResourceType resourceType)
        {
            var key = GetHashKey(value, resourceType);

            // The second constructor argument is the hash key for files and folders and the raw
            // value for fonts.
            ResourceValue resourceValue = new ResourceValue(
                value,
                resourceType is ResourceType.File or ResourceType.Folder ? key : value,
                resourceType);

            // Copying comes before the cache insert, so if the copy throws the cache is left
            // unchanged.
            this.SaveInternalIfRequired(key, resourceValue);

            this._cache.Add(key, resourceValue);

            return resourceValue;
        }

        /// <summary>
        /// Only files are copied, from DisplayValue to the Resources folder; if a copy for this key
        /// already exists it is reused.
        /// </summary>
        private void SaveInternalIfRequired(string key, ResourceValue resourceValue)
        {
            if (resourceValue.Type != ResourceType.File)
            {
                return;
            }

            var destinationPath = this.ComposeResourceInternalFilePath(key, resourceValue);
            if (File.Exists(destinationPath))
            {
                return;
            }

            CopyFile(resourceValue.DisplayValue, destinationPath);
        }

        /// <summary>
        /// Builds the internal path as key plus the lowercased extension of DisplayValue, e.g.
        /// "C:\img\Logo.PNG" with key "ab01..." gives "&lt;temp&gt;\Resources\ab01....png". Without
        /// a DisplayValue it searches the Resources folder by key and returns null when nothing
        /// matches.
        /// </summary>
        private string ComposeResourceInternalFilePath(string key, ResourceValue resourceValue)
        {
            if (string.IsNullOrEmpty(resourceValue.DisplayValue))
            {
                // Return the first file with the associated key, as the hash doesn't take file extension into consideration
                return Directory.GetFiles(this.GetInternalFolderPath())
                    .FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == key);
            }

            return Path.Combine(this.GetInternalFolderPath(),
                string.Concat(key, Path.GetExtension(resourceValue.DisplayValue.ToLowerInvariant())));
        }

        /// <summary>
        /// Uses Value directly when it is text. Otherwise it scans the cache for the first key
        /// whose first entry's DisplayValue matches, ignoring case, and returns an empty string
        /// when none does.
        /// </summary>
        private string GetAssociatedKeyForResource(ResourceValue resourceValue)
        {
            // If it is a folder or it is a font then the value is the key
            if (resourceValue.Value is string)
            {
                return (string)resourceValue.Value;
            }

            var result = string.Empty;
            foreach (var keyValue in this._cache)
            {
                // Resource could be more than one with the same key and the value is the same
                // for all the resources with the same key
                if (keyValue.Value.First()
                    .DisplayValue.Equals(resourceValue.DisplayValue, StringComparison.OrdinalIgnoreCase))
                {
                    result = keyValue.Key;
                    break;
                }
            }

            return result;
        }

        private string GetInternalFolderPath()
        {
            return Path.Combine(this._applicationTempPath, ResourcesFolderName);
        }

        private string GetInternalFilePathForResource(ResourceValue resourceValue)
        {
            if (resourceValue == null || resourceValue.Type != ResourceType.File)
            {
                throw new NotSupportedException("Only File Type resources are supported.");
            }

            var key = this.GetAssociatedKeyForResource(resourceValue);

            if (!string.IsNullOrEmpty(key))
            {
                return this.ComposeResourceInternalFilePath(key, resourceValue);
            }

            return string.Empty;
        }

        /// <summary>
        /// Removes resource from the resource dictionary
        /// </summary>
        /// <param name="resourceValue">Resource to remove</param>
        private void RemoveResourceInternal(ResourceValue resourceValue)
        {
            // An empty key from a failed lookup fails ContainsKey unless an entry is stored under
            // the empty key, so unknown resources are skipped.
            var key = this.GetAssociatedKeyForResource(resourceValue);
            if (key == null || !this._cache.ContainsKey(key))
            {
                return;
            }

            // The value is removed before the file check below, which relies on seeing whether the
            // key is still in the cache.
            this._cache.Remove(key, resourceValue);

            // Remove file from internal folder
            this.DeleteInternalResourceIfRequired(key, resourceValue);
        }

        /// <summary>
        /// Deletes the internal copy of a file only when no other entry under the same key remains.
        /// </summary>
        private void DeleteInternalResourceIfRequired(string resourceKey, ResourceValue resourceValue)
        {
            if (resourceValue.Type != ResourceType.File)
            {
                return;
            }

            // Remove the file from disk only if this is the last resource with that key
            // If there are more than this one don't delete it from the file system
            if (this._cache.ContainsKey(resourceKey))
            {
                return;
            }

            string destinationPath = this.ComposeResourceInternalFilePath(resourceKey, resourceValue);
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }
        }

        #endregion

        /// <summary>
        /// Releases the lock; every public member uses it, so none may be called afterwards.
        /// </summary>
        public void Dispose()
        {
            this._resourceValueLock.Dispose();
        }

        /// <summary>
        /// Resolver that allows for setting the ResourceType after the object was created
        /// This is only required for Json deserialization
        /// </summary>
        private sealed class ResourceValueContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Because &amp;&amp; binds tighter than ||, DisplayValue is made writable only when it
            /// is declared on ResourceValue. Any property named Type is made writable whatever type
            /// declares it.
            /// </summary>
            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member.DeclaringType == typeof(ResourceValue) && property.PropertyName == "DisplayValue" ||
                    property.PropertyName == "Type")
                {
                    property.Writable = true;
                }

                return property;
            }
        }
    }
}
