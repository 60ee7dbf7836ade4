/*
 * Checks IncrementExpression, which splits a name into slots. NextString(n) returns the name with
 * one slot advanced by n times its increment, while ToString keeps the original. The binding type
 * picks which slot moves, and a second argument of -1 leaves no slot moving until an increment is
 * set by hand.
 */
using System.Linq;
using Bellero.UI.Shared.Helpers;
using Xunit;

namespace UI.Shared.Tests
{
    public class IncrementExpressionTests
    {
        [Fact]
        public void VariableCopyIncrementsTheNumberBeforeTheFirstDot()
        {
            // The number before the first dot goes from 1 to 1 + 2 × 1 = 3.
            Assert.Equal("Motor3.Speed", new IncrementExpression("Motor1.Speed", 0, "Variable").NextString(2));
        }

        [Theory]
        [InlineData("Tank2[7].Level", "Variable", "Tank2[8].Level")]
        [InlineData("Family1.Recipe2.Ingredient3", "Recipe", "Family1.Recipe3.Ingredient3")]
        [InlineData("Panel1[4].Lamp2", "GraphicObject", "Panel1[5].Lamp2")]
        [InlineData("Screen1.Button3", "GraphicObject", "Screen2.Button3")]
        public void BindingTypeChoosesTheSlotThatIncrements(string name, string bindingType, string next)
        {
            // In these rows, Variable advances the bracket index, Recipe advances the second
            // dotted part, and GraphicObject advances the bracket if there is one, otherwise the
            // first number.
            Assert.Equal(next, new IncrementExpression(name, 0, bindingType).NextString(1));
        }

        [Fact]
        public void WithoutADefaultSlotOnlyAnIncrementSetByHandCounts()
        {
            var expression = new IncrementExpression("Valve5.Open", -1, "Variable");
            Assert.Equal("Valve5.Open", expression.NextString(3));

            var incremented = 0;
            expression.Incremented += (sender, e) => incremented++;
            // Setting Increment on the first numeric slot raises Incremented once.
            expression.OfType<ExpressionValue>().First(v => v.Value.HasValue).Increment = 2;

            Assert.Equal(1, incremented);
            // The slot goes from 5 to 5 + 3 × 2 = 11, while ToString still gives the unchanged
            // name.
            Assert.Equal("Valve11.Open", expression.NextString(3));
            Assert.Equal("Valve5.Open", expression.ToString());
        }

        [Fact]
        public void LeadingZerosStayOnlyBeforeABracketOrDot()
        {
            Assert.Equal("Pump008.Speed", new IncrementExpression("Pump007.Speed", 0, "Variable").NextString(1));
            // The third argument is the character that follows the number. Leading zeros stay
            // before '.' or '[' and are dropped before ']', and empty text has no value.
            Assert.Equal("007", new ExpressionValue("007", null, '.').StringValue);
            Assert.Equal("7", new ExpressionValue("007", null, ']').StringValue);
            Assert.Equal("00", new ExpressionValue("00", null, '[').StringValue);
            Assert.Null(new ExpressionValue(string.Empty, null, '.').StringValue);
        }

        [Fact]
        public void ACarryKeepsTheWidthOfAZeroPaddedNumber()
        {
            // 009 + 1 carries to 010 and keeps all three digits.
            Assert.Equal("Pump010.Speed", new IncrementExpression("Pump009.Speed", 0, "Variable").NextString(1));
        }

        [Theory]
        [InlineData("Line-")]
        [InlineData("Step1-2")]
        public void ATrailingDashIsKeptInTheName(string name)
        {
            Assert.Equal(name, new IncrementExpression(name, 0, "Variable").ToString());
        }
    }
}
