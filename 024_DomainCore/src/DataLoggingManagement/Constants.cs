/*
 * Holds the message keys for the logging group and logging record limits.
 */
namespace Domain.Core.DataLoggingManagement;

public static class Constants
{
	public const string LoggingGroupMaxLimitErrorKey = "APPLICATION_LIMIT_LOGGING_GROUP";
	public const string LoggingRecordMaxLimitErrorKey = "APPLICATION_LIMIT_LOGGING_RECORD";
}
