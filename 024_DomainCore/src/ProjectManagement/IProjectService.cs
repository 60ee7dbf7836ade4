using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ProjectManagement;

/// <summary>
/// This service is used to perform the project related operation like saving project setting
/// manipulating project setting, etc.
/// </summary>
public interface IProjectService
{
    /// <summary>
    /// Synchronous; returns the settings of the current project.
    /// </summary>
    ProjectSettings GetProjectSettings();

    IEnumerable<ProjectTemplateInfo> GetProjectTemplates(string locale);

    /// <summary>
    /// Settings are changed through a patch, and the changes are returned.
    /// </summary>
    Task<ChangeInfoCollection> ApplyPatchToProjectSettingAsync(IPatch<ProjectSettings> patch, CancellationToken cancellationToken = default);

    Task CreateProjectAsync(ProjectTemplateInfo projectTemplateInfo, CancellationToken cancellationToken = default);

    /// <summary>
    /// The callbacks ask the user for a password or migration approval while the project opens.
    /// </summary>
    Task<OpenProjectResult> OpenProjectAsync(
        string projectFilePath,
        PasswordRequestCallback passwordCallback,
        MigrationRequestCallback migrationCallback,
        ProgressReporter progressReporter,
        bool isSystemProject = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// isSystemProject must match the value used when opening.
    /// </summary>
    Task SaveProjectAsync(string projectFilePath, bool isSystemProject = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Closes the current project.
    /// </summary>
    Task CloseProjectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Must be called from WorkspaceManagement only since it triggers workspace event for this operation
    /// Not sure we should do that, but keeping to for compatibility reason for current solution
    /// </summary>
    void UnlockFile();
}
