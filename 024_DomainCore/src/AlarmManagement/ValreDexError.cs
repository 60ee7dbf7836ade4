/*
 * Read-only description of one system error: id, code, level, category, short and detailed
 * message, and solution.
 */
namespace Domain.Core.AlarmManagement;

public interface ValreDexError
{
    string DetailMessage { get; }

    string ErrorCode { get; }

    int Id { get; }

    SystemErrorLevel Level { get; }

    string SimpleMessage { get; }

    string Solution { get; }

    SystemErrorType SystemErrorType { get; }
}
