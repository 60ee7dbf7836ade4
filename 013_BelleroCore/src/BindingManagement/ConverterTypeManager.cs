namespace Bellero.Core.BindingManagement
{
    /// <summary>
    /// The ids of the converter kinds the binding selector offers, named as their
    /// <see cref="Domain.Core.ConverterManagement.ConverterType"/> members.
    /// </summary>
    public static class ConverterTypeManager
    {
        public const string FormatConverterId = "Format";

        public const string UnitConverterId = "Unit";
    }
}
