using BRASANO.Core.Contracts;
using BRASANO.Core.Internals;
using Xunit;

namespace BRASANO.Core.Tests
{
    public class NumericPresentationTests
    {
        [Theory]
        [InlineData(255d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_Int, "FF")]
        [InlineData(5d, NumericDisplayFormat.NumericDisplayFormat_Binary, VariableType.VariableType_USInt, "101")]
        [InlineData(8d, NumericDisplayFormat.NumericDisplayFormat_Octal, VariableType.VariableType_DInt, "10")]
        // The value is masked to the variable's bit width: 300 as 8 bits is 44.
        [InlineData(300d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_SInt, "2C")]
        // A negative value is masked as its two's complement: -1 as 8 bits is FF.
        [InlineData(-1d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_SInt, "FF")]
        [InlineData(-8d, NumericDisplayFormat.NumericDisplayFormat_Octal, VariableType.VariableType_Int, "177770")]
        [InlineData(-2d, NumericDisplayFormat.NumericDisplayFormat_Binary, VariableType.VariableType_DInt, "11111111111111111111111111111110")]
        [InlineData(0d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_Int, "0")]
        [InlineData(12.7d, NumericDisplayFormat.NumericDisplayFormat_Decimal, VariableType.VariableType_Int, "12")]
        // BCD shows the hex digits (0x1234, 0x1A), a nibble above 9 as '#'.
        [InlineData(4660d, NumericDisplayFormat.NumericDisplayFormat_BCD, VariableType.VariableType_Int, "1234")]
        [InlineData(26d, NumericDisplayFormat.NumericDisplayFormat_BCD, VariableType.VariableType_Int, "1#")]
        // -60876 as 32 bits is 0xFFFF1234.
        [InlineData(-60876d, NumericDisplayFormat.NumericDisplayFormat_BCD, VariableType.VariableType_DInt, "#1234")]
        // 64-bit and real types have no radix text.
        [InlineData(255d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_LInt, "")]
        [InlineData(255d, NumericDisplayFormat.NumericDisplayFormat_Hex, VariableType.VariableType_Real, "")]
        public void IntegerFormatsFollowTheVariableType(double value, NumericDisplayFormat format, VariableType type, string expected)
        {
            Assert.Equal(expected, NumericPresentation.GetConverter(value, format, 0, 0, type));
        }

        [Fact]
        public void FloatFormatsSpendTheDigitsAsTheFormatSays()
        {
            // Fixed: floatDigits after the point; an LReal is formatted like a Real, not as a 64-bit "0".
            Assert.Equal("3.14", NumericPresentation.GetConverter(3.14159, NumericDisplayFormat.NumericDisplayFormat_FloatFixed, 0, 2, VariableType.VariableType_Real));
            Assert.Equal("3.14", NumericPresentation.GetConverter(3.14159, NumericDisplayFormat.NumericDisplayFormat_FloatFixed, 0, 2, VariableType.VariableType_LReal));
            // Auto: integerDigits is the whole budget, the whole part first, a minus sign giving one back.
            Assert.Equal("123.400", NumericPresentation.GetConverter(123.4, NumericDisplayFormat.NumericDisplayFormat_FloatAuto, 6, 0, VariableType.VariableType_Real));
            Assert.Equal("-123.400", NumericPresentation.GetConverter(-123.4, NumericDisplayFormat.NumericDisplayFormat_FloatAuto, 6, 0, VariableType.VariableType_Real));
            // Auto on an integer type is plain decimal text.
            Assert.Equal("123", NumericPresentation.GetConverter(123.4, NumericDisplayFormat.NumericDisplayFormat_FloatAuto, 6, 0, VariableType.VariableType_Int));
            Assert.Equal("1.23e+003", NumericPresentation.GetConverter(1234.5, NumericDisplayFormat.NumericDisplayFormat_FloatScientific, 0, 2, VariableType.VariableType_Real));
            // A decimal with fraction digits has no text.
            Assert.Equal("", NumericPresentation.GetConverter(12, NumericDisplayFormat.NumericDisplayFormat_Decimal, 0, 2, VariableType.VariableType_Int));
        }

        [Theory]
        // Zero display off hides a zero, with or without a decimal part, and keeps a fraction of one.
        [InlineData("0.5", false, false, "0.5")]
        [InlineData("0.00", false, false, "")]
        // Asterisks hide every digit, zeros too, when the digits are not grouped.
        [InlineData("1000", true, true, "****")]
        public void DecoratorHidesZerosAndMasksDigits(string text, bool displayZero, bool asterisk, string expected)
        {
            Assert.Equal(expected, TextDecoratorHelper.Decorator(text, displayZero, true, NumericDisplayFormat.NumericDisplayFormat_FloatFixed, 0, asterisk, false));
        }
    }
}
