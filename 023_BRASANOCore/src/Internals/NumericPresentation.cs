using System;
using System.Globalization;
using System.Text.RegularExpressions;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.Internals
{
    internal static class NumericPresentation
  {
    private static bool convert_to_interger(double value, VariableType variableType, bool isScientific, ref double outValue)
    {
      if (NumericPresentation.is_over_display_range(value, variableType, isScientific))
        return false;
      value = Math.Floor(value);
      outValue = value;
      return true;
    }

    private static int get_bitlen(int bitlen, NumericDisplayFormat format, VariableType variableType)
    {
      // LReal shown as float is treated as 32-bit, because Utility_toString turns any 64-bit
      // length into "0".
      if (variableType == VariableType.VariableType_LReal && (format == NumericDisplayFormat.NumericDisplayFormat_FloatFixed || format == NumericDisplayFormat.NumericDisplayFormat_Float))
        return 32;
      return bitlen;
    }

    private static bool is_over_display_range(double value, VariableType variableType, bool isScientific)
    {
      return false;
    }

    /// <summary>
    /// Maps the variable type to its bit width. A type not listed keeps width 0, which the radix
    /// branch of Utility_toString prints as "0".
    /// </summary>
    public static string GetConverter(
      double value,
      NumericDisplayFormat format,
      int integerDigits,
      int floatDigits,
      VariableType variableType)
    {
      int nBitLen = 0;
      switch (variableType)
      {
        case VariableType.VariableType_Bit:
          nBitLen = 1;
          break;
        case VariableType.VariableType_SInt:
          nBitLen = 8;
          break;
        case VariableType.VariableType_USInt:
          nBitLen = 8;
          break;
        case VariableType.VariableType_Int:
          nBitLen = 16;
          break;
        case VariableType.VariableType_UInt:
          nBitLen = 16;
          break;
        case VariableType.VariableType_DInt:
          nBitLen = 32;
          break;
        case VariableType.VariableType_UDInt:
          nBitLen = 32;
          break;
        case VariableType.VariableType_LInt:
          nBitLen = 64;
          break;
        case VariableType.VariableType_ULInt:
          nBitLen = 64;
          break;
        case VariableType.VariableType_Real:
          nBitLen = 32;
          break;
        case VariableType.VariableType_LReal:
          nBitLen = 64;
          break;
      }
      return NumericPresentation.Utility_GetConverter(value, format, nBitLen, integerDigits, floatDigits, variableType);
    }

    private static string Utility_GetConverter(
      double value,
      NumericDisplayFormat format,
      int nBitLen,
      int integerDigits,
      int floatDigits,
      VariableType variableType)
    {
      string str = string.Empty;
      bool flag1 = format == NumericDisplayFormat.NumericDisplayFormat_FloatAuto;
      bool flag2 = format == NumericDisplayFormat.NumericDisplayFormat_FloatScientific;
      // Fixed, Auto and Scientific all share the Float branch. flag1 and flag2 keep which of them
      // was asked for.
      if (format == NumericDisplayFormat.NumericDisplayFormat_FloatFixed || format == NumericDisplayFormat.NumericDisplayFormat_FloatAuto || format == NumericDisplayFormat.NumericDisplayFormat_FloatScientific)
        format = NumericDisplayFormat.NumericDisplayFormat_Float;
      switch (format)
      {
        case NumericDisplayFormat.NumericDisplayFormat_BCD:
          double outValue = 0.0;
          if (!NumericPresentation.convert_to_interger(value, variableType, flag2, ref outValue))
            return str;
          // The digits come from hex text, so 0x1A gives "1A", which becomes "1#". Any nibble
          // above 9 shows as "#".
          str = NumericPresentation.Utility_toString(value, NumericPresentation.get_bitlen(nBitLen, format, variableType), NumericDisplayFormat.NumericDisplayFormat_Hex, floatDigits, new bool?(), variableType);
          str = Regex.Replace(str, "(\\D+)", "#");
          break;
        case NumericDisplayFormat.NumericDisplayFormat_Float:
          if (NumericPresentation.is_over_display_range(value, variableType, flag2))
            return str;
          if (flag2 && (variableType == VariableType.VariableType_Real || variableType == VariableType.VariableType_LReal))
          {
            // The text is cut to floatDigits + 16 characters at most.
            int num1 = floatDigits + 16;
            string formatted = flag1 ? value.ToString("e0", (IFormatProvider) CultureInfo.InvariantCulture) : value.ToString("e" + floatDigits.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
            str = formatted.Substring(0, Math.Min(num1, formatted.Length));
            int num2 = str.IndexOf('e');
            if (num2 == -1)
              return str;
            // str1 runs through the 'e' and its sign. str2 holds only the exponent digits.
            string str1 = str.Substring(0, num2 + 2);
            string str2 = str.Substring(num2 + 2);
            // LReal exponents are padded to three digits, so "e+05" becomes "e+005". Real
            // exponents keep at most three.
            if (variableType == VariableType.VariableType_LReal)
            {
              if (str2.Length <= 2)
                str2 = "0" + str2;
            }
            else if (str2.Length >= 3)
              str2 = str2.Substring(0, 3);
            return str1 + str2;
          }
          NumericDisplayFormat format1 = NumericDisplayFormat.NumericDisplayFormat_Float;
          int floatDigits1 = floatDigits;
          if (flag1)
          {
            // In Auto mode integerDigits is the total digit budget, split between the whole part
            // and the fraction in Utility_toString.
            floatDigits1 = integerDigits;
            switch (variableType)
            {
              case VariableType.VariableType_Real:
              case VariableType.VariableType_LReal:
                break;
              default:
                // Integer types have no fraction, so Auto falls back to plain decimal text.
                flag1 = false;
                format1 = NumericDisplayFormat.NumericDisplayFormat_Decimal;
                break;
            }
          }
          return NumericPresentation.Utility_toString(value, NumericPresentation.get_bitlen(nBitLen, format, variableType), format1, floatDigits1, new bool?(flag1), variableType);
        default:
          // A decimal with fraction digits, and any 64-bit or real type in a radix format, returns
          // an empty string.
          if (format == NumericDisplayFormat.NumericDisplayFormat_Decimal && floatDigits > 0)
            break;
          switch (variableType)
          {
            case VariableType.VariableType_LInt:
            case VariableType.VariableType_ULInt:
            case VariableType.VariableType_Real:
            case VariableType.VariableType_LReal:
              break;
            default:
              str = NumericPresentation.Utility_toString(value, nBitLen, format, floatDigits, new bool?(), variableType);
              break;
          }
          break;
      }
      return str;
    }

    private static string Utility_toString(
      double value,
      int nBitLen,
      NumericDisplayFormat format,
      int digit,
      bool? pAuto,
      VariableType variableType)
    {
      // Any 64-bit length gives "0" whatever the format, so callers narrow LReal to 32 first.
      if (nBitLen == 64)
        return "0";
      switch (format)
      {
        case NumericDisplayFormat.NumericDisplayFormat_Decimal:
          return Math.Floor(value).ToString((IFormatProvider) CultureInfo.InvariantCulture);
        case NumericDisplayFormat.NumericDisplayFormat_Float:
          if (!pAuto.HasValue || !pAuto.GetValueOrDefault())
            return value.ToString("f" + digit.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
          // num is the count of characters before the point plus one. For 123.456, "123.456000"
          // gives 4.
          int num = value.ToString("f6", (IFormatProvider) CultureInfo.InvariantCulture).IndexOf('.') + 1;
          if (num == -1 || digit < num)
            digit = 0;
          else if (num > 1)
          {
            // For example, with a budget of 6 and the value 123.4, 3 digits are used, so the
            // result is "123.400". A leading '-' counts in num, so one digit is given back.
            digit -= num - 1;
            if (value < 0.0)
              ++digit;
          }
          return value.ToString("f" + digit.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
        default:
          ulong num1;
          switch (nBitLen)
          {
            case 1:
              // The value is masked to its bit width, so 300 as 8 bits becomes 44 and -1 becomes 255
              // (through long: a negative double cast straight to ulong is 0).
              num1 = (ulong) (long) value & 1UL;
              break;
            case 8:
              num1 = (ulong) (long) value & (ulong) byte.MaxValue;
              break;
            case 16:
              num1 = (ulong) (long) value & (ulong) ushort.MaxValue;
              break;
            case 32:
              num1 = (ulong) (long) value & (ulong) uint.MaxValue;
              break;
            default:
              num1 = 0UL;
              break;
          }
          ulong num2 = num1;
          if (num2 == 0UL)
            return "0";
          // (int)format selects the radix from this table, so only format values 0 to 3 are valid
          // here.
          int[] numArray = new int[4]{ 10, 16, 8, 2 };
          char[] chArray = new char[16]{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
          string str = string.Empty;
          // Digits are prepended from least significant, so 255 in hex builds "F" and then "FF".
          while (num2 > (ulong) ((long) numArray[(int) format] - 1L))
          {
            str = chArray[(int) (num2 % (ulong) (long) numArray[(int) format])].ToString() + str;
            num2 = (ulong) Math.Floor((double) num2 / (double) numArray[(int) format]);
          }
          if (num2 > 0UL)
            str = chArray[(int) num2].ToString() + str;
          return str;
      }
    }
  }
}
