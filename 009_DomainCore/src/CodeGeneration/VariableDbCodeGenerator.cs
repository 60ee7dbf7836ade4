/*
 * Generates the variables database for a runtime package. It deletes any previous Variables.db
 * under the output's data/SharedBT folder, then fills it with variable folders, scan rates, UDT
 * array and structure types, ordinary variables, and one table per symbol folder. GenerateAsync
 * runs these steps in a fixed order, and each step opens its own context on the same path held in
 * _dbOutputPath. The root variable table and each symbol-folder table append an id-range entry to
 * a shared folder list, which is written last. For Siemens TIA equipment named like a symbol
 * folder, a link file is also copied from the project temp folder into the package.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration;

/// <summary>
/// Only GenerateAsync is public, and the private helpers depend on the database path it sets first.
/// </summary>
internal class VariableDbCodeGenerator : ComponentCodeGenerator
{
    private readonly CodeGenerationContext _codeGenerationContext;
    /// <summary>
    /// File name of the generated database, which GetDbPath deletes and recreates on every run.
    /// </summary>
    private const string VariableDbName = @"Variables.db";
    /// <summary>
    /// Assigned by GenerateAsync before any table is written; CreateDbContext and the symbol-table
    /// contexts read it with no further check.
    /// </summary>
    private string? _dbOutputPath;
    /// <summary>
    /// These services come from the service factory and are used with the null-forgiving operator,
    /// so they must resolve for generation to run.
    /// </summary>
    private readonly IAppEnvService? _appEnvService;
    private readonly IDriverService? _driverService;
    private readonly IVariableService? _variableService;

    /// <summary>
    /// Static, so the symbol-table column list is built once and shared by every instance of the
    /// generator.
    /// </summary>
    private static string? _schema;

    /// <summary>
    /// Source value whose variables keep an initial value; UpdateEntityProperties compares it
    /// case-insensitively.
    /// </summary>
    private const string Internal = "Internal";
    /// <summary>
    /// Multiplier applied to each scan-rate interval in CreateScanRateEntity.
    /// </summary>
    private const int MaxPercentage = 100;

    public VariableDbCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
    {
        _codeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));
        // The context is validated before its StoreInfo is used to scope the variable and driver
        // services.
        _codeGenerationContext.ValidateContext();
        _variableService = serviceFactory.GetService<IVariableService>(_codeGenerationContext.StoreInfo);
        _driverService = serviceFactory.GetService<IDriverService>(_codeGenerationContext.StoreInfo);
        _appEnvService = serviceFactory.GetService<IAppEnvService>();
    }

    /// <summary>
    /// Builds OutputPath/data/SharedBT/Variables.db, creating the folder if needed.
    /// </summary>
    private string GetDbPath()
    {
        var runtimePackagePath = _codeGenerationContext.OutputPath;
        var dataPath = Path.Combine(runtimePackagePath, @"data", "SharedBT");
        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        var dbPath = Path.Combine(dataPath, VariableDbName);

        // If there is dbFile exists we will delete it and generate new dbfile
        if (File.Exists(dbPath))
        {
            // Removing the old file means every table in this run starts empty instead of
            // receiving rows on top of a previous generation.
            File.Delete(dbPath);
        }

        return dbPath;
    }

    /// <summary>
    /// Each step awaits the previous one, so only one context writes to the database file at a
    /// time.
    /// </summary>
    public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
    {
        _codeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create(@"MSG_GENERATE_VARIABLES"));
        // Must run before any table step, because CreateDbContext reads _dbOutputPath.
        _dbOutputPath = GetDbPath();
        // Filled by both the root variable step and the symbol step, then persisted at the end.
        var variableFolderListEntities = new List<VariableFolderListGenerationEntity>();
        // Loads all variable folders with no filter; the same list feeds the folder table,
        // folder-id mapping and symbol tables.
        var variableFolderInfo = await _variableService!.GetByFilterAsync<VariableFolder>(null, null, cancellationToken)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        await GenerateVariableFolderTableAsync(variableFolderInfo, cancellationToken).ConfigureAwait(false);
        await GenerateScanRateTableAsync(cancellationToken).ConfigureAwait(false);
        await GenerateUdtTableAsync(cancellationToken).ConfigureAwait(false);

        var variablesInfo = await _codeGenerationContext.PropertyValueCache
            .GetAllObjectPropertiesAsync(ObjectType.Variable).ConfigureAwait(false);
        // Adds the root entry with Id 1 to the folder list.
        await GenerateVariableTableAsync(variablesInfo, variableFolderInfo, variableFolderListEntities, cancellationToken)
            .ConfigureAwait(false);
        // Adds one entry per symbol folder, with Ids starting at 2.
        await GenerateSymbolTablesAsync(variableFolderInfo, variablesInfo, variableFolderListEntities, cancellationToken)
            .ConfigureAwait(false);

        // Written last because it needs the entries produced by both preceding steps.
        await GenerateVariableFolderListTableAsync(variableFolderListEntities, cancellationToken)
            .ConfigureAwait(false);

        return GenerationOutput.Success;
    }

    private async Task GenerateVariableFolderListTableAsync(
        IList<VariableFolderListGenerationEntity> variableFolderListEntities,
        CancellationToken cancellationToken = default)
    {
        var dbContext = CreateDbContext();
        // Disposes the context when the method ends; the insert is skipped for an empty list.
        await using var _ = dbContext.ConfigureAwait(false);
        if (variableFolderListEntities.Any())
        {
            await dbContext.InsertBulk(variableFolderListEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// For each symbol folder, collects its variables, gives them ids from a block reserved for
    /// that folder, and writes them into a dedicated table. It then records the folder's id range
    /// in the folder list and may copy the equipment's link file.
    /// </summary>
    private async Task GenerateSymbolTablesAsync(IEnumerable<VariableFolder> variableFolderInfo, ICollection<PropertyInfoCollection> variablesInfo, ICollection<VariableFolderListGenerationEntity> variableFolderListEntities, CancellationToken cancellationToken = default)
    {
        var symbolFolders = variableFolderInfo.Where(info => info.IsSymbol).ToList();

        // Case-insensitive, so two folders whose table names differ only by case still receive
        // distinct prefixes.
        var tableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Id 1 is taken by the root entry from GenerateVariableTableAsync.
        var variableFolderListId = 2;
        var symbolFolderId = 1;

        foreach (var symbolFolder in symbolFolders)
        {
            // Matches a variable to the folder through its FolderId Guid, so only direct members
            // of this folder are included.
            var symbolVarInfoCollection = variablesInfo
                .Where(variableInfo => variableInfo.GetPropertyValueOrDefault<Guid?>("FolderId") == symbolFolder.UniqueId).ToList();
            // With symbolFolderId 1 the ids start at MaxFolderLimit + 1, and with 2 they start at
            // 2 * MaxFolderLimit + 1, giving each folder its own block.
            var folderStartIndex = (symbolFolderId * CodeGenerationConstants.VariableConstants.MaxFolderLimit) + 1;

            // Equipment is looked up by the folder's name and may be null, which GenerateAgFile
            // tolerates.
            var equipment = await _driverService!.GetEquipmentByName(symbolFolder.Name).FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            var symbolVarEntities = new List<VariableGenerationEntity>(symbolVarInfoCollection.Count);
            foreach (var symbolVarInfo in symbolVarInfoCollection)
            {
                // Post-increment, so the first variable gets folderStartIndex itself and ids are
                // consecutive within the folder.
                var symbolVarId = folderStartIndex++;
                var symbolVarEntity = await CreateSymbolEntityAsync(symbolVarInfo, symbolVarId).ConfigureAwait(false);
                symbolVarEntities.Add(symbolVarEntity);
            }

            var (name, tableName) = GetSymbolFolderNameAndSymbolTableName(symbolFolder, symbolFolders, tableNames);
            // A per-table context lets the same entity type be stored in a table chosen at run
            // time.
            var dbContext = new SymbolGenerationDynamicDbContext(tableName,
                _dbOutputPath)
            {
                StoreInfo = _codeGenerationContext.StoreInfo
            };
            await using var _ = dbContext.ConfigureAwait(false);
            // The table is created explicitly (IF NOT EXISTS) before the bulk insert targets it by
            // name.
            await CreateSymbolFolderTableAsync(dbContext, tableName).ConfigureAwait(false);
            // When the folder has no variables the entry keeps Offset 1 and Count 1.
            long minId = 1;
            long maxId = 1;
            if (symbolVarEntities.Any())
            {
                await dbContext.InsertBulk(symbolVarEntities)
                    .WithTableName(typeof(VariableGenerationEntity), tableName)
                    .ExecuteAsync(cancellationToken).ConfigureAwait(false);
                // Ids are consecutive, so for ids 1001..1005 Offset is 1001 and Count is 5.
                var allVariables = symbolVarEntities.OrderBy(x => x.Id).ToList();
                minId = allVariables[0].Id;
                maxId = allVariables[allVariables.Count - 1].Id;
            }
            variableFolderListEntities.Add(new VariableFolderListGenerationEntity
            {
                Id = variableFolderListId,
                Name = name,
                TableName = tableName,
                Offset = minId,
                Count = maxId - minId + 1
            });

            variableFolderListId++;
            // An empty folder does not consume an id block, so the next folder reuses the same
            // range start.
            if (symbolVarInfoCollection.Any())
            {
                symbolFolderId++;
            }

            GenerateAgFile(equipment);
        }
    }


    /// <summary>
    /// Copies the equipment's link file only for equipment whose InternalName is exactly
    /// SiemensTIAEquipment. The file name is the SL_EXTERNALFILENAME checksum value if it is
    /// non-empty, otherwise the equipment name plus .AGLink.
    /// </summary>
    private void GenerateAgFile(Equipment? equipment)
    {
        if (equipment == null || equipment.InternalName != "SiemensTIAEquipment")
        {
            return;
        }
        string fileName;
        if (equipment.ChecksumValues.TryGetValue("SL_EXTERNALFILENAME", out var value) &&
            !string.IsNullOrEmpty(value))
        {
            fileName = value;
        }
        else
        {
            fileName = equipment.Name + ".AGLink";
        }

        var tempPathFile = Path.Combine(_appEnvService!.ProjectTempPath, fileName);
        // A missing source file is not an error; nothing is copied.
        if (!File.Exists(tempPathFile))
        {
            return;
        }

        var runtimePackagePath = _codeGenerationContext.OutputPath;
        var dataPath = Path.Combine(runtimePackagePath, @"data", "SharedBT",
            "Comm", "SiemensTIA");

        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        var destinationFilePath = Path.Combine(dataPath, fileName);
        // Overwrites any existing copy in OutputPath/data/SharedBT/Comm/SiemensTIA.
        File.Copy(tempPathFile, destinationFilePath, true);
    }

    /// <summary>
    /// Returns the display name and a unique table name. For a root folder named "My Tag_" the name
    /// stays "My Tag_" and the table becomes variable_1_My_Tag. For a nested folder C under B under
    /// A the name is "A.B.C" and the table is variable_1_A_B_C.
    /// </summary>
    private static (string name, string tableName) GetSymbolFolderNameAndSymbolTableName(
        VariableFolder symbolFolder, ICollection<VariableFolder> symbolFolders, HashSet<string> tableNames)
    {
        string name;
        string tableName;

        if (!symbolFolder.ParentId.HasValue)
        {
            // this symbol folder is a symbol itself
            tableName = GetVariableTablePrefix(symbolFolder.Name.Replace(' ', '_').TrimEnd(new[] { '_' }), tableNames);
            name = symbolFolder.Name;
        }
        else
        {
            // This is the same folder but it has at least one parent folder
            name = GetTableName(symbolFolder, symbolFolders);
            // Dots from the joined path are replaced as well, so the table name contains only
            // underscores as separators.
            tableName = GetVariableTablePrefix(name.Replace(' ', '_').Replace('.', '_'), tableNames);
        }

        return (name, tableName);
    }

    private static async Task CreateSymbolFolderTableAsync(DbContext dbContext, string tableName)
    {
        // The table name is formatted straight into SQL, so it is checked by
        // SqlHelper.CheckForSqlInjection before use.
        SqlHelper.CheckForSqlInjection(tableName);
        var sql = string.Format(CultureInfo.InvariantCulture, @"CREATE TABLE IF NOT EXISTS {0} ({1});", tableName,
            GetTableSchemaString());
        await dbContext.ExecuteScalarAsync(sql).ConfigureAwait(false);
    }

    /// <summary>
    /// Walks from the folder up to its root, prepending each ancestor's name. For leaf C with
    /// parent B and root A, the calls build "C", then "B.C", then "A.B.C".
    /// </summary>
    private static string GetTableName(VariableFolder symbolFolder, ICollection<VariableFolder> symbolFolders,
        string? previousName = null)
    {
        var tableName = string.IsNullOrWhiteSpace(previousName)
            ? symbolFolder.Name
            : symbolFolder.Name + "." + previousName;

        if (!symbolFolder.ParentId.HasValue)
        {
            return tableName;
        }

        // Ancestors are searched only among symbol folders, so every ancestor of a nested symbol
        // folder is expected to be a symbol folder as well.
        var parentSymbolFolder = symbolFolders.FirstOrDefault(x => x.UniqueId == symbolFolder.ParentId);
        tableName = GetTableName(parentSymbolFolder!, symbolFolders, tableName);
        return tableName;
    }

    /// <summary>
    /// Tries variable_1_x, variable_2_x and so on until a name is not yet taken, then records it. A
    /// second folder that also maps to "Line" becomes variable_2_Line.
    /// </summary>
    private static string GetVariableTablePrefix(string tableName, ICollection<string> tableNames)
    {
        var i = 1;
        string name;
        do
        {
            name = "variable_" + i + "_" + tableName;
            i++;
        } while (tableNames.Contains(name));

        tableNames.Add(name);
        return name;
    }

    /// <summary>
    /// Writes one row per UDT array type and one row per child element of every Structure type.
    /// </summary>
    private async Task GenerateUdtTableAsync(CancellationToken cancellationToken = default)
    {
        var variableTypeCollection =
            await _codeGenerationContext.VariableTypeCache.GetAllVariableTypesAsync(cancellationToken)
                .ConfigureAwait(false);
        var udtTypes = variableTypeCollection
            .Where(x => x.IsUdtArray)
            .ToList();
        var arrayEntities = udtTypes.Select(CreateArrayEntity).ToList();

        // Each child of a Structure type becomes its own row, so a structure with three members
        // yields three rows.
        var udtChildTypes = variableTypeCollection
            .Where(x => x.ElementTypeName == nameof(VariableTypes.Structure))
            .SelectMany(x => x.Children)
            .ToList();
        var structEntities = udtChildTypes
            .Select(info => CreateStructEntity(variableTypeCollection, info))
            .ToList();
        var dbContext = CreateDbContext();
        await using var _ = dbContext.ConfigureAwait(false);

        if (arrayEntities.Any())
        {
            await dbContext.InsertBulk(arrayEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        if (structEntities.Any())
        {
            await dbContext.InsertBulk(structEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    private static ArrayGenerationEntity CreateArrayEntity(VariableTypeInfo variableType)
    {
        // If the element type name is not in the mapper, TryGetValue leaves typeValue at its
        // default and the row is still written.
        VariableDataTypeMapper.Mapper.TryGetValue(variableType.ElementTypeName, out var typeValue);
        return new ArrayGenerationEntity
        {
            Name = variableType.FullName,
            ElementTypeName = variableType.ElementTypeName,
            ElementType = typeValue,
            Dimensions = GetDimensionInStartEndIndexFormat(variableType.Dimension)
        };
    }

    private static StructureGenerationEntity CreateStructEntity(IVariableTypeCollection variableTypes,
        VariableTypeInfo variableTypeInfo)
    {
        // The row is named after the parent type's FullName; it is null when no type with the
        // child's ParentId exists.
        var parentTypeName = variableTypes.FirstOrDefault(v => v.UniqueId == variableTypeInfo.ParentId)?.FullName;

        VariableDataTypeMapper.Mapper.TryGetValue(variableTypeInfo.ElementTypeName, out var typeValue);
        return new StructureGenerationEntity
        {
            Name = parentTypeName,
            ElementTypeName = variableTypeInfo.ElementTypeName,
            ElementType = typeValue,
            ElementName = variableTypeInfo.Name
        };
    }

    /// <summary>
    /// Rewrites each comma-separated dimension as a start..end range. For "3,2..5,N" the result is
    /// "0..2,2..5,N"; null or empty input is returned as is.
    /// </summary>
    private static string? GetDimensionInStartEndIndexFormat(string? dimension)
    {
        if (string.IsNullOrEmpty(dimension))
        {
            return dimension;
        }

        var values = dimension.Split(',');
        var sb = new StringBuilder();
        foreach (var value in values)
        {
            // Entries containing a dot are taken to be ranges already and are copied unchanged.
            if (value.Contains('.'))
            {
                sb.Append(value);
            }
            else
            {
                // A plain count n becomes 0..n-1, so 10 becomes 0..9; a non-numeric entry is kept
                // verbatim.
                sb.Append(!value.TryParseToInt32(out var intValue)
                    ? value
                    : string.Format(CultureInfo.InvariantCulture, "0..{0}", intValue - 1));
            }

            sb.Append(',');
        }

        // The loop appends a comma after every entry, and the trailing one is removed here.
        return sb.ToString().TrimEnd(',');
    }

    /// <summary>
    /// Writes one row per scan rate from the property cache; nothing is inserted when there are
    /// none.
    /// </summary>
    private async Task GenerateScanRateTableAsync(CancellationToken cancellationToken = default)
    {
        var scanRateInfo = await _codeGenerationContext.PropertyValueCache
            .GetAllObjectPropertiesAsync(ObjectType.ScanRate).ConfigureAwait(false);
        var rateEntities = new List<ScanRateGenerationEntity>(scanRateInfo.Count);
        rateEntities.AddRange(scanRateInfo.Select(CreateScanRateEntity));
        var dbContext = CreateDbContext();
        await using var _ = dbContext.ConfigureAwait(false);

        if (rateEntities.Any())
        {
            await dbContext.InsertBulk(rateEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The stored Id is the scan rate's own Id property, which GetScanRatePropertyValueAsync later
    /// returns for variables bound to that scan rate.
    /// </summary>
    private static ScanRateGenerationEntity CreateScanRateEntity(PropertyInfoCollection propertyInfo)
    {
        // Interval is multiplied by 100, so an interval property of 5 is stored as 500.
        return new ScanRateGenerationEntity
        {
            Id = propertyInfo.GetPropertyValueOrDefault<long>("Id"),
            Interval = propertyInfo.GetPropertyValueOrDefault<int>("Interval") * MaxPercentage,
            Name = propertyInfo.GetPropertyValueOrDefault<string>("Name")
        };
    }

    /// <summary>
    /// Writes all non-symbol variables into the root table and adds the root folder-list entry,
    /// with Id 1 and table name variable_root.
    /// </summary>
    private async Task GenerateVariableTableAsync(ICollection<PropertyInfoCollection> variablesInfo,
        IList<VariableFolder> variableFolderInfo, ICollection<VariableFolderListGenerationEntity> variableFolderListEntities, CancellationToken cancellationToken = default)
    {
        var entities = new List<VariableGenerationEntity>(variablesInfo.Count);
        var id = 0;

        foreach (var key in variablesInfo)
        {
            // Symbol variables are left for GenerateSymbolTablesAsync, which stores them in their
            // folders' tables.
            if (!key.GetPropertyValueOrDefault("IsSymbolVariable", false))
            {
                // Pre-increment, so ids run 1, 2, 3 in the order of variablesInfo with no gaps.
                var entity = await CreateEntityAsync(key, ++id, variableFolderInfo).ConfigureAwait(false);
                entities.Add(entity);
            }
        }

        var dbContext = CreateDbContext();
        await using var _ = dbContext.ConfigureAwait(false);
        long minId = 1;
        long maxId = 1;
        if (entities.Any())
        {
            await dbContext.InsertBulk(entities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            var allVariables = entities.OrderBy(x => x.Id).ToList();
            minId = allVariables[0].Id;
            maxId = allVariables[allVariables.Count - 1].Id;
        }

        // With 250 root variables this records Offset 1 and Count 250; with none it records Offset
        // 1 and Count 1.
        variableFolderListEntities.Add(new VariableFolderListGenerationEntity
        {
            Id = 1,
            Name = string.Empty,
            TableName = "variable_root",
            Offset = minId,
            Count = maxId - minId + 1
        });
    }

    /// <summary>
    /// Writes only folders that are not symbol folders; symbol folders get their own tables
    /// instead.
    /// </summary>
    private async Task GenerateVariableFolderTableAsync(ICollection<VariableFolder> variableFolderInfo,
        CancellationToken cancellationToken = default)
    {
        var variableFolders =
            new List<VariableFolderGenerationEntity>(variableFolderInfo.Count);
        variableFolders.AddRange(
            variableFolderInfo.Where(folder => folder.IsSymbol==false).Select(CreateEntity));
        var dbContext = CreateDbContext();
        await using var _ = dbContext.ConfigureAwait(false);
        if (variableFolders.Any())
        {
            await dbContext.InsertBulk(variableFolders).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Each call returns a new context on the same file, and every caller disposes its own context.
    /// </summary>
    private DbContextBase CreateDbContext()
    {
        var dbContext = new VariableGenerationDbContext(_dbOutputPath!)
        {
            StoreInfo = _codeGenerationContext.StoreInfo
        };

        return dbContext;
    }

    /// <summary>
    /// Builds a root-table row from a variable's properties, converts values by data type, and then
    /// applies the rules in UpdateEntityProperties.
    /// </summary>
    private async Task<VariableGenerationEntity> CreateEntityAsync(PropertyInfoCollection propertyInfo, int variableId,
        IEnumerable<VariableFolder> variableFolderInfo)
    {
        // Writes the generated id back into the property collection as a Long, so the collection
        // carries the same id as the row.
        propertyInfo.SetValue("Id", variableId, PrimitiveType.Long);
        var dataType = GetDataType(propertyInfo);
        // Stored as the text "True" or "False", not as a boolean.
        var lenEnable = propertyInfo.GetPropertyValueOrDefault("EnableVariableLength", false)
            ? "True"
            : "False";

        // FolderId is the folder's integer Id, or 0 when the variable has no known folder.
        var entity = new VariableGenerationEntity
        {
            Id = variableId,
            Name = propertyInfo.GetPropertyValueOrDefault<string>("Name"),
            TypeName = dataType,
            Type = GetTypeId(dataType,propertyInfo),
            Size = propertyInfo.GetPropertyValueOrDefault<int>("Size", -1),
            InitialValue = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("InitialValue", string.Empty), dataType),
            Lower = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("Min", string.Empty), dataType),
            Upper = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("Max", string.Empty), dataType),
            VariableLength = lenEnable,
            Parent = await GetParentInfoAsync(propertyInfo.GetPropertyValueOrDefault<Guid?>("ParentId"))
                .ConfigureAwait(false),
            FolderId = GetIntegerFolderIdFromMapper(variableFolderInfo, propertyInfo),
            RetentiveEnabled = propertyInfo.GetPropertyValueOrDefault("Retentive", false),
            DataSharing = propertyInfo.GetPropertyValueOrDefault("DataSharing", DataSharing.None),
            StringEncode = GetStringEncode(propertyInfo.GetPropertyValueOrDefault("StringEncode", VariableStringEncode.None)),
            Address = propertyInfo.GetPropertyValueOrDefault("DeviceAddress", string.Empty),
            Source = GetSourcePropertyValue(propertyInfo, "Source"),
            ScanRate = await GetScanRatePropertyValueAsync(propertyInfo, "ScanRate").ConfigureAwait(false)
        };

        // Range, initial value and string size are adjusted after the entity is built, so they
        // depend on the already converted values.
        return UpdateEntityProperties(propertyInfo, entity);
    }

    /// <summary>
    /// Plain arrays are marked with -1; UDT arrays and non-array types get the code from
    /// VariableType.GetTypeCode.
    /// </summary>
    private static int GetTypeId(string typeName, PropertyInfoCollection propertyInfo)
    {
        var isArray = propertyInfo.GetPropertyValueOrDefault("IsArray", false);
        var isUdtArray = propertyInfo.GetPropertyValueOrDefault("IsUdtArray", false);
        if(isArray)
        {
            if(isUdtArray == false)
            {
                return -1;
            }
        }
        var typeValue = VariableType.GetTypeCode(typeName);
        return  typeValue;
    }

    /// <summary>
    /// The None encoding is stored as an empty string; other encodings are stored by enum name.
    /// </summary>
    private static string? GetStringEncode(VariableStringEncode stringEncode)
    {
        if (stringEncode != VariableStringEncode.None)
        {
            return stringEncode.ToString();
        }
            
        return string.Empty;
    }

    /// <summary>
    /// Clears or defaults fields according to the variable's settings and returns the same entity
    /// instance.
    /// </summary>
    private static VariableGenerationEntity UpdateEntityProperties(PropertyInfoCollection propertyInfo,
        VariableGenerationEntity entity)
    {
        // Uses the raw DataType property, not the array-expanded name from GetDataType, when
        // looking up defaults.
        var dataType = propertyInfo.GetPropertyValueOrDefault<string>("DataType");
        // Without InputRange the Min and Max values are not kept.
        if (!propertyInfo.GetPropertyValueOrDefault("InputRange", false))
        {
            entity.Lower = string.Empty;
            entity.Upper = string.Empty;
        }

        // Only Internal variables keep an initial value. For example, a variable bound to a driver
        // source ends up with an empty InitialValue.
        if (!string.Equals(entity.Source, Internal, StringComparison.OrdinalIgnoreCase))
        {
            entity.InitialValue = string.Empty;
        }
        else if (string.IsNullOrEmpty(entity.InitialValue))
        {
            // An Internal variable with no initial value gets the data type's default, or empty if
            // there is none.
            entity.InitialValue = VariableHelper.GetDefaultInitialValue(dataType) ?? string.Empty;
        }

        if (dataType is "STRING" or "WSTRING" && !entity.Size.HasValue)
        {
            entity.Size = VariableHelper.GetDefaultSize(dataType);
        }

        return entity;
    }

    /// <summary>
    /// Normalises a text value by IEC-style data type name; values for unlisted types pass through
    /// unchanged.
    /// </summary>
    private static string GetConvertedValue(string value, string? dataType)
    {
        switch (dataType)
        {
            case "TIME":
                // check whether the value convert to milliseconds is successful
                var convertedMilliSeconds = PrimitiveValueConverter.TryConvertTimeToMilliSeconds(value);
                // An unconvertible TIME value becomes empty rather than being kept.
                return convertedMilliSeconds?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            case "DATE_AND_TIME":
                {
                    // check whether the value convert to DateTime is successful
                    var isDateTime = value.TryParseToDateTime(out var dateTime);
                    // Unlike DATE and TIME_OF_DAY, an unparsable DATE_AND_TIME keeps the original
                    // text.
                    return isDateTime
                        ? dateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        : value;
                }
            case "DATE":
                {
                    // check whether the value convert to DateTime is successful
                    var isDateTime = value.TryParseToDateTime(out var dateTime);
                    return isDateTime
                        ? dateTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
                        : string.Empty;
                }
            case "TIME_OF_DAY":
                {
                    // check whether the value convert to DateTime is successful
                    var isDateTime = value.TryParseToDateTime(out var dateTime);
                    // Stored as whole milliseconds since midnight: 01:02:03.5 becomes 3723500.
                    return isDateTime
                        ? ((uint)Math.Truncate(dateTime.TimeOfDay.TotalMilliseconds)).ToString("D",
                            CultureInfo.InvariantCulture)
                        : string.Empty;
                }

            case "BOOL":
                // Lower-cases the text, so "True" is stored as "true".
                return value.ToLowerInvariant();
            default:
                return value;
        }
    }


    /// <summary>
    /// Builds a symbol-table row the same way as CreateEntityAsync, except that Name comes from
    /// FullName and no FolderId is set.
    /// </summary>
    private async Task<VariableGenerationEntity> CreateSymbolEntityAsync(PropertyInfoCollection propertyInfo,
        int variableId)
    {
        // Adds the Id property instead of setting it, unlike CreateEntityAsync.
        propertyInfo.Add(new PropertyInfo("Id", variableId, PrimitiveType.Long));
        var dataType = GetDataType(propertyInfo);
        var lenEnable = propertyInfo.GetPropertyValueOrDefault("EnableVariableLength", false)
            ? "True"
            : "False";

        var entity = new VariableGenerationEntity
        {
            Id = variableId,
            Name = propertyInfo.GetPropertyValueOrDefault<string>("FullName"),
            TypeName = dataType,
            Type = GetTypeId(dataType,propertyInfo),
            Size = propertyInfo.GetPropertyValueOrDefault<int>("Size", -1),
            InitialValue = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("InitialValue",string.Empty), dataType),
            Lower = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("Min", string.Empty), dataType),
            Upper = GetConvertedValue(propertyInfo.GetPropertyValueOrDefault("Max", string.Empty), dataType),
            VariableLength = lenEnable,
            Parent = await GetParentInfoAsync(propertyInfo.GetPropertyValueOrDefault<Guid?>("ParentId"))
                .ConfigureAwait(false),
            RetentiveEnabled = propertyInfo.GetPropertyValueOrDefault("Retentive", false),
            DataSharing = propertyInfo.GetPropertyValueOrDefault("DataSharing", DataSharing.None),
            StringEncode = GetStringEncode(propertyInfo.GetPropertyValueOrDefault("StringEncode", VariableStringEncode.None)),
            Address = propertyInfo.GetPropertyValueOrDefault("DeviceAddress", string.Empty),
            Source = GetSourcePropertyValue(propertyInfo, "Source"),
            ScanRate = await GetScanRatePropertyValueAsync(propertyInfo, "ScanRate").ConfigureAwait(false),
        };

        entity = UpdateEntityProperties(propertyInfo, entity);

        return entity;
    }

    /// <summary>
    /// Each non-symbol folder is stored with its integer Id and name, and ParentId is always 0.
    /// </summary>
    private static VariableFolderGenerationEntity CreateEntity(VariableFolder variableFolder)
    {
        return new VariableFolderGenerationEntity
        {
            FolderId = variableFolder.Id,
            FolderName = variableFolder.Name,
            ParentId = 0
        };
    }

    /// <summary>
    /// Maps the variable's FolderId Guid to the folder's integer Id, returning 0 when the Guid is
    /// missing or matches no folder.
    /// </summary>
    private static long GetIntegerFolderIdFromMapper(IEnumerable<VariableFolder> variableFolderInfo,
        PropertyInfoCollection propertyInfo)
    {
        var folderGuid = propertyInfo.GetPropertyValueOrDefault<Guid?>("FolderId");
        var variableFolder = variableFolderInfo.FirstOrDefault(folder => folder.UniqueId == folderGuid);
        return variableFolder?.Id ?? 0;
    }

    /// <summary>
    /// Returns the parent variable's FullName, or null when there is no parent. A parent Guid that
    /// is absent from the cache raises ObjectNotFoundException rather than being skipped.
    /// </summary>
    private async Task<string?> GetParentInfoAsync(Guid? parentGuid)
    {
        if (!parentGuid.HasValue)
        {
            return null;
        }

        var parentInfo = await _codeGenerationContext.PropertyValueCache
            .GetPropertiesAsync(ObjectType.Variable, parentGuid.Value).ConfigureAwait(false);
        return parentInfo != null
            ? parentInfo.GetPropertyValueOrDefault<string>("FullName")
            : throw new ObjectNotFoundException(parentGuid.Value, ObjectType.Variable);
    }

    private static string? GetSourcePropertyValue(PropertyInfoCollection propertyInfo, string propertyName)
    {
        if (!propertyInfo.TryGetPropertyValue(propertyName, out var propertyValue))
        {
            return null;
        }

        // For a binding, the first binding source's full object name is used; any other value is
        // stored through ToString.
        return propertyValue is BindingValue bindingValue
            ? bindingValue.BindingSources.First().ObjectFullName
            : propertyValue.ToString();
    }

    /// <summary>
    /// Resolves a bound scan rate to the integer Id written by GenerateScanRateTableAsync. The
    /// result is null when the property is missing, is not a binding, or has no source.
    /// </summary>
    private async Task<long?> GetScanRatePropertyValueAsync(PropertyInfoCollection propertyInfo, string propertyName)
    {
        if (!propertyInfo.TryGetPropertyValue(propertyName, out var propertyValue))
        {
            return null;
        }

        var scanRateUniqueId = (propertyValue as BindingValue)?.BindingSources?.FirstOrDefault()?.ObjectId;
        if (!scanRateUniqueId.HasValue)
        {
            return null;
        }

        var scanRateInfo = await _codeGenerationContext.PropertyValueCache
            .GetPropertiesAsync(ObjectType.ScanRate, scanRateUniqueId.Value).ConfigureAwait(false);

        // A binding to a scan rate that is not in the cache raises ObjectNotFoundException.
        return scanRateInfo != null
            ? scanRateInfo.GetPropertyValueOrDefault<long?>("Id")
            : throw new ObjectNotFoundException(scanRateUniqueId.Value, ObjectType.ScanRate);
    }

    /// <summary>
    /// Only arrays of primitive types get a derived type name combining the data type and its
    /// Dimension; all other variables keep DataType as is.
    /// </summary>
    private static string? GetDataType(PropertyInfoCollection propertyInfos)
    {
        var isArray = propertyInfos.GetPropertyValueOrDefault("IsArray", false);
        var dataType = propertyInfos.GetPropertyValueOrDefault<string>("DataType");

        if (!isArray || !VariableType.IsPrimitiveType(dataType))
        {
            return dataType;
        }

        var dimension = propertyInfos.GetPropertyValueOrDefault<string>("Dimension");
        return VariableHelper.GetDataTypeName(dataType, dimension);

    }

    /// <summary>
    /// Lazily fills the shared _schema on first use.
    /// </summary>
    private static string GetTableSchemaString()
    {
        // ReSharper disable once ConvertIfStatementToNullCoalescingAssignment
        if (_schema == null)
        {
            _schema = BuildSchema();
        }

        return _schema;
    }

    /// <summary>
    /// Produces the column list used in CREATE TABLE for symbol tables, with id as the integer
    /// primary key.
    /// </summary>
    private static string BuildSchema()
    {
        var schemaColumns = new Dictionary<string, string>
        {
            {"id", @" INTEGER PRIMARY KEY  NOT NULL"},
            {"Name", "TEXT"},
            {"Type", "INTEGER"},
            {"Source", "TEXT"},
            {"Address", "TEXT"},
            {"Size", "INTEGER"},
            {"InitialValue", "TEXT"},
            {"Lower", "TEXT"},
            {"Upper", "TEXT"},
            {"VariableLength", "TEXT"},
            {"StringEncode", "TEXT"},
            {"RetentiveEnabled", "INTEGER"},
            {"TypeName", "TEXT"},
            {"Parent", "TEXT"},
            {"DataSharing", "INTEGER"},
            {"Scanrate", "INTEGER"}
        };
        // Joins each column name and type with a space and separates the columns with commas, e.g.
        // "Name TEXT,Type INTEGER".
        return string.Join(",", schemaColumns.Select(item => item.Key + " " + item.Value));
    }
}
