/*
 * Contract with one query that returns the current language as a string.
 */
namespace Domain.Core.Common
{
    public interface IResourceManager
    {
        string GetCurrentLanguage();
    }
}
