/*
 * Holds one fixed, ordered array of six alarm mode flag names.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class NumericDisplayConstants
    {
        internal static readonly string[] AlarmModeFlags =
        [
            "HiHi", "Hi", "Lo", "LoLo", "Normal", "InputOutOfRange"
        ];
    }
}
