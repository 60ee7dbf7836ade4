/*
 * Table names, a database version string and setting keys for user storage; DbVersion is dotted
 * text held as a string, not a numeric type.
 */
namespace Domain.Core.UserManagement
{
	public static class Constants
	{
		public const string UserTableName = "users";
		public const string UserGroupTableName = "user_group";
		public const string DbInformationTableName = "db_information";
		public const string DbVersion = "1.0.3";
		public const string Version = "Version";
		public const string DownloadLevel = "DownloadLevel";
		public const string ComplexPassword = "ComplexPassword";
		public const string GroupId = "GroupId";
		public const string ApplicationLimitUser = "APPLICATION_LIMIT_USER";
	}
}
