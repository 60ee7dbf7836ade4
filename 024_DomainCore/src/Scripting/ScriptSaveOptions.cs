/*
 * Single save option, false unless set by the caller.
 */
namespace Domain.Core.Scripting
{
    public class ScriptSaveOptions
    {
        public bool EndEdit { get; set; }
    }
}
