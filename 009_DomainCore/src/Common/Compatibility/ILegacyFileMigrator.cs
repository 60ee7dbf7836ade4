/*
 * Reads legacy files by relative path as a dictionary or list, and writes content with an optional
 * save.
 */
namespace Domain.Core.Common.Compatibility
{
    internal interface ILegacyFileMigrator
    {
        IDictionary<string, object> Read(string relativePath);

        IList<object> ReadList(string relativePath);

        bool Write(string relativePath, object fileContent, bool saveToFile);
    }
}
