namespace Domain.Core.Common
{
    /// <summary>
    /// How an add operation handles a name that is empty or already used.
    /// </summary>
    public enum AddOperationOption
    {
        AssignNewNameIfEmpty,
        AssignNewNameIfConflicted,
        AddAndReplace,
        AddCopy,
        AddDuplicate,
        AddIfFolderContainsName,
        AddOrUpdate,
        AllowNew,
        CopyPaste,
        DoNothing,
        Empty,
        Force,
        ForceAdd,
        ForceAddWithNewIds,
        ForceAssignNewGuid,
        GenerateNewId,
        GenerateNewUniqueId,
        Import,
        Insert,
        LastInList,
        NextGenerationOperation,
        Override,
        Overwrite,
        OverwriteExisting,
        Paste,
        RenameIfExists,
        ThrowErrorIfAlreadyExits,
        WithNewUniqueId
    }
}
