/*
 * Two independent restore switches, both false unless set.
 */
namespace Domain.Core.Scripting
{
    public class ScriptBlockRestoreOptions
    {
        public bool AssignNewIds { get; set; }

        public bool RemoveScriptModeErrorBlocks { get; set; }
    }
}
