/*
 * Imports user groups and users from a database file into the user management service.
 * InitializeImportAsync loads every stored group and user by name into an InitializationData
 * object, and Convert casts and reads that same object as its state for each row. Group rows
 * register themselves in that state under the file's group_id, so that later user rows can resolve
 * their group. GetReader lists the user_group table before the users table. ImportOverrideAsync
 * first checks the file's db_information table, then sorts the converted models into new and
 * existing sets and saves groups before users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using static Domain.Core.PropertySystem.PropertyHelper;
using Domain.Core.ValidationSystem;

namespace Domain.Core.UserManagement
{
    internal class UserImporter : ImporterBase
    {
        /// <summary>
        /// Per-import state: name lookups of the groups and users already stored, plus the groups
        /// converted from this file.
        /// </summary>
        private sealed class InitializationData 
        {
            /// <summary>
            /// Keyed by the file's own group_id column, not by any stored identifier, and holds
            /// only groups converted without error in this run.
            /// </summary>
            public IDictionary<int, UserGroup> ImportedUserGroups { get; } = new Dictionary<int, UserGroup>();

            public InitializationData(IDictionary<string, UserGroup> existingUserGroups, IDictionary<string, User> existingUsers)
            {
                ExistingUserGroups = existingUserGroups;
                ExistingUsers = existingUsers;
            }

            public IDictionary<string, UserGroup> ExistingUserGroups { get; }
            public IDictionary<string, User> ExistingUsers { get; }
        }

        /// <summary>
        /// Minimum number of db_information rows. The version is read from row index 0 and the
        /// password complexity from index 2.
        /// </summary>
        private const int DbInfoLength = 3;
        private readonly IUserManagementService _userManagementService;
        private readonly IDbReaderFactory _dbReaderFactory;
        private readonly IValidationContextFactory _validationContextFactory;

        public UserImporter(IUserManagementService userManagementService, IDbReaderFactory dbReaderFactory, IValidationContextFactory validationContextFactory)
        {
            _userManagementService = userManagementService ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(userManagementService));
            _dbReaderFactory = dbReaderFactory ?? throw new ArgumentNullException(nameof(dbReaderFactory));
            _validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
        }

        /// <summary>
        /// User rows look up groups registered by earlier group rows, which is why user_group is
        /// listed before users. The key is taken only when args is a UserImportParams; otherwise it
        /// is null.
        /// </summary>
        protected override IImportDataReader GetReader(ImportParams args)
        {
            SecureString dbKey = (args as UserImportParams)?.DbKey;
            return new DbImportDataReader(args.FilePath, new[] {"user_group", "users"}, dbKey, _dbReaderFactory);
        }

        protected override async Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken)
        {
            // Both lookups are keyed by Name, so rows in the file match stored objects by name,
            // and the whole current set is loaded once per import.
            var existingUserGroups = await  _userManagementService
                .GetByFilterAsync<UserGroup>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(g => g.Name, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            var existingUsers = await  _userManagementService
                .GetByFilterAsync<User>(cancellationToken: cancellationToken)
                .ToDictionaryAsync(u => u.Name, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            return new InitializationData(existingUserGroups, existingUsers);
        }

        /// <summary>
        /// A failed db_information check returns its status as the result code with a false success
        /// flag; a completed import returns code 0 and true.
        /// </summary>
        protected override async Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object state, CancellationToken cancellationToken = default)
        {
            args.ProgressReporter?.ReportProgress(0, "PREPARING_DATA");

            // The cast means this path needs a UserImportParams; any other ImportParams type
            // throws InvalidCastException here.
            UserImportResultStatus? exitStatus = await ValidateConfigTableDataAsync((UserImportParams) args, cancellationToken).ConfigureAwait(false);
            if (exitStatus != null)
            {
                return new ImportResult(ImportSummary, (int) exitStatus, false, HasErrors, HasWarnings, null);
            }

            var (newUserGroups, updatedUserGroups, newUsers, updatedUsers) = await PrepareDataAsync(data, args, cancellationToken).ConfigureAwait(false);

            args.ProgressReporter?.ReportProgress(0, "SAVING_DATA");
            using ISharedContext sharedContext = _validationContextFactory.CreateShared(args.StoreInfo);

            // Groups are saved before users because each user's GroupId holds the UniqueId of a
            // group that may be new in this same import.
            if (newUserGroups.Any())
            {
                await _userManagementService.AddRangeAsync(newUserGroups, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            if (updatedUserGroups.Any())
            {
                await _userManagementService.UpdateRangeAsync(updatedUserGroups, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            if (newUsers.Any())
            {
                await _userManagementService.AddRangeAsync(newUsers, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            if (updatedUsers.Any())
            {
                await _userManagementService.UpdateRangeAsync(updatedUsers, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            return new ImportResult(ImportSummary, 0, true, HasErrors, HasWarnings, null);
        }

        /// <summary>
        /// Reads the converted stream once and skips results that cannot be imported. It splits the
        /// remaining models by type and by IsExisting into four lists.
        /// </summary>
        private static async Task<(IList<UserGroup> NewUserGroups, IList<UserGroup> UpdatedUserGroups, IList<User> NewUsers, IList<User> UpdatedUsers)> PrepareDataAsync(
            IAsyncEnumerable<ConversionResult> data,
            ImportParams args,
            CancellationToken cancellationToken)
        {
            var userGroupsToAdd = new List<UserGroup>();
            var userGroupsToUpdate = new List<UserGroup>();
            var usersToAdd = new List<User>();
            var usersToUpdate = new List<User>();
            await foreach (ConversionResult result in data.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                args.ProgressReporter?.ReportProgress(result.Progress, "PREPARING_DATA");
                if (!result.CanImport())
                {
                    continue;
                }

                switch (result.Model)
                {
                    case UserGroup g:
                        (result.IsExisting ? userGroupsToUpdate : userGroupsToAdd).Add(g);
                        break;
                    // Anything that is not a UserGroup is cast to User, so any other model type
                    // would throw InvalidCastException.
                    default:
                        (result.IsExisting ? usersToUpdate : usersToAdd).Add((User) result.Model);
                        break;
                }
            }

            return (userGroupsToAdd, userGroupsToUpdate, usersToAdd, usersToUpdate);
        }

        /// <summary>
        /// Returns null when the file may be imported, or the status that stops the import. It
        /// opens its own reader on the same file and key, only for the db_information table.
        /// </summary>
        private async Task<UserImportResultStatus?> ValidateConfigTableDataAsync(UserImportParams args, CancellationToken cancellationToken)
        {
            using IDbReader dataReader = _dbReaderFactory.GetReader(args.FilePath, args.DbKey);
            IList<string[]> dbInfoData = await dataReader.ReadDataAsync("db_information", cancellationToken).ConfigureAwait(false);
            // A null table means the read failed, and that is reported with a different status
            // from a malformed table.
            if (dbInfoData == null)
            {
                return UserImportResultStatus.DbReadFailed;
            }

            // With DbInfoLength 3 these resolve to index 0 for the version row and index 2 for the
            // password complexity row; row 1 is never inspected.
            const int versionKeyPos = DbInfoLength - 3;
            const string validVersionPos = "1.0.3";
            const string validVersionKey = "Version";
            const string passwordComplexityKey = "ComplexPassword";
            const int validPasswordComplexityPos = DbInfoLength - 1;

            if (dbInfoData.Count < DbInfoLength)
            {
                return UserImportResultStatus.DbInvalid;
            }

            string[] versionData = dbInfoData.ElementAt(versionKeyPos);
            string[] passwordComplexityData = dbInfoData.ElementAt(validPasswordComplexityPos);
            // Row 0 must be exactly Version followed by 1.0.3, compared case-sensitively. For
            // example, Version with 1.0.2 gives WrongDbVersion.
            if (versionData[1] != validVersionPos || versionData[0] != validVersionKey)
            {
                return UserImportResultStatus.WrongDbVersion;
            }

            if (passwordComplexityData[1] == passwordComplexityKey)
            {
                return UserImportResultStatus.DbInvalid;
            }

            // Column 1 of row 2 must parse as an integer; when it does not, DbInvalid is returned.
            if (!dbInfoData.ElementAt(validPasswordComplexityPos)[1].TryParseToInt32(out int passwordComplexityValue))
            {
                return UserImportResultStatus.DbInvalid;
            }

            UserSettings settings = await _userManagementService.GetUserSettingAsync(cancellationToken).ConfigureAwait(false);
            if (settings == null)
            {
                return UserImportResultStatus.DbInvalid;
            }

            // Only one pairing is refused: the current settings have complexity 1 while the file's
            // value is 0. Every other pairing passes, such as 1 with 1 or 0 with 1.
            return settings.PasswordComplexity == 1 && passwordComplexityValue == 0
                ? (UserImportResultStatus?) UserImportResultStatus.ComplexPasswordFailed
                : null;
        }

        /// <summary>
        /// Rows from the user_group table, matched ignoring case, become groups; rows from any
        /// other table are treated as users.
        /// </summary>
        protected override ConversionResult Convert(RawData row, string currentPath, object state)
        {
            return "user_group".Equals(currentPath, StringComparison.OrdinalIgnoreCase)
                ? CreateUserGroupResult(row, state)
                : CreateUserResult(row, state);
        }

        /// <summary>
        /// Checks the name, security level, access right and group id in that order. It returns an
        /// error result on the first failure, before touching the state.
        /// </summary>
        private static ConversionResult CreateUserGroupResult(RawData row, object state)
        {
            var stateData = (InitializationData) state;
            string userGroupName = row["name"];
            const ObjectType objectType = ObjectType.UserGroup;
            if (string.IsNullOrEmpty(userGroupName))
            {
                return ConversionResult.CreateError(row, "Invalid User Group Name.");
            }

            if (!row["security_level"].TryParseToInt32(out int securityLevel))
            {
                return ConversionResult.CreateError(row, "Invalid value for Security Level.");
            }

            if (!row["access_right"].TryParseToEnum(out RemoteAccessRight accessRights))
            {
                return ConversionResult.CreateError(row, "Invalid value for Access Rights.");
            }

            if (!row["group_id"].TryParseToInt32(out int groupId))
            {
                return ConversionResult.CreateError(row, "Invalid value for Group Id.");
            }

            // An existing group with the same name is reused and modified in place; only a new
            // group gets a fresh UniqueId.
            bool isExisting = stateData.ExistingUserGroups.TryGetValue(userGroupName, out UserGroup userGroup);
            if (!isExisting)
            {
                userGroup = PropertyFactory.CreatePropertyObject<UserGroup>(objectType, null, userGroupName, null);
                userGroup.UniqueId = Guid.NewGuid();
            } 
            
            // Dictionary Add throws if two group rows share a group_id. Level and
            // RemoteAccessRight are overwritten on existing groups as well.
            stateData.ImportedUserGroups.Add(groupId, userGroup);
            userGroup.Level = securityLevel;
            userGroup.RemoteAccessRight = accessRights;

            return new ConversionResult(row, userGroup, objectType) { IsExisting = isExisting };
        }

        private static ConversionResult CreateUserResult(RawData row, object state)
        {
            const ObjectType objectType = ObjectType.User;
            string userName = row["name"];
            if (string.IsNullOrEmpty(userName))
            {
                return ConversionResult.CreateError(row, "Invalid User Name.");
            }

            // This group_id refers to the group_id column of the user_group table in the same
            // file.
            if (!row["group_id"].TryParseToInt32(out int groupId))
            {
                return ConversionResult.CreateError(row, "Invalid value for Group Id.");
            }

            var initializationData = (InitializationData) state;
            // A user whose group row was absent or failed conversion gets an error here, because
            // only groups that converted without error were registered.
            if (!initializationData.ImportedUserGroups.TryGetValue(groupId, out UserGroup userGroup))
            {
                return ConversionResult.CreateError(row, $"User Group with id '{groupId}' does not exist.");
            }
            
            bool isExisting = initializationData.ExistingUsers.TryGetValue(userName, out User user);
            if (!isExisting)
            {
                user = PropertyFactory.CreatePropertyObject<User>(objectType, null, userName, null);
                user.UniqueId = Guid.NewGuid();
            }
            
            // For a reused group this is its stored UniqueId. For a new group it is the Guid
            // assigned during conversion, which is saved before the users.
            user.GroupId = userGroup.UniqueId;
            // last_update is read as unsigned Unix seconds. A missing or unparsable value falls
            // back to DateTime.Now, which is local time rather than UTC.
            user.LastUpdate = row["last_update"].TryParseToUInt32(out uint time)
                ? UnixTime.FromUnixUtcTime(time)
                : DateTime.Now;
            // The file's password text is assigned unchanged and flagged as hashed. Description is
            // overwritten even for existing users.
            user.Password = row["password"];
            user.Description = row["description"];
            user.HasHashedPassword = true;

            return new ConversionResult(row, user, objectType) { IsExisting = isExisting };
        }
    }
}
