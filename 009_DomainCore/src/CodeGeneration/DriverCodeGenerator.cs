/*
 * Turns the project's drivers and their equipment into a generated database file and a folder of
 * driver binaries in the output tree. GenerateAsync first rebuilds the database under
 * data/SharedBT. Each driver is written as name/value rows in tables named by the driver's
 * position in Order sequence, and each of its equipment in tables named by the equipment's
 * position under that driver. The database step returns the set of driver module names. The copy
 * step uses that set to copy each module folder, its declared dependency folders and, if the OPC
 * setting is on, the OPC UA folders from the IOManager data area into application/Drivers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Driver-specific generator; all work is driven from GenerateAsync, and the context passed in
    /// supplies the output path, property cache, progress reporter and generation type.
    /// </summary>
    internal class DriverCodeGenerator : ComponentCodeGenerator
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly CodeGenerationContext _context;

        /// <summary>
        /// The table for converting the combination of target type and target OS type to driver directory.
        /// If the combination of target type and target OS type are different, we must find out the corresponding driver directory by referring to this table.
        /// For example, target type is KANPAI, target OS type is LINUX, means we must copy binary files from the IOManager\DriversK directory.
        /// </summary>
        internal static readonly IDictionary<string, string> DriverDirectoryTable =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"KANPAILINUX", "DriversK"},
                {"PUPPYLINUX", "DriversNP"},
                {"ZENZAILINUX", "DriversZ"},
                {"ZENZAIWINDOW", "DriversW"},
                {"IPC", "DriversW"},
                {"AURORALINUX", "DriversA"},
                {"AURORA22LINUX", "DriversA2"},
                {"KABUTOLINUX", "DriversZ"}
            };

        /// <summary>
        /// Leaf property names left out of a driver's configuration table; matching is ordinal and
        /// case-sensitive, so a property whose name differs only in case is still written.
        /// </summary>
        private static readonly ICollection<string> ExcludedDriverConfigRows =
            new HashSet<string>(new[]
            {
                "Description", "DisplayName", "DriverType", "Version",
                "EnableStringEncoding", "Manufacturer", "MaxAllowedDriver",
                "MaxAllowedEquipment", "Name"
            }, StringComparer.Ordinal);

        /// <summary>
        /// Raw leaf property names left out of equipment tables; the check runs on the name before
        /// FormatEquipmentPropertyNames is applied, and Name is excluded here because
        /// CreateEquipmentEntity writes it explicitly.
        /// </summary>
        private static readonly ICollection<string> ExcludedEquipmentRows =
            new HashSet<string>(new[]
            {
                "Description", "DisplayName", "Name", "PortType",
                "ScanOffStatus", "ErrorFlag", "ErrorStatus", 
                "CurrentValue", "OverwriteValue", "SupportSymbolLink"
            }, StringComparer.Ordinal);

        /// <summary>
        /// File name of the generated database; CreateDbPath deletes any existing file with this
        /// name before each run.
        /// </summary>
        private const string DbName = "DriverConfig.db";

        /// <summary>
        /// Rows collected for one driver before they are written; DriverId is the driver's
        /// zero-based position after sorting by Order, not driver.Id, and it becomes part of every
        /// table name for that driver.
        /// </summary>
        private sealed class DriverCodeGenEntity
        {
            public int DriverId { get; set; }

            public IList<NameValuePairEntity> Properties { get; } = new List<NameValuePairEntity>();

            public IList<EquipmentCodeGenEntity> Equipments { get; } = new List<EquipmentCodeGenEntity>();
        }

        /// <summary>
        /// Rows for one equipment; EquipmentId is its zero-based position within its parent
        /// driver's ordered equipment list, so numbering restarts at 0 for each driver.
        /// </summary>
        private sealed class EquipmentCodeGenEntity
        {
            public int EquipmentId { get; set; }

            public IList<NameValuePairEntity> Properties { get; } = new List<NameValuePairEntity>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverCodeGenerator"/> class.
        /// </summary>
        /// <param name="serviceFactory">The service factory.</param>
        /// <param name="context">The context.</param>
        public DriverCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            // Validated here so that a bad context fails at construction rather than partway
            // through writing the database or copying files.
            context.ValidateContext();
        }

        /// <summary>
        /// Generates the code for the component.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task.</returns>
        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            _context.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_DRIVERINFO"));
            // Must run before the database is opened, because it creates the directory and removes
            // the previous file so the tables start empty.
            string dbPath = CreateDbPath();

            // The copy step depends on this result: only module names of drivers actually present
            // are copied.
            ICollection<string> driverTypes = await GenerateDbAsync(dbPath, cancellationToken).ConfigureAwait(false);
            await CopyDriverFilesAsync(driverTypes, cancellationToken).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        private async Task<ICollection<string>> GenerateDbAsync(string dbPath, CancellationToken cancellationToken)
        {
            var driverTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var dbConnection = await DbHelper.OpenConnection(dbPath, cancellationToken).ConfigureAwait(false))
            using (DbTransaction tx = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                // Equipment is loaded and grouped by parent once up front, so each driver below is
                // matched to its equipment by a dictionary lookup on UniqueId.
                var equipmentsByDriver = await GetAllEquipmentsByDriverAsync().ConfigureAwait(false);
                IAsyncEnumerable<Driver> drivers = GetAllDriversAsync();
                int driverIdx = 0;
                await foreach (Driver driver in drivers.WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // The set ignores case, so two drivers with the same module name in different
                    // casing lead to a single folder copy.
                    driverTypes.Add(driver.ModuleName);
                    ICollection<Equipment> equipments = equipmentsByDriver[driver.UniqueId];
                    // CreateDriverEntity takes the first equipment's InternalName, so every driver
                    // reaching this point needs at least one equipment; First throws on an empty
                    // collection.
                    var driverCodeGenEntity = CreateDriverEntity(driver, driverIdx, equipments);
                    await GenerateDbAsync(driverCodeGenEntity, dbConnection, cancellationToken).ConfigureAwait(false);
                    // Incremented only after a driver is written, so table numbers are dense: with
                    // three drivers the tables are Driver_0, Driver_1 and Driver_2.
                    driverIdx++;
                }

                // Commit happens once after every driver; an exception or cancellation earlier
                // leaves the transaction uncommitted when it is disposed.
                tx.Commit();

                return driverTypes;
            }
        }

        private string CreateDbPath()
        {
            string dbDirectory = Path.Combine(_context.OutputPath, "data", "SharedBT");
            Directory.CreateDirectory(dbDirectory);
            string dbPath = Path.Combine(dbDirectory, DbName);
            if (File.Exists(dbPath))
            {
                // Deleting rather than reusing the file matters because tables are created with IF
                // NOT EXISTS and rows are only appended, so old rows would otherwise remain.
                File.Delete(dbPath);
            }
            return dbPath;
        }

        private async IAsyncEnumerable<Driver> GetAllDriversAsync()
        {
            var allDriverProperties =
                await _context.PropertyValueCache.GetAllObjectPropertiesAsync(ObjectType.Driver).ConfigureAwait(false);
            // Ordering by Order fixes the driver numbering used in table names; OrderBy is stable,
            // so drivers with equal Order keep the cache's sequence.
            IEnumerable<Driver> drivers = allDriverProperties
                .Cast<IPropertyObjectPropertyInfoCollection>().Select(c => c.PropertyObject.Cast<Driver>())
                .OrderBy(d => d.Order);
            foreach (Driver driver in drivers)
            {
                yield return driver;
            }
        }

        private async Task<MultiValueDictionary<Guid, Equipment>> GetAllEquipmentsByDriverAsync()
        {
            var equipments = new MultiValueDictionary<Guid, Equipment>();
            var equipmentProperties =
                await _context.PropertyValueCache.GetAllObjectPropertiesAsync(ObjectType.Equipment).ConfigureAwait(false);
            // Sorting before Add keeps each driver's equipment list in Order sequence, which
            // decides the equipment table numbers.
            foreach (Equipment equipment in equipmentProperties
                .Cast<IPropertyObjectPropertyInfoCollection>()
                .Select(e => e.PropertyObject.Cast<Equipment>())
                .OrderBy(e => e.Order))
            {
                // ParentId is the key the caller looks up with driver.UniqueId.
                equipments.Add(equipment.ParentId, equipment);
            }

            return equipments;
        }

        private static DriverCodeGenEntity CreateDriverEntity(Driver driver, int index, ICollection<Equipment> equipments)
        {
            string equipmentInternalName = equipments.First().InternalName;
            var entity = new DriverCodeGenEntity {DriverId = index};
            entity.Properties.Add(new NameValuePairEntity {Name = "ID", Value = driver.Id.ConvertToString()});
            entity.Properties.Add(new NameValuePairEntity
                {Name = "DriverName", Value = driver.Name.ConvertToString()});
            entity.Properties.Add(new NameValuePairEntity
                {Name = "EquipmentInternalName", Value = equipmentInternalName.ConvertToString()});
            // Rows are written in this sequence: ID, DriverName, EquipmentInternalName, then the
            // remaining leaf properties.
            entity.Properties.AddRange(GetDriverProperties(driver));
            // Select with the index overload passes each equipment's zero-based position as its
            // EquipmentId.
            entity.Equipments.AddRange(equipments.Select(CreateEquipmentEntity));
            return entity;
        }

        private static IEnumerable<NameValuePairEntity> GetDriverProperties(Driver driver)
        {
            return driver.EnumerateLeafProperties().Where(p => !ExcludedDriverConfigRows.Contains(p.Name))
                .Select(p => new NameValuePairEntity
                {
                    Name = p.Name,
                    Value = ConvertPrimitiveValueByType(p.Type, p.GetValue())
                });
        }

        private static EquipmentCodeGenEntity CreateEquipmentEntity(Equipment equipment, int index)
        {
            var entity = new EquipmentCodeGenEntity {EquipmentId = index};
            entity.Properties.Add(new NameValuePairEntity {Name = "ID", Value = equipment.Id.ConvertToString()});
            // Name is stored as-is, without ConvertToString, unlike ID.
            entity.Properties.Add(new NameValuePairEntity {Name = "Name", Value = equipment.Name});
            // The null-conditional makes a null ChecksumValues behave like an empty one, so no
            // checksum rows are added.
            if (equipment.ChecksumValues?.Count > 0)
            {
                entity.Properties.AddRange(equipment.ChecksumValues.Select(p => new NameValuePairEntity
                {
                    Name = p.Key,
                    Value = p.Value
                }));
            }

            entity.Properties.AddRange(GetEquipmentProperties(equipment));
            // The frames list is stored as one row holding the serialized frames, named after the
            // property, instead of as separate leaf rows.
            var frames = equipment.GetProperty("CommOpt.Frames") as IListProperty;
            if (frames != null)
            {
                string serializeFrames = ConvertFramesToString(frames);
                entity.Properties.Add(new NameValuePairEntity { Name = frames.Name, Value = serializeFrames });
            }

            return entity;
        }

        private static IEnumerable<NameValuePairEntity> GetEquipmentProperties(Equipment equipment)
        {
            // The predicate passed here rejects list properties, and any remaining property whose
            // raw name is in ExcludedEquipmentRows is dropped.
            return equipment.EnumerateLeafProperties(p => !(p is IListProperty))
                .Where(p => !ExcludedEquipmentRows.Contains(p.Name))
                .Select(p => new NameValuePairEntity
                {
                    Name = p.Name.FormatEquipmentPropertyNames(),
                    Value = ConvertPrimitiveValueByType(p.Type, p.GetValue())
                });
        }

        private static string ConvertFramesToString(IListProperty frames)
        {
            return Serializer.Serialize(frames.ConvertToFrames(), false);
        }

        private static string ConvertPrimitiveValueByType(string type, object value)
        {
            // property value of Boolean type need to convert to `1` or `0`, then it's able to saved in the database
            if (type == "Boolean")
            {
                // A value that converts to true gives "1", and a false value or one that fails
                // conversion gives "0". The type check is case-sensitive, so only the exact string
                // "Boolean" takes this path.
                return value.TryConvert<bool>(out var b) && b ? "1" : "0";
            }

            return value.ConvertToString();
        }

        private static async Task GenerateDbAsync(DriverCodeGenEntity driver, DbConnection dbConnection,
            CancellationToken cancellationToken)
        {
            // Example: the driver at position 2 gets tables Driver_2 and Driver_2_Configuration_0,
            // and its equipment gets Driver_2_Equipment_0, Driver_2_Equipment_1 and so on.
            string tblDriver = $"Driver_{driver.DriverId}";
            string tblDriverConfig = $"Driver_{driver.DriverId}_Configuration_0";
            await CreateNameValueTableAsync(dbConnection, tblDriverConfig, cancellationToken).ConfigureAwait(false);
            // Only the configuration table receives rows below; Driver_N is created here with the
            // same Name/Value layout but left empty.
            await CreateNameValueTableAsync(dbConnection, tblDriver, cancellationToken).ConfigureAwait(false);

            await InsertPropertiesAsync(dbConnection, tblDriverConfig, driver.Properties, cancellationToken)
                .ConfigureAwait(false);
            await GenerateEquipmentsAsync(driver.Equipments, driver.DriverId, dbConnection, cancellationToken)
                .ConfigureAwait(false);
        }

        private static async Task GenerateEquipmentsAsync(IEnumerable<EquipmentCodeGenEntity> equipments, int driverId,
            DbConnection dbConnection, CancellationToken cancellationToken)
        {
            foreach (EquipmentCodeGenEntity equipment in equipments)
            {
                // Checked per equipment so a cancelled run stops before creating the next table.
                cancellationToken.ThrowIfCancellationRequested();
                string tblEquipment = $"Driver_{driverId}_Equipment_{equipment.EquipmentId}";
                await CreateNameValueTableAsync(dbConnection, tblEquipment, cancellationToken).ConfigureAwait(false);
                await InsertPropertiesAsync(dbConnection, tblEquipment, equipment.Properties, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        private static async Task InsertPropertiesAsync(DbConnection dbConnection, string tableName,
            IEnumerable<NameValuePairEntity> properties, CancellationToken cancellationToken)
        {
            // One command is built per table and reused for every row, with only its two parameter
            // values replaced each time.
            using (DbCommand command = CreateInsertCommand(dbConnection, tableName))
            {
                foreach (NameValuePairEntity property in properties)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    PrepareInsertCommand(command, property);
                    await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private static Task CreateNameValueTableAsync(DbConnection dbConnection, string tableName,
            CancellationToken cancellationToken)
        {
            // The table name is concatenated into the SQL; the names used in this class are made
            // only from fixed text and integer positions.
            string sql = "CREATE TABLE IF NOT EXISTS [" + tableName + "] (Name TEXT, Value TEXT);";
            return dbConnection.ExecuteCommandAsync(sql, cancellationToken);
        }

        private static DbCommand CreateInsertCommand(DbConnection connection, string tableName)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = "INSERT INTO [" + tableName + "] ([Name],[Value]) VALUES(@P1,@P2);";
            // The parameters are added in this order because PrepareInsertCommand addresses them
            // by index 0 and 1.
            command.Parameters.Add(command.CreateParameter("@P1", DBNull.Value));
            command.Parameters.Add(command.CreateParameter("@P2", DBNull.Value));
            return command;
        }

        private static void PrepareInsertCommand(DbCommand command, NameValuePairEntity nameValue)
        {
            command.Parameters[0].Value = nameValue.Name;
            // A null value is sent as DBNull, so the row stores a database NULL.
            command.Parameters[1].Value = nameValue.Value ?? (object) DBNull.Value;
        }

        private async Task CopyDriverFilesAsync(ICollection<string> driverTypes, CancellationToken cancellationToken)
        {
            PropertyInfoCollection projectProperties =
                await _context.PropertyValueCache.GetGlobalPropertiesAsync(ObjectType.Project)
                    .ConfigureAwait(false);
            // The entire output Drivers folder is deleted first, so folders of drivers no longer
            // in the project do not survive from an earlier run.
            string outputDriversPath = Path.Combine(_context.OutputPath, "application", "Drivers");
            PathUtils.DeleteDirectoryIfExists(outputDriversPath);
            string driverDirectory = GetDriverDirectoryPath(_context.GenerationType, projectProperties);
            var appEnvService = _serviceFactory.GetService<IAppEnvService>();
            driverTypes.ForEach(driverType =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The output root is passed, not outputDriversPath; CopyDriverFiles appends
                // application/Drivers itself.
                CopyDriverFiles(driverType, appEnvService, _context.OutputPath, driverDirectory);
            });

            // OPC UA folders are copied only when the project property is true; a missing property
            // counts as false.
            if (projectProperties.GetPropertyValueOrDefault("OPCSettings.EnableOPCSetting", false))
            {
                CopyOpcDriverSettingsForTransfer(appEnvService, driverDirectory, outputDriversPath);
            }
        }

        private static string GetDriverDirectoryPath(GenerationType generationType,
            PropertyInfoCollection targetProperties)
        {
            // Simulation output ignores the target settings and always uses the DriversW
            // directory.
            if (generationType == GenerationType.Simulation)
            {
                // if driver type is simulation, SimulationStation folder also uses what is configured for driver type whose target type is IPC
                return "DriversW";
            }

            string targetType = targetProperties.GetPropertyValueOrDefault("TargetInfo.TargetType", string.Empty);
            string osType = targetProperties.GetPropertyValueOrDefault("TargetInfo.TargetOSType", string.Empty);
            // Lookup in DriverDirectoryTable ignores case: target type "Kanpai" with OS "Linux"
            // gives "KanpaiLinux", which matches KANPAILINUX and selects DriversK. The IPC key
            // matches only when the joined text is exactly IPC, for example with an empty OS type.
            string targetTypeAndOs = targetType + osType;
            if (!DriverDirectoryTable.TryGetValue(targetTypeAndOs, out string driverDirectory))
            {
                // An unknown or missing combination falls back to DriversW instead of failing.
                return "DriversW";
            }

            return driverDirectory;
        }

        private static List<string> GetDependentFolderForTransfer(string filePath)
        {
            List<string> dependentList = new List<string>();

            // ModuleInfo.xml must exist in the driver's source folder, since XDocument.Load throws
            // when the file is missing. A root element with another name gives an empty list.
            XElement moduleInfo = XDocument.Load(Path.Combine(filePath, "ModuleInfo.xml")).Element("ModuleInfo");
            if (moduleInfo == null)
            {
                return dependentList;
            }

            // The XPath is absolute, so it is resolved from the document root, not from
            // moduleInfo.
            moduleInfo.XPathSelectElements("/ModuleInfo/Dependency/Property").ForEach(element =>
            {
                string idValue = element?.Attribute("ID")?.Value;
                // Only Property elements whose ID attribute is "Folder", in any casing, count, and
                // their text is a folder path relative to the driver directory.
                if (idValue != null && idValue.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    dependentList.Add(element.Value);
                }
            });

            return dependentList;
        }

        private static void CopyDriverFiles(string driverModuleName, IAppEnvService appEnvService,
            string outputDriversPath, string driverDirectory)
        {
            // Despite its name, outputDriversPath receives the output root here, so the target is
            // application/Drivers/<module> under it.
            string targetDirectory = Path.Combine(outputDriversPath, "application", "Drivers", driverModuleName);
            string sourceDir = Path.Combine(appEnvService.BelleRoDataPath, "IOManager", driverDirectory,
                driverModuleName);
            var sourceDirectory = new DirectoryInfo(sourceDir);
            var targetDirectoryInfo = new DirectoryInfo(targetDirectory);
            PathUtils.CopyDirectory(sourceDirectory, targetDirectoryInfo, true);

            // Dependency folders are resolved next to the module folder in both source and target,
            // not inside it. A folder declared by several drivers is copied once per declaring
            // driver.
            GetDependentFolderForTransfer(sourceDir).ForEach(folderPath =>
            {
                string dependenceFolderPath =
                    Path.Combine(appEnvService.BelleRoDataPath, "IOManager", driverDirectory, folderPath);
                string dependenceTargetFolderPath = Path.Combine(outputDriversPath, "application", "Drivers",
                    folderPath);
                PathUtils.CopyDirectory(new DirectoryInfo(dependenceFolderPath),
                    new DirectoryInfo(dependenceTargetFolderPath), true);
            });
        }

        private static void CopyOpcDriverSettingsForTransfer(IAppEnvService appEnvService, string sourceDriversDir,
            string outputDriversPath)
        {
            // Source folders come from the same driver directory chosen for the project target, so
            // the OPC UA binaries match the selected platform.
            string rootSourceFolderPath = Path.Combine(appEnvService.BelleRoDataPath, "IOManager", sourceDriversDir);
            string opcUaCoreSourceFolderPath = Path.Combine(rootSourceFolderPath, "OpcUaCore");
            string opcUaServerSourceFolderPath = Path.Combine(rootSourceFolderPath, "OpcUaServer");
            // Unlike CopyDriverFiles, this method receives the application/Drivers path itself, so
            // the OPC UA folders land directly under it.
            string opcUaCoreTargetFolderPath = Path.Combine(outputDriversPath, "OpcUaCore");
            string opcUaServerTargetFolderPath = Path.Combine(outputDriversPath, "OpcUaServer");

            PathUtils.CopyDirectory(new DirectoryInfo(opcUaCoreSourceFolderPath),
                new DirectoryInfo(opcUaCoreTargetFolderPath), true);
            PathUtils.CopyDirectory(new DirectoryInfo(opcUaServerSourceFolderPath),
                new DirectoryInfo(opcUaServerTargetFolderPath), true);
        }
    }
}
