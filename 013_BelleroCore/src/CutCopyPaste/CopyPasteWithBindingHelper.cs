/*
 * Works out what a paste must create for global variables, local variables and variable folders,
 * and rewrites bindings to match. Each Get method reads the copied objects from the serialized
 * data at a path, asks the matching service for existing objects with the same names, and returns
 * an info object with the objects to create and their names. GetVariableFolderToCreate also
 * renames copied symbol folders that clash and maps other clashing folders to the existing ones.
 * UpdateFolderAndVariableToCreate moves copied variables into new or existing folders, and
 * UpdateBindings rewrites binding texts whose first segment is a key in an old-to-new folder name
 * map. CreateManifoldBackupData builds backup data for objects referenced by bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Domain.Core.VariableManagement;

namespace Bellero.Core.CutCopyPaste
{
    public static class CopyPasteWithBindingHelper
    {
        /// <summary>
        /// Return the local variables to be created.
        /// </summary>
        public static async Task<LocalVariableCopyPasteInfo> GetLocalVariableToCreate([NotNull] string path,
            [NotNull] IPropertyObjectSerializer propertyObjectSerializer,
            [NotNull] ILocalVariableService localVariableService,
            CancellationToken cancellationToken)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (propertyObjectSerializer == null) throw new ArgumentNullException(nameof(propertyObjectSerializer));
            if (localVariableService == null) throw new ArgumentNullException(nameof(localVariableService));

            // Names are stored with the "$Local." prefix, so both the filter below and the
            // returned Names use prefixed names.
            var copiedLocalVariableNames = new List<string>();
            var localVariables = new List<LocalVariable>();
            await propertyObjectSerializer.DeserializeAllNonBlockingAsync<LocalVariable>(path)
                .ForEachAsync(lv =>
            {
                // Child entries and arrays are skipped, so only top-level non-array local
                // variables are pasted.
                if (lv.ParentId != null || lv.IsArray)
                    return;

                copiedLocalVariableNames.Add($"$Local.{lv.Name}");

                // A fresh id keeps the pasted copy from reusing the source object's id.
                lv.UniqueId = Guid.NewGuid();
                localVariables.Add(lv);
            }, cancellationToken: cancellationToken).ConfigureAwait(true);

            var existingLocalVariableNames = new List<string>();
            var existingLocalVariables = new List<LocalVariable>();
            await localVariableService.GetByFilterAsync<LocalVariable>(lv => copiedLocalVariableNames.Contains($"$Local.{lv.Name}"),
                cancellationToken: cancellationToken).ForEachAsync(lv =>
            {
                existingLocalVariableNames.Add($"$Local.{lv.Name}");
                existingLocalVariables.Add(lv);
            },cancellationToken: cancellationToken).ConfigureAwait(true);

            var rlt = new LocalVariableCopyPasteInfo();
            // Copied local variables that LocalVariableNameComparer matches to an existing one are
            // dropped. Example: copied A and B with only A existing gives LocalVariables [B] and
            // Names ["$Local.B"].
            rlt.LocalVariables.AddRange(localVariables.Except(existingLocalVariables, new LocalVariableNameComparer()).ToList());
            // Except also removes duplicate names, and the comparer is case-sensitive, so
            // "$Local.a" does not remove "$Local.A".
            rlt.Names.AddRange(copiedLocalVariableNames.Except(existingLocalVariableNames, StringComparer.Create(CultureInfo.InvariantCulture, false)));
            return rlt;
        }

        
        /// <summary>
        /// Return the variables to be created.
        /// </summary>
        public static async Task<VariableCopyPasteInfo> GetVariableToCreate([NotNull] string path,
            [NotNull] IPropertyObjectSerializer propertyObjectSerializer,
            [NotNull] IVariableService variableService,
            CancellationToken cancellationToken)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (propertyObjectSerializer == null) throw new ArgumentNullException(nameof(propertyObjectSerializer));
            if (variableService == null) throw new ArgumentNullException(nameof(variableService));

            var copiedVariableNames = new List<string>();
            var globalVariables = new List<Variable>();
            var variablesWithFolder = new List<Variable>();
            await propertyObjectSerializer.DeserializeAllNonBlockingAsync<Variable>(path)
                .ForEachAsync(
                    v =>
                    {
                        // Children, arrays and UDT structures or arrays are not pasted as separate
                        // variables.
                        if (v.ParentId != null || v.IsArray || v.IsUdtStructure || v.IsUdtArray)
                            return;

                        v.UniqueId = Guid.NewGuid();

                        // Variables inside a folder are never checked for name clashes; they pass
                        // through unchanged as VariablesWithFolder.
                        if (v.FolderId.HasValue)
                            variablesWithFolder.Add(v);
                        else
                        {
                            globalVariables.Add(v);
                            copiedVariableNames.Add(v.Name);
                        }
                    }, cancellationToken: cancellationToken).ConfigureAwait(true);

            var exitingVariableNames = new List<string>();
            var exitingVariables = new List<Variable>();
            await variableService.GetByFilterAsync<Variable>(v => copiedVariableNames != null && copiedVariableNames.Contains(v.Name),
                cancellationToken: cancellationToken).ForEachAsync(v =>
            {
                // An existing variable X in folder F is recorded as "F.X", so it does not remove
                // the plain name "X" from the returned names.
                exitingVariableNames.Add(v.FolderId==null? v.Name: $"{v.FolderName}.{v.Name}");
                exitingVariables.Add(v);
            }, cancellationToken: cancellationToken).ConfigureAwait(true);

            return new VariableCopyPasteInfo(globalVariables.Except(exitingVariables, new VariableNameComparer()),
                variablesWithFolder, copiedVariableNames.Except(exitingVariableNames, StringComparer.Create(CultureInfo.InvariantCulture, false)));
        }


        /// <summary>
        /// Return the folders to be created.
        /// </summary>
        public static async Task<FolderCopyPasteInfo> GetVariableFolderToCreate(string path,
            [NotNull] IPropertyObjectSerializer propertyObjectSerializer,
            [NotNull] IVariableService variableService,
            CancellationToken cancellationToken)
        {
            if (propertyObjectSerializer == null) throw new ArgumentNullException(nameof(propertyObjectSerializer));
            if (variableService == null) throw new ArgumentNullException(nameof(variableService));

            // The set removes duplicate names before they are used as the query filter.
            var copiedFolderNames = new HashSet<string>();
            var copiedFolders = new List<VariableFolder>();
            await propertyObjectSerializer.DeserializeAllNonBlockingAsync<VariableFolder>(path).ForEachAsync(
                    folder =>
                    {
                        copiedFolderNames.Add(folder.Name);
                        copiedFolders.Add(folder);
                    }, cancellationToken: cancellationToken)
                .ConfigureAwait(true);

            var rlt = new FolderCopyPasteInfo();

            var existingFolders = new List<VariableFolder>();
            // Every existing folder full name seeds the generator, so a new name never equals one
            // of them.
            var fullNames = await variableService
                .GetByFilterAsync<VariableFolder>(cancellationToken: cancellationToken).Select(v => v.FullName, cancellationToken).ToHashSetAsync(cancellationToken);
            var generator = new UniqueNameGenerator();
            generator.SetUsedNames(fullNames);

            await variableService.GetByFilterAsync<VariableFolder>(v => copiedFolderNames.Contains(v.Name), GetOptions.Backup(),
                cancellationToken: cancellationToken).ForEachAsync(v =>
            {
                // An existing folder that matches by name but not by full name is not a copied
                // folder and is left alone.
                if (copiedFolders.All(g => g.FullName != v.FullName))
                    return;

                // A clashing symbol folder is not reused: the copied folder gets a new unique full
                // name and the old-to-new pair is recorded for rewriting bindings.
                if (v.IsSymbol)
                {
                    var name = generator.GetNextName(v.FullName);

                    // First() throws if no copied folder has this full name. Folders with the same
                    // name but a different full name were skipped above.
                    copiedFolders.First(g => g.FullName == v.FullName).SetFullName(name);
                    rlt.RenamedFolderNames.Add(v.FullName, name);
                }
                else
                {
                    // A clashing non-symbol folder is reused: the copied folder's id maps to the
                    // existing folder, which is also listed so it is left out of the folders to
                    // create.
                    rlt.ExistingFolderMapping[copiedFolders.First(g => g.FullName == v.FullName).UniqueId] = v;
                    existingFolders.Add(v);
                }
            }, cancellationToken: cancellationToken).ConfigureAwait(true);

            // Renamed symbol folders stay in the result because they were never added to
            // existingFolders.
            rlt.NewFoldersToCreate.AddRange(copiedFolders.Except(existingFolders, new VariableFolderNameComparer()).ToList());

            return rlt;
        }

        /// <summary>
        /// Return the backup data of the variables, local variables and folders referenced by the bindings.
        /// </summary>
        public static async Task<List<BackupData>> CreateManifoldBackupData(BackupData bkpData,
             [CanBeNull] IList<BindingValue> localBindings, IList<BindingValue> globalBindings,
            [NotNull] IVariableService variableService,
            [CanBeNull] ILocalVariableService localVariableService,
            CancellationToken cancellationToken)
        {
            if (variableService == null) throw new ArgumentNullException(nameof(variableService));
            var rlt = new List<BackupData>();

            // Local variables are backed up only when both the local bindings and the local
            // service are given.
            if (localVariableService != null && localBindings != null)
            {
                // The HasValue filter means the Guid.Empty fallback is never used; ids referenced
                // by more than one binding stay duplicated.
                var localVariableIds = localBindings.SelectMany(s => s.BindingSources)
                    .Where(b => b.ObjectType == ObjectType.LocalVariable && b.ObjectId.HasValue).Select(s => s.ObjectId ?? Guid.Empty)
                    .ToList();

                if (localVariableIds.Any())
                {
                    rlt.Add(new CommonBackupData<LocalVariable>(localVariableService, localVariableIds.ToList())
                    {
                        ObjectType = ObjectType.LocalVariable
                    });
                }
            }

            var globalVariableIds = globalBindings.SelectMany(s => s.BindingSources)
                .Where(b => b.ObjectType == ObjectType.Variable && b.ObjectId.HasValue).Select(s => s.ObjectId ?? Guid.Empty).ToList();
            // With no global references the result may still hold the local backup.
            if (!globalVariableIds.Any()) return rlt;

            var folderIds = new List<Guid>();
            var symbolVariableIds = new HashSet<Guid>();
            await variableService.GetByIdsAsync<Variable>(globalVariableIds, cancellationToken: cancellationToken).ForEachAsync(variable =>
                {
                    // Symbol variables are dropped from the variable backup and their folders are
                    // not collected.
                    if (variable.IsSymbolVariable)
                    {
                        symbolVariableIds.Add(variable.UniqueId);
                    }
                    else if (variable.FolderId != null && variable.FolderId != Guid.Empty)
                    {
                        // Only real folder ids are kept, so variables with a null or empty
                        // FolderId add no folder backup.
                        folderIds.Add(variable.FolderId.Value);
                    }
                }, cancellationToken: cancellationToken)
                .ConfigureAwait(true);

            globalVariableIds.RemoveAll(symbolVariableIds.Contains);

            if (folderIds.Any())
            {
                // Folders are backed up with their additional data but without their children.
                rlt.Add(new CommonBackupData<VariableFolder>(variableService, folderIds,new GetOptions{IncludeAdditionalData = true,IncludeChildren = false})
                {
                    ObjectType = ObjectType.VariableFolder
                });
            }

            // The variable backup is added even when every id was a symbol variable, leaving an
            // empty id list.
            rlt.Add(new CommonBackupData<Variable>(variableService, globalVariableIds)
            {
                ObjectType = ObjectType.Variable
            });

            return rlt;
        }


        /// <summary>
        /// Refresh information contained in folders and variables to be copied.
        /// </summary>
        public static FolderPostMappingInfo UpdateFolderAndVariableToCreate(IList<Variable> globalVariables, IList<VariableFolder> folders,
            Dictionary<Guid, VariableFolder> existingFolderMapping)
        {
            var globalVariableAppended = new List<Variable>();
            var names = new List<string>();

            // Either list being null gives an empty result.
            if (folders == null || globalVariables == null)
                return new FolderPostMappingInfo();

            // Each folder to be created takes the copied variables whose FolderId is its id as
            // children, and both are reset to empty ids so they are created fresh.
            foreach (var folder in folders)
            {
                //Get list of variables to be associated to the first set of folders.
               var varsToBeAppended = globalVariables.Where(v => v.FolderId == folder.UniqueId).ToList();
                varsToBeAppended.ForEach(v =>
                {
                    v.UniqueId = Guid.Empty;
                    // FolderId is cleared so these variables no longer match any folder id in the
                    // mapping loop below.
                    v.FolderId = null;
                    // Names have the form "Folder.Variable".
                    names.Add(folder.Name + "." + v.Name);
                });

                // The id is cleared only after the match above; clearing it first would match no
                // variables by the original id.
                folder.UniqueId = Guid.Empty;//The creation assumption must be imposed here.
                folder.Children.AddRange(varsToBeAppended);
            }

            // A null mapping also returns an empty result, discarding the names gathered for new
            // folders.
            if (existingFolderMapping == null)
                return new FolderPostMappingInfo();

            // Each key is a copied folder id and each value the existing folder it maps to. Copied
            // variables of that folder whose name is not already a child are moved to the existing
            // folder. Example: existing folder E holds X and copied variables X and Y point to the
            // mapped id, so only Y is appended, with FolderId set to E's id and name "E.Y".
            foreach (var mapping in existingFolderMapping)
            {
                var varsToBeAppended = globalVariables.Where(v =>
                    v.FolderId == mapping.Key &&
                    !mapping.Value.Children.ContainsKey(v.Name)).ToList();

                varsToBeAppended.ForEach(v =>
                {
                    v.UniqueId = Guid.Empty;
                    v.FolderId = mapping.Value.UniqueId;
                    if (!mapping.Value.Children.ContainsKey(v.Name)) names.Add(mapping.Value.Name + "." + v.Name);
                });

                if (varsToBeAppended.Any())
                    globalVariableAppended.AddRange(varsToBeAppended);
            }

            return new FolderPostMappingInfo(globalVariableAppended, names);
        }

        /// <summary>
        /// Update bindings. In particular, the values of the folder properties.
        /// </summary>
        public static void UpdateBindings(Dictionary<string,string> folderInfoRenamedFolderNames, IEnumerable<PropertyObject> propertyObjects)
        {
            foreach (var obj in propertyObjects)
            {
                // Only bound properties whose binding text starts with a renamed folder name are
                // kept; the tuple pairs each property with that first segment.
                var bindingyProps = obj.EnumerateAllBoundProperties().Select(prop =>
                    Tuple.Create(prop, PropertyObjectExtensions.SplitObjectNames(prop.Item2.BindingText)[0]))
                    .Where(a => folderInfoRenamedFolderNames.ContainsKey(a.Item2))
                    .Select(a => Tuple.Create(a.Item1, a.Item2));

                foreach (var t in bindingyProps)
                    t.Item1.Item2.BindingText =  ReplaceFirstPart(t.Item1.Item2.BindingText, folderInfoRenamedFolderNames[t.Item2]);
            }
        }

        /// <summary>
        /// Splits the name into segments, replaces the first one and joins them again. For example,
        /// segments [OldF, Var] become [NewF, Var] before they are combined.
        /// </summary>
        private static string ReplaceFirstPart(string currentFullName, string changedObjectName)
        {
            var parts = PropertyObjectExtensions.SplitObjectNames(currentFullName);
            parts[0] = changedObjectName;
            return PropertyObjectExtensions.CombineObjectNames(parts);
        }
    }
}
