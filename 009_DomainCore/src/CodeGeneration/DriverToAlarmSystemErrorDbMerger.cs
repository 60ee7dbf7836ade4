/*
 * Merges each driver's system-error definitions into the alarm code-generation database.
 * CopySystemErrorDbAsync first reads the highest msg_id already in the alarm database. It then
 * walks the drivers in ascending Order. For each driver it copies the driver's folder into a
 * temporary "DriverTempDB" tree under the output path, reads that copy's syserr_definition rows
 * and inserts them into the alarm database. The msg_id returned by one merge seeds the next, so
 * ids keep rising across drivers, and the temp tree is deleted after each driver. The driver
 * subfolder name is chosen once, from the generation type and the target's global properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal class DriverToAlarmSystemErrorDbMerger
    {
        /// <summary>
        /// Supplies the property cache, generation type, output path and store info that every
        /// database context here is given.
        /// </summary>
        private readonly CodeGenerationContext _context;
        /// <summary>
        /// Used only for BelleRoDataPath, the root that driver folders are copied from.
        /// </summary>
        private readonly IAppEnvService _appEnvService;

        public DriverToAlarmSystemErrorDbMerger(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext)
        {
            _context = codeGenerationContext;
            _appEnvService = serviceFactory.GetService<IAppEnvService>();
        }

        /// <summary>
        /// The file at alarmDbFullPath must already hold a syserr_definition table, because it is
        /// queried for MAX(msg_id) before any driver is read.
        /// </summary>
        public async Task CopySystemErrorDbAsync(string alarmDbFullPath)
        {
            var targetProperties = await _context.PropertyValueCache.GetGlobalPropertiesAsync(ObjectType.Target).ConfigureAwait(false);
            var driverDirectory = GetDriverDirectoryPath(_context.GenerationType, targetProperties);

            // Zero-based position of the driver in Order sequence; it becomes the two-digit part
            // of each error code and is counted for every driver, including one with no error
            // rows.
            var driverNumber = 0;
            // The sequence is lazy, so the driver properties are only fetched once the await
            // foreach below starts, after the max id has been read.
            var drivers = GetAllDriversAsync();
            var msgId = await GetMaxMsgIdAsync(alarmDbFullPath).ConfigureAwait(false);
            
            await foreach (var driver in drivers.ConfigureAwait(false))
            {
                var systemError = await CopyDriverSystemErrorDbAsync(driver.ModuleName, driverDirectory).ConfigureAwait(false);
                
                // The id returned here is the last one inserted, or the unchanged input when the
                // driver had no rows, so the next driver continues from it.
                msgId = await MergeToAlarmDbAsync(systemError, driverNumber, msgId, alarmDbFullPath).ConfigureAwait(false);
                // Removing the whole temp tree after each driver means the next copy starts from
                // an empty folder.
                PathUtils.DeleteDirectoryIfExists(Path.Combine(_context.OutputPath, "DriverTempDB"));

                driverNumber++;
            }
        }

        /// <summary>
        /// Fetches every Driver property collection, casts each to
        /// IPropertyObjectPropertyInfoCollection and yields its PropertyObject as a Driver, sorted
        /// ascending by Order; the LINQ Cast throws InvalidCastException on an element of another
        /// type.
        /// </summary>
        private async IAsyncEnumerable<Driver> GetAllDriversAsync()
        {
            var propertyCollections = await _context.PropertyValueCache.GetAllObjectPropertiesAsync(ObjectType.Driver).ConfigureAwait(false);

            foreach (var driver in propertyCollections.Cast<IPropertyObjectPropertyInfoCollection>().Select(d => d.PropertyObject.Cast<Driver>()).OrderBy(d => d.Order))
            {
                yield return driver;
            }
        }

        /// <summary>
        /// Works on a copy of the driver folder under the output path, so the bellero data files
        /// are only read, never opened for writing.
        /// </summary>
        private async Task<List<SystemError>> CopyDriverSystemErrorDbAsync(string driverFolderName, string driverDirectory)
        {
            // Source is <BelleRoDataPath>/IOManager/<driverDirectory>/<ModuleName>, and the copy
            // mirrors it under <OutputPath>/DriverTempDB/Drivers.
            var sourePath = Path.Combine(_appEnvService.BelleRoDataPath, "IOManager", driverDirectory, driverFolderName);
            var destPath = Path.Combine(_context.OutputPath, "DriverTempDB", "Drivers", driverDirectory, driverFolderName);
        
            PathUtils.CreateDirectoryIfNotExists(destPath);
            PathUtils.CopyDirectory(sourePath, destPath);

            // The copied folder must contain ErrorMsg.db; rows are read from the copy, not from
            // the source.
            var errorDefinitionDbFullPath = Path.Combine(destPath, "ErrorMsg.db");
            var driverDbContext = new DriverDbContext(errorDefinitionDbFullPath) { StoreInfo = _context.StoreInfo };
            await using var disposableContext = driverDbContext.ConfigureAwait(false);
            using var connection = driverDbContext.Database.GetDbConnection();
            using var command = connection.CreateCommand();
            // SELECT * relies on column position: CreateErrorValue reads indices 0 to 6 as id,
            // code, type, level, detail, simple message and solution.
            command.CommandText = "SELECT * FROM syserr_definition";

            await connection.OpenAsync().ConfigureAwait(false);
            var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);

            var systemError = new List<SystemError>();
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                systemError.Add(CreateErrorValue(reader));
            } 

            return systemError;
        }

        /// <summary>
        /// Example: TargetType "KABUTO" and TargetOSType "LINUX" concatenate to "KABUTOLINUX",
        /// which maps to "DriversZ". Missing properties default to empty, and an unlisted
        /// concatenation falls back to "DriversW", as SIP generation always does.
        /// </summary>
        private static string GetDriverDirectoryPath(GenerationType generationType, PropertyInfoCollection targetProperties)
        {
            if (generationType == GenerationType.SIP)
            {
                return "DriversW";
            }

            var targetType = targetProperties.GetPropertyValueOrDefault("TargetInfo.TargetType", string.Empty);
            var targetOs = targetProperties.GetPropertyValueOrDefault("TargetInfo.TargetOSType", string.Empty);

            return DriverDirectoryTable.TryGetValue(targetType + targetOs, out var driverDirectoryPath) ? driverDirectoryPath : "DriversW";
        }

        /// <summary>
        /// Example: starting msgId 40 and three rows insert ids 41, 42 and 43 and return 43; the
        /// msg_id read from the driver's own table is not carried over.
        /// </summary>
        private async Task<int> MergeToAlarmDbAsync(List<SystemError> systemError, int driverNumber, int msgId, string alarmDbFullPath)
        {
            var alarmCodeGenDbContext = new AlarmCodeGenDbContext(alarmDbFullPath) { StoreInfo = _context.StoreInfo };
            await using var disposableContext = alarmCodeGenDbContext.ConfigureAwait(false);
            using var connection = alarmCodeGenDbContext.Database.GetDbConnection();
            await connection.OpenAsync().ConfigureAwait(false);

            // The connection is opened before this check, so an empty driver list still opens and
            // closes the alarm database.
            if (systemError.Count <= 0)
            {
                return msgId;
            }

            foreach (var error in systemError)
            {
                using var command = connection.CreateCommand();
                command.CommandText = "INSERT INTO syserr_definition(msg_id, error_code, type_id, level_id, detail_msg, simple_msg, solution) VALUES(@SystemErrorId , @SystemErrorErrorCode, @SystemErrorType, @SystemErrorLevel, @SystemErrorDetailMessage, @SystemErrorSimpleMessage, @SystemErrorSolution)";
                // Pre-increment makes the first inserted id one past the current maximum, never
                // equal to it.
                command.Parameters.Add(command.CreateParameter("@SystemErrorId", ++msgId));
                // Every merged row is stored as a driver (communication) error, regardless of the
                // type recorded in the driver's own table.
                command.Parameters.Add(command.CreateParameter("@SystemErrorErrorCode", CreateErrorCode(error.ErrorCode, driverNumber)));
                // Every merged row is stored as a driver (communication) error, whatever type the
                // driver's own table recorded.
                command.Parameters.Add(command.CreateParameter("@SystemErrorType", (int)SystemErrorType.Communication));
                command.Parameters.Add(command.CreateParameter("@SystemErrorLevel", error.Level));
                command.Parameters.Add(command.CreateParameter("@SystemErrorDetailMessage", error.DetailMessage));
                command.Parameters.Add(command.CreateParameter("@SystemErrorSimpleMessage", error.SimpleMessage));
                command.Parameters.Add(command.CreateParameter("@SystemErrorSolution", error.Solution));
                await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            }

            return msgId;
        }

        /// <summary>
        /// Returns 0 when no row is read; otherwise the result is whatever PrimitiveValueConverter
        /// produces from the MAX value.
        /// </summary>
        private async Task<int> GetMaxMsgIdAsync(string alarmDbFullPath)
        {
            var msgId = 0;

            var alarmCodeGenDbContext = new AlarmCodeGenDbContext(alarmDbFullPath) { StoreInfo = _context.StoreInfo };
            await using var disposableContext = alarmCodeGenDbContext.ConfigureAwait(false);
            using var connection = alarmCodeGenDbContext.Database.GetDbConnection();
            await connection.OpenAsync().ConfigureAwait(false);

            using var command = connection.CreateCommand();
            command.CommandText = "SELECT MAX(msg_id) as msgId FROM syserr_definition";
            var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);

            if (await reader.ReadAsync().ConfigureAwait(false))
            {
                PrimitiveValueConverter.TryConvert(reader[0], out msgId);
            }

            return msgId;
        }

        /// <summary>
        /// Example: driverNumber 3 and a numeric part of "105" give "COM03105". PadLeft only pads,
        /// so driver 120 gives three digits rather than being cut to two.
        /// </summary>
        private static string CreateErrorCode(string errorCode, int driverNumber)
        {
            var removedHeaderErrorCode = errorCode.NumericPart();
            return "COM" + PrimitiveValueConverter.ConvertToString(driverNumber).PadLeft(2, '0') + removedHeaderErrorCode;
        }

        /// <summary>
        /// Any column that fails conversion throws NotSupportedException, which ends the whole
        /// merge for all later drivers.
        /// </summary>
        private static SystemError CreateErrorValue(IDataRecord reader)
        {

            if (!PrimitiveValueConverter.TryConvert<int>(reader[0], out var msgId))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<string>(reader[1], out var errorCode))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<SystemErrorType>(reader[2], out var type))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<SystemErrorLevel>(reader[3], out var level))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<string>(reader[4], out var detailMessage))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<string>(reader[5], out var simpleMessage))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert<string>(reader[6], out var solution))
            {
                throw NotSupported("Unsupported data.");
            }

            return new SystemError(msgId, errorCode, type, level, detailMessage, simpleMessage, solution);
        }

        /// <summary>
        /// Wraps innerException only when one is given; both branches return the exception for the
        /// caller to throw.
        /// </summary>
        public static Exception NotSupported(string message, Exception innerException = null)
        {
            if (innerException != null)
            {
                return new NotSupportedException(message, innerException);
            }

            return new NotSupportedException(message);
        }


        /// <summary>
        /// Keys are TargetType followed by TargetOSType, compared case-insensitively; several keys
        /// share a folder, and unlisted pairs fall back to "DriversW" in GetDriverDirectoryPath.
        /// </summary>
        internal static readonly IDictionary<string, string> DriverDirectoryTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "KANPAILINUX", "DriversK" },
            { "PUPPYLINUX", "DriversNP" },
            { "ZENZAILINUX", "DriversZ" },
            { "ZENZAIWINDOW", "DriversW" },
            { "IPC", "DriversW" },
            { "AURORALINUX", "DriversA" },
            { "AURORA22LINUX", "DriversA2" },
            { "KABUTOLINUX", "DriversZ" },
        };
    }
}
