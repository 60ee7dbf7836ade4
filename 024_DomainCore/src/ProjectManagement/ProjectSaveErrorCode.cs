namespace Domain.Core.ProjectManagement;

/// <summary>
/// Represents a save error code. Useful for easier mapping to UI friendly messages.
/// </summary>
public enum ProjectSaveErrorCode
{
    /// <summary>
    /// An unknown error.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Error due to invalid extension.
    /// </summary>
    InvalidExtension = 1,

    /// <summary>
    /// Error due to long file path.
    /// </summary>
    PathTooLong = 2,

    /// <summary>
    /// Error due to unsupported directory.
    /// </summary>
    UnsupportedDirectory = 3,

    /// <summary>
    /// Error due to access denied.
    /// </summary>
    AccessDenied = 4,

    /// <summary>
    /// Error due to readonly access.
    /// </summary>
    Readonly = 5,

    /// <summary>
    /// Error due to file already in use.
    /// </summary>
    FileIsInUse = 6,

    /// <summary>
    /// Error due to disk full.
    /// </summary>
    DiskFull = 7,
    FileInUse,
    FileNameInvalid,
    FilePathInvalid,
    FileReadOnly,
    FolderReadOnly
}
