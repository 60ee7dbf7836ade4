/*
 * String constants naming targets, plus an array that groups three of them under
 * TargetNotSupportedForLanguageTextLimitChange.
 */
namespace Domain.Core.Common
{
    public static class TargetConstants
    {
        public const string Aurora = "AURORA";
        public const string Aurora22 = "AURORA22";
        public const string Zenzai = "ZENZAI";
        public const string Puppy = "PUPPY";
        public const string Ipc = "IPC";
        public const string Kabuto = "KABUTO";

        public static readonly string[] TargetNotSupportedForLanguageTextLimitChange =
            {Aurora, Puppy, Aurora22};
    }
}
