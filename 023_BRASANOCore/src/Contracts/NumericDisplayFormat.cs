/*
 * Codes for how a numeric value is shown, numbered 0 to 12: integer bases (decimal, hex, octal,
 * binary, BCD), then float styles, then string, date-time, IP address and keypad display.
 */
namespace BRASANO.Core.Contracts
{
    public enum NumericDisplayFormat
    {
        NumericDisplayFormat_Decimal = 0,
        NumericDisplayFormat_Hex = 1,
        NumericDisplayFormat_Octal = 2,
        NumericDisplayFormat_Binary = 3,
        NumericDisplayFormat_BCD = 4,
        NumericDisplayFormat_Float = 5,
        NumericDisplayFormat_FloatFixed = 6,
        NumericDisplayFormat_FloatAuto = 7,
        NumericDisplayFormat_FloatScientific = 8,
        NumericDisplayFormat_String = 9,
        NumericDisplayFormat_DateTime = 10,
        NumericDisplayFormat_IPAddress = 11,
        NumericDisplayFormat_KeypadDisplay = 12
    }
}
