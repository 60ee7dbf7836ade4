namespace Domain.Core.Common
{
    /// <summary>
    /// How an add operation handles a name that is empty or already used.
    /// </summary>
    public enum AddOperationOption
    {
        AssignNewNameIfEmpty,
        AssignNewNameIfConflicted
    }
}
