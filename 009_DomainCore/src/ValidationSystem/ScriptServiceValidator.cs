/*
 * Finds the script blocks that need validation in every screen, every content item and the global
 * script scope, then either lists them as change entries for per-object validation or passes their
 * parent sections to a text-script validator. GetAllScreenIds supplies the scope ids.
 * EnumerateBlocksToValidateAsync loads the sections of each scope and keeps blocks by their block
 * type and script type name. The text-script mode flag picks the path: in that mode ValidateAsync
 * validates whole sections and GetObjectInfoToValidateAsync lists nothing; otherwise the base
 * validation runs on the listed blocks. No count checks are declared.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem;

internal class ScriptServiceValidator(IValidationContext validationContext) : BaseServiceValidator(validationContext)
{
    public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICollection<CountValidationInfo>>(Array.Empty<CountValidationInfo>());
    }

    public override Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default)
    {
        if (!ScriptModeConfiguration.IsTextScriptMode)
        {
            // 通常のスクリプトオブジェクト検証
            return base.ValidateAsync(cancellationToken);
        }

        // テキストスクリプト：セクション単位で一括検証
        return ValidateTextScriptAsync(cancellationToken);
    }

    /// <summary>
    /// Collects the sections that hold at least one qualifying block and validates them in one
    /// call. The collection this method returns is empty on every path, so any findings are left to
    /// ITextScriptValidator.
    /// </summary>
    private async Task<ICollection<ValidationModel>> ValidateTextScriptAsync(CancellationToken cancellationToken)
    {
        var screenIds = GetAllScreenIds();
        var sectionIndicesToValidate = new SectionIndices();

        foreach (var screenId in screenIds)
        {
            await foreach (var block in EnumerateBlocksToValidateAsync(screenId, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Only the parent section's index is recorded, keyed by scope id, so the whole
                // section is validated and not only the block.
                sectionIndicesToValidate.AddSectionIndex(screenId, block.GetParentSection().Index);
            }
        }

        // If no block qualified, the text-script validator is never resolved.
        if (sectionIndicesToValidate.Count == 0)
        {
            return Array.Empty<ValidationModel>();
        }

        await this.ValidationContext.ServiceFactory.GetService<ITextScriptValidator>()
            .ValidateSectionsAsync(sectionIndicesToValidate, this.ValidationContext.StoreInfo, cancellationToken).ConfigureAwait(false);
        return Array.Empty<ValidationModel>();
    }

    public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
    {
        // In text-script mode, blocks are validated by section in ValidateAsync, so no per-block
        // entries are listed here.
        if (ScriptModeConfiguration.IsTextScriptMode)
        {
            return Array.Empty<ChangeInfoCollection>();
        }

        var screenIds = GetAllScreenIds();
        var allChangeInfoToValidate = new List<ChangeInfoCollection>();

        foreach (var screenId in screenIds)
        {
            // One collection per scope, tagged with that scope's id, keeps the entries grouped by
            // screen.
            var changeInfoCollection = new ChangeInfoCollection(this.ValidationContext.StoreInfo, screenId);

            await foreach (var scriptBlock in EnumerateBlocksToValidateAsync(screenId, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each qualifying block is listed as an Update of a Block object, with its
                // subtype, unique id, display name and owning scope id.
                changeInfoCollection.Add(ChangeType.Update, new ChangeInfo(ObjectType.Block, scriptBlock.SubType, scriptBlock.UniqueId, scriptBlock.GetDisplayName(), screenId));
            }

            // Scopes without qualifying blocks are dropped: with three screens where only one has
            // matches, the result holds one collection.
            if (changeInfoCollection.Count > 0)
            {
                allChangeInfoToValidate.Add(changeInfoCollection);
            }
        }

        return allChangeInfoToValidate;
    }

    /// <summary>
    /// Lazy iterator that yields all screen ids, then all content ids, and the global script id
    /// last. The screen design service is resolved only when enumeration starts.
    /// </summary>
    private IEnumerable<Guid> GetAllScreenIds()
    {
        var screenDesignService = ValidationContext.ServiceFactory.GetService<IScreenDesignService>(ValidationContext.StoreInfo);

        foreach (var screenInfo in screenDesignService.GetAllScreenInfo())
        {
            yield return screenInfo.UniqueId;
        }

        foreach (var contentInfo in screenDesignService.GetAllContentInfo())
        {
            yield return contentInfo.UniqueId;
        }

        yield return ScriptBlockHelper.GlobalScriptId;
    }

    private async IAsyncEnumerable<ScriptBlock> EnumerateBlocksToValidateAsync(Guid screenId, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Fails at once when the factory gives no script service for the scope.
        var scriptService = this.ValidationContext.ServiceFactory.GetService<IScriptService>(this.ValidationContext.StoreInfo, screenId)
            ?? throw new InvalidOperationException("ScriptService is not initialized");
        var sectionCollection = await scriptService.GetSectionsAsync(cancellationToken).ConfigureAwait(false);

        foreach (var block in sectionCollection.EnumerateBlocks())
        {
            switch (block.ScriptObjectType)
            {
                // Awake blocks qualify only for the three script type names listed.
                case ScriptBlockType.Awake:
                    if (block.ScriptTypeName is "MouseOver" or "MouseRightClick" or "LowSpace")
                    {
                        yield return block;
                    }
                    break;
                case ScriptBlockType.Trigger:
                    // Trigger blocks qualify only when they are connected to a trigger with an
                    // operation and their name is one of the four listed. The `or` pattern binds
                    // before `&&`, so both conditions must hold. Blocks of any other type are
                    // never yielded.
                    if (block.IsConnectedToTriggerWithOperation
                        && block.ScriptTypeName is "PerformLocalStorageOperation" or "PerformFileOperation" or "PerformExternalDeviceOperation" or "Talviza")
                    {
                        yield return block;
                    }
                    break;
            }
        }
    }
}
