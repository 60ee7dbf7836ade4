/*
 * Backs up one resource by having the resource provider service copy it to a fixed file name
 * inside a backup folder the caller chooses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Domain.Core.Common;

namespace Bellero.Core.CutCopyPaste
{
    public class ResourceBackupData : BackupData
    {
        private readonly IResourceProviderService _resourceProviderService;
        private readonly ResourceValue _resourceValue;

        /// <summary>
        /// The resource value and the service must not be null; the file name is set once here and
        /// cannot change later.
        /// </summary>
        public ResourceBackupData(ResourceValue resourceValue, string backFileName, IResourceProviderService resourceProviderService)
        {
            _resourceValue = resourceValue ?? throw new ArgumentNullException(nameof(resourceValue));

            if (string.IsNullOrEmpty(backFileName))
            {           
                Shared.Exceptions.ArgumentCannotBeEmpty(nameof(backFileName));
            }

            FileName = backFileName;
            _resourceProviderService = resourceProviderService ?? throw new ArgumentNullException(nameof(resourceProviderService));
        }
        public override ObjectType ObjectType { get; set; }
        public override Dictionary<string, string> Metadata { get; set; }
        public string FileName { get; }

        /// <summary>
        /// rootPath is joined with FileName, so a root of C:\Backups and a file name of logo.png
        /// copy to C:\Backups\logo.png.
        /// </summary>
        public void TakeBackUp(string rootPath)
        {
            _resourceProviderService.CopyFile(_resourceValue, Path.Combine(rootPath, FileName));
        }
    }
}
