/*
 * Single-choice copy modes numbered 0 to 8; an unset value equals Default (0).
 */
namespace Domain.Core.PropertySystem
{
    public enum PropertyCopyOption
    {
        Default,
        CopyFromLast,
        CopyFromDefinition,
        CopyFromFirst,
        CopyName,
        CreateNew,
        Defaults,
        KeepPropertyId,
        RemoveMissingProperties
    }
}
