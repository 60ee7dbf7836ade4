/*
 * Pairs two value collections, new and old, each created with the set and never replaced.
 */
namespace Bellero.Core.TabManagement
{
    public class UndoRedoValueSet
    {
        public UndoRedoValueCollection NewValues { get; } = new UndoRedoValueCollection();

        public UndoRedoValueCollection OldValues { get; } = new UndoRedoValueCollection();
    }
}
