/*
 * Exposes application paths, brand, the current project and store state. IAppEnvService offers
 * read access. IAppEnvServiceInternal declares setter-only counterparts for the paths and brand,
 * so only code that sees this assembly's internals can assign them.
 */
using System;

namespace Domain.Core.Common
{
    public interface IAppEnvService
    {
        string ApplicationData { get; }
        string ApplicationTempPath { get; }
        string ApplicationTempDataRootPath { get; }
        string ACOTempPath { get; }
        string ApplicationDirectoryPath { get; }
        string PropertyDefinitionPath { get; }
        string BelleRoDataPath { get; }
        Guid? CurrentProjectId { get; }
        string ProjectTempPath { get; }
        string CurrentProjectPath { get; }
        string RunTimePath { get; }
        string CurrentBuildFilesPath { get; }

        /// <summary>
        /// Internal, so only code that sees this assembly's internals can switch the current
        /// project; projectPath is optional and defaults to null.
        /// </summary>
        internal void SetCurrentProject(Guid? projectId, string projectPath = null);
        string Brand { get; }
        bool IsPelteTro { get; }
        string ProjectFileExtension { get; }
        string ProjectCacheRootPath { get; }

        bool IsStoreOpened(StoreInfo storeInfo);
        void MarkStoreAsClosed(StoreInfo storeInfo);
    }

    internal interface IAppEnvServiceInternal
    {
        string ApplicationDirectoryPath { set; }
        string PropertyDefinitionPath { set; }
        string BelleRoDataPath { set; }
        string Brand { set; get; }
        Version AppBuildVersion { set; get; }
        string ApplicationData { set; }
        string ApplicationTempPath { set; }
        string ApplicationTempDataRootPath { set; }
        string ACOTempPath { set; }
        string ProjectCacheRootPath { set; }

        /// <summary>
        /// Marking a store as opened exists only on this internal interface, while IsStoreOpened
        /// and MarkStoreAsClosed are public.
        /// </summary>
        void MarkStoreAsOpened(StoreInfo storeInfo);
    }
}
