using JaldeMex.SymbolSharing;
using System;
using System.Linq;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Finds the sub symbol that stands for a member of a symbol.
    /// </summary>
    internal static class SymbolAddressHelper
    {
        /// <summary>
        ///  Constant for Dot Operator
        /// </summary>
        private const char DotSeparator = '.';

        /// <summary>
        ///  Constant for Opening Square Bracket
        /// </summary>
        private const char OpeningSquareBracket = '[';

        /// <summary>
        /// Descends the sub symbols along a member name such as "stSt.sBool" or "stSt.arrSt[0].sBool"
        /// (the first segment is the symbol's own name). An array stops the walk at the array sub
        /// symbol, whose element index the caller reads from the name. If no step matches, it
        /// returns the last symbol it reached.
        /// </summary>
        /// <param name="symbol">The symbol or sub symbol to start from.</param>
        /// <param name="childName">Full name of the member.</param>
        /// <returns>The sub symbol reached.</returns>
        public static SymbolBase GetSubSymbolBase(SymbolBase symbol, string childName)
        {
            SymbolBase result;
            if (symbol.AttachedType is NamedBasicDataType)
            {
                result = symbol.SubSymbols?.GetByName(symbol.Name);
            }
            else if (symbol.AttachedType is ArrayDataType)
            {
                result = symbol.SubSymbols?.GetByName(childName.Split(DotSeparator).LastOrDefault());
            }
            else
            {
                string[] names = childName.Split(DotSeparator);
                string name = childName;
                if (names.Length > 1)
                {
                    // The next member name, without its element index; the name then continues
                    // from that member.
                    name = names[1].Split(OpeningSquareBracket).First();
                    string removeName = names[0] + DotSeparator;
                    int removeIndex = childName.IndexOf(removeName, StringComparison.CurrentCulture);
                    childName = removeIndex < 0 ? childName : childName.Remove(removeIndex, removeName.Length);
                }

                result = symbol.SubSymbols?.GetByName(name);
            }

            if (result == null)
            {
                return symbol;
            }

            return result.SubSymbols != null ? GetSubSymbolBase(result, childName) : result;
        }
    }
}
