/*
 * User import outcomes. Success is zero, and the rest follow implicitly as 1 to 8.
 */
namespace Domain.Core.ImportExport;

public enum UserImportResultStatus
{
    Success = 0,
    PasswordComplexity,
    InvalidDbInfo,
    InvalidDbVersion,
    InValidPassword,
    ComplexPasswordFailed,
    DbInvalid,
    DbReadFailed,
    WrongDbVersion
}
