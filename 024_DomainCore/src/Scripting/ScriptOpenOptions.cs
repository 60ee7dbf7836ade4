/*
 * Single open option, false unless set by the caller.
 */
namespace Domain.Core.Scripting
{
    public class ScriptOpenOptions
    {
        public bool ForEdit { get; set; }
    }
}
