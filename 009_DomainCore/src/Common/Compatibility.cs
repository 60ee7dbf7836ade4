/*
 * Defines the asynchronous contract for converting a project file between two versions with
 * progress reporting, and numbered error codes for file-creation and backup failures.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Domain.Core.Common;

internal interface ICompatibilityService
{
    Task<ProjectConversionResult> ConvertAsync(string projectFilePath, string projectWorkingDirectory, 
        Version fromVersion, Version toVersion, ProgressReporter progressReporter);
}

public enum CompatibilityErrorCodes
{
    None = 0,
    FileCreationFailedUnauthorizedAccessException = 1,
    FileCreationFailedIoException = 2,
    FileCreationFailedOtherIssue = 3,
    BackupFailed = 4
}
