/*
 * Immutable pair of flags that says how an identifier is handled when something is copied.
 */
namespace Domain.Core.PropertySystem
{
    public readonly struct CopyOptions
    {
        public bool AssignNewId { get; }

        public bool RetainCurrentId { get; }

        public CopyOptions(bool assignNewId, bool retainCurrentId = false)
        {
            AssignNewId = assignNewId;
            // Retaining is only possible when no new Id is assigned, so (true, true) gives
            // RetainCurrentId false.
            RetainCurrentId = !assignNewId & retainCurrentId;
        }
    }   
}
