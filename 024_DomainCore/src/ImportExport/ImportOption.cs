/*
 * Import options as flags. ReplaceExisting is zero, so HasFlag(ReplaceExisting) returns true for
 * every value.
 */
using System;
using Domain.Core.Common;
namespace Domain.Core.ImportExport;

[Flags]
public enum ImportOption
{
    ReplaceExisting = 0,
    AddToExisting = 1,
    Create = 2,
    MergeImport = 4,
    PreserveUniqueIDsInSystem = 8,
    RemoveObjectReferencesAndGenerateNewIds = 16,
    ReplaceImport = 32
}
