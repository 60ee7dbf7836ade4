/*
 * Contract for adding files, folders, fonts or existing values as resources, each returning a
 * ResourceValue that the copy, path lookup, removal and existence calls then take back; files also
 * have a hash query.
 */
namespace Domain.Core.Common
{
    public interface IResourceProviderService
    {
        /// <summary>
        /// The real file path is passed separately from the path to display, so the two may differ.
        /// </summary>
        ResourceValue AddFile(string actualFilePath, string pathToDisplay);

        ResourceValue AddFolder(string folderPath);

        ResourceValue AddFont(int fontId);

        ResourceValue AddResource(ResourceValue resourceValue);

        void CopyFile(ResourceValue resourceValue, string destinationFilePath);

        string GetResourcePath(ResourceValue resourceValue);

        void RemoveResource(ResourceValue resourceValue);

        bool DoesResourceExist(string sourceFilePath, ResourceType resourceType);

        bool DoesResourceExist(ResourceValue resourceValue);

        string GetFileHash(string filePath);
    }
}
