/*
 * Script availability levels fixed at 0 (All), 1 and 2.
 */
namespace Domain.Core.Scripting
{
    public enum ScriptAvailability
    {
        All = 0,
        LocalOnly = 1,
        Disable = 2
    }
}
