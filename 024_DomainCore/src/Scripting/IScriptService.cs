/*
 * Edits the script of one screen as indexed sections of blocks. It reads sections and blocks,
 * adds, deletes, moves and patches them, connects and disconnects blocks, and saves, backs up or
 * restores the whole script. Block changes return a ChangeInfoCollection and section calls work by
 * int index. Text-mode support covers serializing to a string, adding or updating text sections,
 * and checks before switching between text and block mode.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Scripting
{
    public interface IScriptService
    {
        Task<IScriptSectionCollection> GetSectionsAsync(CancellationToken cancellationToken = default);

        Task<IScriptSectionCollection> GetSectionsAsync(ScriptOpenOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads a single section by int index, while GetByIdAsync and GetByIdsAsync find blocks by
        /// Guid instead.
        /// </summary>
        Task<IScriptSection> GetSectionAsync(int sectionIndex, CancellationToken cancellationToken = default);

        Task<ScriptBlock> GetByIdAsync(Guid blockId, CancellationToken cancellationToken = default);

        Task<IList<ScriptBlock>> GetByIdsAsync(ICollection<Guid> ids, CancellationToken cancellationToken = default);

        /// <summary>
        /// Adding a section yields an int, while block additions yield a ChangeInfoCollection.
        /// </summary>
        Task<int> AddSectionAsync(BlockAddOptions options = null,
            CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> AddAsync(ScriptBlock scriptBlock, BlockAddOptions options = null,
            CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> AddRangeAsync(ICollection<ScriptBlock> scriptBlocks,
            BlockAddOptions options = null, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> DeleteAsync(ICollection<Guid> idsToDelete,
            CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> ApplyPatchAsync(IPatch<ScriptBlock> patch,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Moves the given blocks into the section at targetSectionIndex and returns no change set.
        /// </summary>
        Task MoveAsync(ICollection<Guid> ids, int targetSectionIndex, CancellationToken cancellationToken = default);

        /// <summary>
        /// Moves section to provided location.
        /// </summary>
        Task MoveSectionAsync(int sourceIndex, int targetIndex, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes several section indexes at once and reports the outcome as a bool.
        /// </summary>
        Task<bool> DeleteSectionAsync(ICollection<int> sectionIndexes,
            CancellationToken cancellationToken = default);

        Task SaveAsync(ScriptSaveOptions options = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Makes the service dirty and publishes changes to other services
        /// </summary>
        Task MarkDirtyAndPublishChangesAsync();

        /// <summary>
        /// Synchronous, unlike most members, and returns a list of copies of the given blocks.
        /// </summary>
        IList<ScriptBlock> CreateCopy(IList<ScriptBlock> blocks);

        /// <summary>
        /// BackupAsync writes to a file path. RestoreAsync and RestoreSectionsAsync read a file
        /// path, with block or section restore options respectively.
        /// </summary>
        Task BackupAsync(string filePath, CancellationToken cancellationToken = default);

        Task RestoreAsync(string filePath, ScriptBlockRestoreOptions options,
            CancellationToken cancellationToken = default);

        Task RestoreSectionsAsync(string filePath, SectionRestoreOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same arguments as ConnectAsync, so a caller can check a connection before
        /// making it.
        /// </summary>
        Task<bool> CanConnectAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData,
            CancellationToken cancellationToken = default);

        Task<bool> ConnectAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Names the source block, a point index and a part name rather than the second block.
        /// </summary>
        Task DisconnectAsync(ScriptBlock source, int pointIndex, string partName,
            CancellationToken cancellationToken = default);

        IList<ScriptBlockIntelliSenseItem> GetConnectableTypes(ScriptBlockCompletionRequest completionRequest);

        Task<ScriptBlock> GetScriptObjectPropertyValueAsync(ScriptBlock source, string propertyName,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Internal to the assembly, so callers outside it cannot trigger section validation
        /// through this interface.
        /// </summary>
        internal Task ValidateSectionsAsync(ICollection<IScriptSection> sectionsToValidate,
            IValidationContext validationContext);

        Task<string> GetSerializeAsStringAsync(ScriptSectionAdditionalData scriptSectionAdditionalData = null);

        Task<ChangeInfoCollection> AddOrUpdateTextScriptSectionsAsync(
            AddOrUpdateTextScriptSectionsInfo sectionsInfo);

        Task RemoveExtraInfoFromSectionsAsync(Guid[] blockIds, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Both mode checks answer asynchronously with a bool.
        /// </summary>
        Task<bool> CanSwitchToTextModeAsync(CancellationToken cancellationToken = default);

        Task<bool> CanSwitchToBlockModeAsync(CancellationToken cancellationToken = default);

        Task<bool> RemoveOrphanBlocksAsync(CancellationToken cancellationToken = default);

        Task UpdateTextScriptsAsync(IList<UpdateTextScriptInfo> updateTextScriptsInfo, CancellationToken cancellationToken = default);
    }
}
