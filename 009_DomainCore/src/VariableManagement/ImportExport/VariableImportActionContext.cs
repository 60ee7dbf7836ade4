/*
 * Accumulates the pending changes of a variable import: folders, variables, variable types, alarm
 * groups, alarms, logging groups, logging records and scan rates to add, update or delete. It also
 * holds the outcome flag and message that build the final ImportResult. Lookups check several
 * layers in order: data loaded before the import, entries already collected in this context, then
 * entries collected in the current parent variable scope. New alarm groups, logging groups and
 * scan rates get fresh Guids and are stored in LastParentVariableImportScope, so that property
 * must be set before those calls. Creating a folder also updates the shared name registries in the
 * initialize data.
 */
using System;
using System.Collections.Generic;
using Bellero.Shared;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal class VariableImportActionContext
    {
        /// <summary>
        /// Creates the new alarm groups, logging groups, folders and scan rates made during the
        /// import.
        /// </summary>
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        public IDictionary<string, VariableFolder> VariableFoldersToAdd { get; } = new Dictionary<string, VariableFolder>();
        public IDictionary<string, VariableFolder> VariableFoldersToUpdate { get; } = new Dictionary<string, VariableFolder>();
        /// <summary>
        /// Backed by a HashSet, so adding the same id twice keeps one entry.
        /// </summary>
        public ICollection<Guid> VariableFolderIdsToDelete { get; } = new HashSet<Guid>();
        public HashSet<string> IgnoredVariableFolders { get; } = new HashSet<string>();
        public HashSet<string> VariablesFullNamesFromFile { get; } = new HashSet<string>();
        public HashSet<string> VariableTypesFullNamesFromFile { get; } = new HashSet<string>();
        public IList<Variable> VariablesToAdd { get; } = new List<Variable>();
        public IDictionary<string, Variable> VariablesToUpdate { get; } = new Dictionary<string, Variable>();
        public ICollection<Guid> VariablesIdsToDelete { get; } = new HashSet<Guid>();
        public IList<VariableType> VariableTypesToAdd { get; } = new List<VariableType>();
        public ICollection<Guid> VariableTypesIdsToDelete { get; } = new HashSet<Guid>();
        public IDictionary<string, AlarmGroup> AlarmGroupsToAdd { get; } = new Dictionary<string, AlarmGroup>();
        public List<AlarmObject> AlarmsToAdd { get; } = new List<AlarmObject>();
        public IList<AlarmObject> AlarmsToUpdate { get; } = new List<AlarmObject>();
        public IDictionary<string, LoggingGroup> LoggingGroupsToAdd { get; } = new Dictionary<string, LoggingGroup>();
        public List<LoggingRecord> LoggingRecordsToAdd { get; } = new List<LoggingRecord>();
        public List<LoggingRecord> LoggingRecordsToUpdate { get; } = new List<LoggingRecord>();
        public IDictionary<string, ScanRate> ScanRatesToAdd { get; } = new Dictionary<string, ScanRate>();
        public IDictionary<string, ScanRate> ScanRatesToUpdate { get; } = new Dictionary<string, ScanRate>();
        public IList<object> MessageParameters { get; set; } = new List<object>();
        public string ErrorKey { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true; GetImportResult reports hasError as its negation, with ErrorKey and
        /// MessageParameters as the information key and parameters.
        /// </summary>
        public bool IsImported { get; set; } = true;
        public VariableImportActionContext(ImportOption importOption, IPropertyObjectFactory propertyObjectFactory, VariableImportInitializeData variableImportInitializeData)
        {
            _propertyObjectFactory = propertyObjectFactory;
            VariableImportInitializeData = variableImportInitializeData ?? throw new ArgumentNullException(nameof(variableImportInitializeData));
            ImportOption = importOption;
            // Inferred from the loaded equipment: zero equipments means WString is not supported.
            WStringTypeSupported = variableImportInitializeData.EquipmentsByName.Count > 0;
        }

        public ImportOption ImportOption { get; }
        public bool WStringTypeSupported { get; }

        /// <summary>
        /// Scope of the parent variable currently being processed. The group and scan rate methods
        /// below write new items into it and throw if it is null.
        /// </summary>
        public ParentVariableImportScope LastParentVariableImportScope { get; set; }
        public string LastStructureName { get; set; }

        public VariableImportInitializeData VariableImportInitializeData { get; }

        /// <summary>
        /// Looks in the context-level list first, then in the current parent scope; otherwise
        /// creates a group with a new Guid and stores it only in the parent scope. A context-level
        /// hit is returned even when no scope is set.
        /// </summary>
        public AlarmGroup GetOrAddAlarmGroup(string name)
        {
            if (AlarmGroupsToAdd.TryGetValue(name, out AlarmGroup existingGroupInContext))
            {
                return existingGroupInContext;
            }

            if (LastParentVariableImportScope == null)
            {
                throw Exceptions.InvalidOperation("LastParentVariableImportScope can not be null here");
            }

            if (LastParentVariableImportScope.AlarmGroupsToAdd.TryGetValue(name, out existingGroupInContext))
            {
                return existingGroupInContext;
            }

            existingGroupInContext = _propertyObjectFactory.CreatePropertyObject<AlarmGroup>(ObjectType.AlarmGroup, name: name);
            existingGroupInContext.UniqueId = Guid.NewGuid();
            LastParentVariableImportScope.AlarmGroupsToAdd[name] = existingGroupInContext;
            return existingGroupInContext;
        }

        /// <summary>
        /// Same lookup order and storage as GetOrAddAlarmGroup.
        /// </summary>
        public LoggingGroup GetOrAddLoggingGroup(string name)
        {
            if (LoggingGroupsToAdd.TryGetValue(name, out LoggingGroup existingGroupInContext))
            {
                return existingGroupInContext;
            }

            if (LastParentVariableImportScope == null)
            {
                throw Exceptions.InvalidOperation("LastParentVariableImportScope can not be null here");
            }

            if (LastParentVariableImportScope.LoggingGroupsToAdd.TryGetValue(name, out existingGroupInContext))
            {
                return existingGroupInContext;
            }

            existingGroupInContext = _propertyObjectFactory.CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup, name: name);
            existingGroupInContext.UniqueId = Guid.NewGuid();
            // A new group named 'Line1' gets FolderName '\Line1' and FileName 'Line1'.
            existingGroupInContext.FolderName = @"\" + existingGroupInContext.Name;
            existingGroupInContext.FileName = existingGroupInContext.Name;
            LastParentVariableImportScope.LoggingGroupsToAdd[name] = existingGroupInContext;
            return existingGroupInContext;
        }

        /// <returns>null if folder name is invalid</returns>
        public VariableFolder? GetOrAddFolderByFullName(string folderFullName, ObjectType rowObjectType, string filePathInfo, string fileFormat)
        {
            // Two passes. First every segment is validated, and the whole path yields null if any
            // segment fails the length or separator check or matches an existing variable parent
            // name. Only then are folders resolved or created, so a rejected path creates nothing.
            var folderNames = folderFullName.Split(PropertyObject.ObjectSeparator);
            foreach (var folderName in folderNames)
            {
                if (!NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.VariableFolder, folderName))
                {
                    return null;
                }
                if (VariableImportInitializeData.AllExistingVariableParentNames.Contains(folderName))
                {
                    return null;
                }
            }

            Guid? parentId = null;
            VariableFolder? folder = null;
            var folderIds = new List<Guid>();
            var intermediateFolderName = string.Empty;
            foreach (var folderName in folderNames)
            {
                // The path grows one segment at a time (A, then A+separator+B, and so on). Each
                // level's Guid is appended to folderIds, so the next level receives all of its
                // ancestors' ids and its direct parent id.
                intermediateFolderName = intermediateFolderName == string.Empty ? folderName : intermediateFolderName + PropertyObject.ObjectSeparator + folderName;
                folder = GetOrAddVariableFolder(folderName, intermediateFolderName, folderIds, parentId, rowObjectType, filePathInfo, fileFormat);
                folderIds.Add(folder.UniqueId);
                parentId = folder.UniqueId;
            }
            // Returns the deepest folder in the path.
            return folder;
        }

        /// <summary>
        /// Resolution order: a folder already in the database, then a folder already queued in this
        /// import, then an existing symbol folder (only during a symbol update), else a new folder.
        /// </summary>
        private VariableFolder GetOrAddVariableFolder(string name, string fullName, IList<Guid> folderIds, Guid? parentFolderId, ObjectType rowObjectType, string filePathInfo, string fileFormat)
        {
            if (VariableImportInitializeData.VariableFolderByFullName.TryGetValue(fullName, out var existingFolderInDatabase))
            {
                return existingFolderInDatabase;
            }

            if (VariableFoldersToAdd.TryGetValue(fullName, out var folderToAdd))
            {
                return folderToAdd;
            }

            if (VariableImportInitializeData.IsSymbolUpdate
                && VariableImportInitializeData.SymbolFolderByFullName.TryGetValue(fullName, out var existingSymbolFolder))
            {
                // The existing symbol folder is queued for update only if it is a symbol and the
                // row is a Symbol, and only a root folder takes the file path and format. It is
                // returned whether or not it was queued.
                if (existingSymbolFolder != null && existingSymbolFolder.IsSymbol && rowObjectType == ObjectType.Symbol)
                {
                    VariableFoldersToUpdate[existingSymbolFolder.FullName] = existingSymbolFolder;
                    if (!existingSymbolFolder.ParentId.HasValue)
                    {
                        existingSymbolFolder.SymbolFilePath = filePathInfo;
                        existingSymbolFolder.SymbolFileFormat = fileFormat;
                    }
                }
                return existingSymbolFolder;
            }

            var newFolder = _propertyObjectFactory.CreatePropertyObject<VariableFolder>(ObjectType.VariableFolder, name: name);
            newFolder.UniqueId = Guid.NewGuid();
            // parentFolderId is null for the first segment, which makes that folder a root.
            newFolder.ParentId = parentFolderId;
            newFolder.SetParentFolderIds(folderIds);
            newFolder.SetFullName(fullName);
            if (rowObjectType == ObjectType.Symbol)
            {
                newFolder.IsSymbol = true;
            }
            // Only root symbol folders record the source file path and format.
            if (newFolder != null && newFolder.IsSymbol)
            {
                if (!newFolder.ParentId.HasValue)
                {
                    newFolder.SymbolFilePath = filePathInfo;
                    newFolder.SymbolFileFormat = fileFormat;
                }
            }

            // Adding the name to the global set and to every existing per-folder generator keeps
            // later generated names from reusing it.
            VariableFoldersToAdd[fullName] = newFolder;
            VariableImportInitializeData.AllExistingFolderNames.Add(name);
            foreach (var uniqueNameGenerator in VariableImportInitializeData.NameGeneratorByFolderId.Values)
            {
                uniqueNameGenerator.AddUsedName(name);
            }

            // The new folder gets its own generator, seeded with a copy of all known folder names
            // including this one.
            var newGenerator = new UniqueNameGenerator();
            newGenerator.SetUsedNames(new HashSet<string>(VariableImportInitializeData.AllExistingFolderNames));
            VariableImportInitializeData.NameGeneratorByFolderId[newFolder.UniqueId] = newGenerator;
            return newFolder;
        }

        /// <summary>
        /// An existing scan rate is queued for update in the parent scope only when its interval
        /// differs. For example, existing 1000 with 500 in the file queues (rate, 500); equal
        /// intervals do nothing. Otherwise a new rate is created unless that name is already queued
        /// in the context or the scope, so the first interval seen for a new name wins. The scope
        /// check comes first, so the method throws even for existing rates.
        /// </summary>
        internal void AddOrUpdateScanRate(string name, int interval)
        {
            if (LastParentVariableImportScope == null)
            {
                throw Exceptions.InvalidOperation("LastParentVariableImportScope can not be null here");
            }

            if (VariableImportInitializeData.ScanRatesByName.TryGetValue(name, out var scanRate))
            {
                if (scanRate.Interval != interval)
                {
                    LastParentVariableImportScope.ScanRatesToUpdate[name] = new ValueTuple<ScanRate, int>(scanRate, interval);
                }
                return;
            }

            if (ScanRatesToAdd.ContainsKey(name))
            {
                return;
            }

            if (LastParentVariableImportScope.ScanRatesToAdd.ContainsKey(name))
            {
                return;
            }

            var newScanRate = _propertyObjectFactory.CreatePropertyObject<ScanRate>(ObjectType.ScanRate, name: name);
            newScanRate.UniqueId = Guid.NewGuid();
            newScanRate.Interval = interval;
            LastParentVariableImportScope.ScanRatesToAdd.Add(name, newScanRate);
        }

        /// <summary>
        /// Checks only scan rates that existed before the import; rates queued for addition return
        /// null here.
        /// </summary>
        public ScanRate? TryGetScanRate(string name)
        {
            if (!VariableImportInitializeData.ScanRatesByName.TryGetValue(name, out ScanRate? scanRate))
            {
                return null;
            }
            return scanRate;
        }

        public ImportResult GetImportResult(ImportSummary importSummary)
        {
            // The count argument is fixed at 0 and there is no log file; hasWarnings is true when
            // the summary lists any invalid items.
            return new ImportResult(importSummary, 0, imported: IsImported, hasError: !IsImported, hasWarnings: importSummary.InvalidItems.Count > 0, logFile: null, informationKey: ErrorKey, informationParams: MessageParameters);
        }
    }
}
