/*
 * String names of the proportional scaling modes; Uniform and UniformToFill use the same names as
 * WPF Stretch values.
 */
namespace BRASANO.Core.Contracts
{
    public static class ProportionalModeKey
    {
        public const string None = "None";
        public const string ProportionalStretch = "ProportionalStretch";
        public const string Stretch = "Stretch";
        public const string Uniform = "Uniform";
        public const string UniformToFill = "UniformToFill";
    }
}
