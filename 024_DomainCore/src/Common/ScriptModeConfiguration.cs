/*
 * Process-wide settable switch that reads false until something assigns it.
 */
namespace Domain.Core.Common
{
    public static class ScriptModeConfiguration
    {
        public static bool IsTextScriptMode { get; set; }
    }
}
