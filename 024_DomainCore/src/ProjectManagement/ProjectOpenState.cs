/*
 * Open outcomes start at 1, so the default value 0 matches no member.
 */
namespace Domain.Core.ProjectManagement;

public enum ProjectOpenState
{
    Success = 1,
    UnknownError,
    FileAlreadyOpen,
    UserCancelled,
    ConversionFailed,
    UnsupportedSpecificVersion,
    CorruptedTargetPackage,
    FileInUse,
    IncompatibleTargetVersion,
    Opened,
    PasswordNotGiven
}
