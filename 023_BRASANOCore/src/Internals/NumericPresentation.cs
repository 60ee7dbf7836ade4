/*
 * Turns a numeric value into display text for a given display format and variable type.
 * GetConverter maps the variable type to a bit width and passes it to Utility_GetConverter. That
 * method sorts the request into a BCD, floating-point or integer-radix path, and Utility_toString
 * produces the actual characters. Integer formats mask the value to the type's bit width, then
 * convert it to base 10, 16, 8 or 2 by repeated division. Several combinations, including 64-bit
 * widths and Decimal with fraction digits, yield "0" or an empty string instead of formatted
 * digits.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.Internals
{
    internal static class NumericPresentation
  {
    /// <summary>
    /// Floors the value, so 2.9 becomes 2 and -2.5 becomes -3. It returns false only when
    /// is_over_display_range rejects the value.
    /// </summary>
    private static bool convert_to_interger(double value, VariableType variableType, bool isScientific, ref double outValue)
    {
      if (NumericPresentation.is_over_display_range(value, variableType, isScientific))
        return false;
      value = Math.Floor(value);
      outValue = value;
      return true;
    }

    /// <summary>
    /// For LReal shown as Float or FloatFixed, this reports 32 bits instead of 64. That keeps the
    /// Float path clear of Utility_toString's shortcut, which returns "0" for any 64-bit width; all
    /// other cases keep the given width.
    /// </summary>
    private static int get_bitlen(int bitlen, NumericDisplayFormat format, VariableType variableType)
    {
      if (variableType == VariableType.VariableType_LReal && (format == NumericDisplayFormat.NumericDisplayFormat_FloatFixed || format == NumericDisplayFormat.NumericDisplayFormat_Float))
        return 32;
      return bitlen;
    }

    private static bool is_over_display_range(double value, VariableType variableType, bool isScientific)
    {
      return false;
    }

    /// <summary>
    /// Types not listed in the switch leave nBitLen at 0, and the integer radix path then prints
    /// "0".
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
      string text = string.Empty;
      bool isAuto = format == NumericDisplayFormat.NumericDisplayFormat_FloatAuto;
      bool isScientific = format == NumericDisplayFormat.NumericDisplayFormat_FloatScientific;
      // Fixed, Auto and Scientific all share the Float branch. isAuto and isScientific keep which of them
      // was asked for.
      if (format == NumericDisplayFormat.NumericDisplayFormat_FloatFixed || format == NumericDisplayFormat.NumericDisplayFormat_FloatAuto || format == NumericDisplayFormat.NumericDisplayFormat_FloatScientific)
        format = NumericDisplayFormat.NumericDisplayFormat_Float;
      switch (format)
      {
        case NumericDisplayFormat.NumericDisplayFormat_BCD:
          double outValue = 0.0;
          if (!NumericPresentation.convert_to_interger(value, variableType, isScientific, ref outValue))
            return text;
          // The value is first written in hex at its bit width. Because format is BCD here,
          // get_bitlen keeps the width unchanged, so 64-bit types come back as "0".
          text = NumericPresentation.Utility_toString(value, NumericPresentation.get_bitlen(nBitLen, format, variableType), NumericDisplayFormat.NumericDisplayFormat_Hex, floatDigits, new bool?(), variableType);
          // Each run of non-digit characters becomes one "#". For example, 26 is "1A" and gives
          // "1#", and 171 is "AB" and gives "#".
          text = Regex.Replace(text, "(\\D+)", "#");
          break;
        case NumericDisplayFormat.NumericDisplayFormat_Float:
          if (NumericPresentation.is_over_display_range(value, variableType, isScientific))
            return text;
          // Scientific form applies only to Real and LReal. Other types fall through to the fixed
          // formatting below, with floatDigits decimals.
          if (isScientific && (variableType == VariableType.VariableType_Real || variableType == VariableType.VariableType_LReal))
          {
            // The "e" format gives a sign, one digit, a point, floatDigits digits, "e", a sign and
            // three exponent digits. That is shorter than floatDigits + 16, so the cut leaves
            // ordinary output whole.
            int maxLength = floatDigits + 16;
            string formatted = isAuto ? value.ToString("e0", (IFormatProvider) CultureInfo.InvariantCulture) : value.ToString("e" + floatDigits.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
            text = formatted.Substring(0, Math.Min(maxLength, formatted.Length));
            int exponentIndex = text.IndexOf('e');
            // NaN and infinity have no "e" in their invariant text, so they are returned
            // unchanged.
            if (exponentIndex == -1)
              return text;
            // head runs through the 'e' and its sign. exponentDigits holds only the exponent digits.
            string head = text.Substring(0, exponentIndex + 2);
            string exponentDigits = text.Substring(exponentIndex + 2);
            // With .NET's three-digit exponent, 12345 with floatDigits 2 gives "1.23e+004", so
            // head is "1.23e+" and exponentDigits is "004". LReal pads a one- or two-digit
            // exponent to three digits, and Real keeps at most the first three.
            if (variableType == VariableType.VariableType_LReal)
            {
              if (exponentDigits.Length <= 2)
                exponentDigits = "0" + exponentDigits;
            }
            else if (exponentDigits.Length >= 3)
              exponentDigits = exponentDigits.Substring(0, 3);
            return head + exponentDigits;
          }
          NumericDisplayFormat displayFormat = NumericDisplayFormat.NumericDisplayFormat_Float;
          int digits = floatDigits;
          // Auto uses integerDigits as a total digit budget. Real and LReal go to
          // Utility_toString's auto rule. Other types switch to Decimal and print the floored
          // value, so 12.7 prints as "12".
          if (isAuto)
          {
            digits = integerDigits;
            switch (variableType)
            {
              case VariableType.VariableType_Real:
              case VariableType.VariableType_LReal:
                break;
              default:
                isAuto = false;
                displayFormat = NumericDisplayFormat.NumericDisplayFormat_Decimal;
                break;
            }
          }
          // LInt and ULInt still have nBitLen 64 here, so they print "0". LReal was cut to 32 bits
          // by get_bitlen.
          return NumericPresentation.Utility_toString(value, NumericPresentation.get_bitlen(nBitLen, format, variableType), displayFormat, digits, new bool?(isAuto), variableType);
        default:
          // Decimal with floatDigits above 0 returns an empty string. So do LInt, ULInt, Real and
          // LReal in every format that reaches this branch, so integer text comes only from the
          // remaining types.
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
              text = NumericPresentation.Utility_toString(value, nBitLen, format, floatDigits, new bool?(), variableType);
              break;
          }
          break;
      }
      return text;
    }

    private static string Utility_toString(
      double value,
      int nBitLen,
      NumericDisplayFormat format,
      int digit,
      bool? pAuto,
      VariableType variableType)
    {
      // Any 64-bit width returns "0" before the format is looked at.
      if (nBitLen == 64)
        return "0";
      switch (format)
      {
        case NumericDisplayFormat.NumericDisplayFormat_Decimal:
          // The value is floored first, so -2.5 prints "-3" and 7.9 prints "7".
          return Math.Floor(value).ToString((IFormatProvider) CultureInfo.InvariantCulture);
        case NumericDisplayFormat.NumericDisplayFormat_Float:
          if (!pAuto.HasValue || !pAuto.GetValueOrDefault())
            return value.ToString("f" + digit.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
          // charsThroughPoint is the count of characters before the point plus one. For 123.456,
          // "123.456000" gives 4.
          int charsThroughPoint = value.ToString("f6", (IFormatProvider) CultureInfo.InvariantCulture).IndexOf('.') + 1;
          // Here digit is the total budget. When it is smaller than charsThroughPoint, no decimals
          // are shown, so 123.4 with a budget of 3 prints "123". A value below one counts its
          // leading zero: 0.5 gives charsThroughPoint 2, so a budget of 3 leaves 2 decimals,
          // "0.50".
          if (charsThroughPoint == -1 || digit < charsThroughPoint)
            digit = 0;
          else if (charsThroughPoint > 1)
          {
            // For example, with a budget of 6 and the value 123.4, 3 digits are used, so the
            // result is "123.400". A leading '-' counts in charsThroughPoint, so one digit is given
            // back.
            digit -= charsThroughPoint - 1;
            if (value < 0.0)
              ++digit;
          }
          return value.ToString("f" + digit.ToString(), (IFormatProvider) CultureInfo.InvariantCulture);
        default:
          ulong rest;
          switch (nBitLen)
          {
            case 1:
              // The value is masked to its bit width, so 300 as 8 bits becomes 44 and -1 becomes 255
              // (through long: a negative double cast straight to ulong is 0).
              rest = (ulong) (long) value & 1UL;
              break;
            case 8:
              rest = (ulong) (long) value & (ulong) byte.MaxValue;
              break;
            case 16:
              rest = (ulong) (long) value & (ulong) ushort.MaxValue;
              break;
            case 32:
              rest = (ulong) (long) value & (ulong) uint.MaxValue;
              break;
            default:
              rest = 0UL;
              break;
          }
          // A masked value of 0 returns here, because the loop below would build an empty string
          // for it.
          if (rest == 0UL)
            return "0";
          // The radix is taken by using the format's integer value as an index into this array.
          // Only formats whose values are 0 to 3 work here; any other index throws
          // IndexOutOfRangeException.
          int[] radixes = new int[4]{ 10, 16, 8, 2 };
          char[] digitChars = new char[16]{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
          string text = string.Empty;
          // Digits are produced least significant first and prepended. In base 16, 255 gives 255 %
          // 16 = 15 ("F"); the remaining 15 is not above the loop limit, so it becomes the leading
          // "F", giving "FF".
          while (rest > (ulong) ((long) radixes[(int) format] - 1L))
          {
            text = digitChars[(int) (rest % (ulong) (long) radixes[(int) format])].ToString() + text;
            // Widths of 64 bits return earlier, so values here fit in 32 bits and dividing through
            // double stays exact.
            rest = (ulong) Math.Floor((double) rest / (double) radixes[(int) format]);
          }
          if (rest > 0UL)
            text = digitChars[(int) rest].ToString() + text;
          return text;
      }
    }
  }
}
