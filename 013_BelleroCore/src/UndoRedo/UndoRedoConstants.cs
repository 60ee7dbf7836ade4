/*
 * Names of the folder and file that hold undo/redo data.
 */
namespace Bellero.Core.UndoRedo
{
    public static class UndoRedoConstants
    {
        public static readonly string UndoRedoDataTempFolder = "UndoRedoData";
        public static readonly string UndoRedoDataTempFileName = "UndoRedoData.dat";
    }
}
