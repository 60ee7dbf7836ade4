/*
 * Exports all user groups and users, plus a small key/value information table, into a fresh
 * database file built by an IDbWriter from the factory. PrepareDbAsync removes any old file at the
 * writer's path and creates the user_group, users and db_information tables; db_information is
 * also filled at this point. EnumerateData then streams group rows followed by user rows, and
 * WriteDataAsync sends each row to its table by its ObjectType. Groups are numbered 1, 2, 3… in
 * enumeration order, and a map shared by both row sequences turns each user's group Guid into that
 * number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using ExceptionEx = Bellero.Shared.Exceptions;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;

namespace Domain.Core.UserManagement
{
    internal class UserExporter : DatabaseExporterBase, IUserExporter
    {
        private readonly IUserManagementService _userManagementService;
        private readonly ITargetService _targetService;
        private readonly IDbWriterFactory _dbWriterFactory;

        public UserExporter(IUserManagementService userManagementService, ITargetService targetService, IDbWriterFactory dbWriterFactory)
        {
            _userManagementService = userManagementService ?? throw ExceptionEx.ArgumentNull(nameof(userManagementService));
            _targetService = targetService ?? throw ExceptionEx.ArgumentNull(nameof(targetService));
            _dbWriterFactory = dbWriterFactory ?? throw new ArgumentNullException(nameof(dbWriterFactory));
        }

        protected override string FileVersion { get; set; }

        /// <summary>
        /// Returns false only when the old file cannot be checked or deleted. Table creation errors
        /// are not caught here, so they reach the caller.
        /// </summary>
        protected override async Task<bool> PrepareDbAsync(IDbWriter writer, ExportParams args, CancellationToken cancellationToken)
        {
            try
            {
                if (File.Exists(writer.DbPath))
                {
                    File.Delete(writer.DbPath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Creates tables in the order user_group, users, db_information. The last step also
            // writes the information rows, so it needs the target and the user settings to be
            // available.
            await CreateUserGroupTableAsync(writer, cancellationToken).ConfigureAwait(false);
            await CreateUserTableAsync(writer, cancellationToken).ConfigureAwait(false);
            await CreateDbInformationTableAsync(writer, cancellationToken).ConfigureAwait(false);

            return true;
        }

        protected override async Task WriteDataAsync(IDbWriter writer, (ObjectType, RawData) data, CancellationToken token)
        {
            var (type, rowData) = data;

            // Any type other than ObjectType.User is written to user_group.
            var tableName = type == ObjectType.User ? "users" : "user_group";
            await writer.WriteAsync(tableName, rowData, token).ConfigureAwait(false);
        }

        protected override async IAsyncEnumerable<(ObjectType objectType, RawData data)> EnumerateData(ExportParams exportParams, [EnumeratorCancellation]CancellationToken cancellationToken)
        {
            // Shared by both row sequences: the group sequence fills it and the user sequence
            // reads it. Concat starts the user sequence only after the group sequence has run to
            // its end, so every group is mapped before the first user row is built.
            var idMapper = new Dictionary<Guid, int>();
            var results = GetUserGroupDataAsync(idMapper, cancellationToken)
                            .Concat(GetUserDataAsync(idMapper, cancellationToken), cancellationToken)
                            .ConfigureAwait(false);
            await foreach (var (type, data) in results)
            {
                yield return (type, data);
            }
        }

        protected override IDbWriter GetWriter(ExportParams? args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // An ExportParams that is not a UserExportParams fails this cast with an
            // InvalidCastException.
            return _dbWriterFactory.GetWriter(args.ExportPath, ((UserExportParams)args).Password);
        }

        private async IAsyncEnumerable<(ObjectType type, RawData data)> GetUserGroupDataAsync(Dictionary<Guid, int> idMapper, [EnumeratorCancellation]CancellationToken cancellationToken)
        {
            var userGroups = _userManagementService.GetByFilterAsync<UserGroup>(null, null, cancellationToken).ConfigureAwait(false).WithCancellation(cancellationToken);

            var userGroupUltimateId = 0;

            await foreach (var userGroup in userGroups)
            {
                // The pre-increment makes numbering start at 1: the first group gets 1 and the
                // second gets 2. If a Guid repeats, the later group's number replaces the earlier
                // one in the map.
                idMapper[userGroup.UniqueId] = ++userGroupUltimateId;

                cancellationToken.ThrowIfCancellationRequested();

                // The four values follow the user_group schema order: group_id, name,
                // security_level (taken from Level) and access_right (taken from RemoteAccessRight
                // as an int).
                yield return (ObjectType.UserGroup, new RawData(default, GetDbStringValues(userGroup, userGroupUltimateId), ImportColumnData.Default));
            }
        }

        private async IAsyncEnumerable<(ObjectType type, RawData data)> GetUserDataAsync(Dictionary<Guid, int> idMapper, [EnumeratorCancellation]CancellationToken cancellationToken)
        {
            var users = _userManagementService.GetByFilterAsync<User>(null, null, cancellationToken).ConfigureAwait(false).WithCancellation(cancellationToken);

            var userUltimateId = 0;

            await foreach (var user in users)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // User ids are numbered separately from group ids, also starting at 1.
                yield return (ObjectType.User, new RawData(default, GetDbStringValues(user, ++userUltimateId, idMapper), ImportColumnData.Default));
            }
        }

        private static string[] GetDbStringValues(UserGroup userGroup, int id)
        {
            return new[]
            {
                Convert.ToString(id, CultureInfo.InvariantCulture),
                Convert.ToString(userGroup.Name, CultureInfo.InvariantCulture),
                Convert.ToString(userGroup.Level, CultureInfo.InvariantCulture),
                Convert.ToString((int)userGroup.RemoteAccessRight, CultureInfo.InvariantCulture)
            };
        }

        private static string[] GetDbStringValues(User user, int id, Dictionary<Guid, int> idMapper)
        {
            // If the group's Guid is not in the map, TryGetValue leaves userGroupId at 0. The row
            // is then written with group_id 0, which matches no exported group.
            _ = idMapper.TryGetValue(user.GroupId, out var userGroupId);

            // The order matches the users schema. The password goes through GenerateHashHexString
            // rather than being written as is. last_update is LastUpdate converted to Unix time in
            // UTC.
            return new[]
            {
                Convert.ToString(id, CultureInfo.InvariantCulture),
                Convert.ToString(user.Name, CultureInfo.InvariantCulture),
                Convert.ToString(userGroupId, CultureInfo.InvariantCulture),
                Convert.ToString(user.Description, CultureInfo.InvariantCulture),
                user.Password.GenerateHashHexString(),
                Convert.ToString(user.LastUpdate.ToUtcUnixTime(), CultureInfo.InvariantCulture)
            };
        }

        private Task CreateTableAsync(IDbWriter writer, string tableName, Dictionary<string, string> schema, CancellationToken cancellation)
        {
            return writer.CreateTableAsync(tableName, schema, cancellation);
        }

        private async Task WriteDbInformationDataAsync(IDbWriter writer, CancellationToken cancellationToken)
        {
            var target = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);

            if (target == null)
            {
                throw ExceptionEx.InvalidOperation("Target cannot be null");
            }

            var userSettingService = await _userManagementService.GetUserSettingAsync(cancellationToken).ConfigureAwait(false);

            if (userSettingService == null)
            {
                throw ExceptionEx.InvalidOperation("UserSettings cannot be null");
            }

            var dataList = new List<IList<string>>(3);
            dataList.Add(new List<string>(2) { "Version", PrimitiveValueConverter.ConvertToString("1.0.3") });
            // The direct cast to bool throws if Transfer.SecuritySetting is null or not a bool.
            // When the setting is true, SecurityLevel is used, or 0 if it is absent. When false,
            // the level is 0. For example, a true setting with level 3 writes "3".
            var downloadLevel = (bool)target.GetValue("Transfer.SecuritySetting") ? target.GetValueOrDefault("Transfer.SecurityLevel", 0L) : 0L;
            var complextPassword = userSettingService.GetValue("PasswordComplexity");
            dataList.Add(new List<string>(2) { "DownloadLevel", PrimitiveValueConverter.ConvertToString(downloadLevel) });
            // The ComplexPassword row is added only when the setting is present, so the table then
            // holds three rows instead of two. A present value that is not a boxed int makes the
            // cast throw.
            if (complextPassword != null)
            {
                int value = (int)complextPassword;
                dataList.Add(new List<string>(2) { "ComplexPassword", PrimitiveValueConverter.ConvertToString(value) });
            }

            await writer.WriteRangeAsync("db_information", dataList, cancellationToken).ConfigureAwait(false);
        }

        private async Task CreateDbInformationTableAsync(IDbWriter writer, CancellationToken cancellationToken)
        {
            // KEY is the primary key, so each of the keys written here can appear at most once.
            var tableSchema = new Dictionary<string, string>()
            {
                { "KEY", "TEXT PRIMARY KEY" }, { "value", "TEXT" }
            };

            await CreateTableAsync(writer, "db_information", tableSchema, cancellationToken).ConfigureAwait(false);

            await WriteDbInformationDataAsync(writer, cancellationToken).ConfigureAwait(false);
        }

        private async Task CreateUserTableAsync(IDbWriter writer, CancellationToken cancellationToken)
        {
            // group_id holds the number given by the group sequence, not the group's Guid. It is
            // NOT NULL, and a user with no mapped group still satisfies this by getting 0.
            var tableSchema = new Dictionary<string, string>()
            {
                { "user_id", "INTEGER PRIMARY KEY" },
                { "name", "TEXT NOT NULL" },
                { "group_id", "INTEGER NOT NULL" },
                { "description ", "TEXT" },
                { "password", "TEXT" },
                { "last_update", "INTEGER" }
            };

            await CreateTableAsync(writer, "users", tableSchema, cancellationToken).ConfigureAwait(false);
        }

        private async Task CreateUserGroupTableAsync(IDbWriter writer, CancellationToken cancellationToken)
        {
            // access_right defaults to 0 in the schema, but exported rows always supply a value
            // for it.
            var tableSchema = new Dictionary<string, string>()
            {
                { "group_id", "INTEGER PRIMARY KEY" },
                { "name", "TEXT NOT NULL" },
                { "security_level", "INTEGER" },
                { "access_right", "INTEGER DEFAULT ( 0 )" }
            };

            await CreateTableAsync(writer, "user_group", tableSchema, cancellationToken).ConfigureAwait(false);
        }
    }
}
