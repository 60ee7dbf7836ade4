using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.CodeGeneration
{
    internal static class VariableValueExtensions
    {
        /// <summary>
        /// The value in the text form the variable database stores for the data type (TIME as
        /// milliseconds, dates in their fixed formats), the form VariableHelper's default initial
        /// values are given in.
        /// </summary>
        internal static string ConvertVariableValueToString(this object value, string dataType)
        {
            return PrimitiveValueConverter.ConvertToString(VariableHelper.GetFormattedDbValue(value, dataType));
        }
    }
}
