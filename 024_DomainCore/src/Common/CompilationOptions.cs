/*
 * Holds the target platform and root directory for a compilation; the constructor accepts only
 * "x86" or "x64", in any letter case, and rejects null for either argument.
 */
using System;

namespace Domain.Core.Common
{
    public class CompilationOptions
    {
        public CompilationOptions(string platform, string rootDirectory)
        {
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));

            // The platform keeps the caller's casing, so "X64" passes and is stored as "X64", not
            // "x64".
            if (!platform.Equals(Platforms.X86, StringComparison.OrdinalIgnoreCase) && !platform.Equals(Platforms.X64, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentOutOfRangeException(nameof(platform), "Invalid platform");

            Platform = platform;
            RootDirectory = rootDirectory ?? throw new ArgumentNullException(nameof(rootDirectory));
        }

        public string Platform { get; }

        public string RootDirectory { get; set; }
    }

    public static class Platforms
    {
        public static readonly string X86 = "x86";
        public static readonly string X64 = "x64";
    }
}
