/*
 * Holds one numeric slot of an IncrementExpression: the parsed number, the separator that follows
 * it and an optional step. Zeros in front of the number are remembered only before '[' or '.', so
 * they can be restored when the value is printed or advanced. Next builds the advanced copy, and a
 * change to Increment notifies both bindings and the owning expression.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System.ComponentModel;
    using System.Numerics;
    using System.Text;

    public class ExpressionValue : INotifyPropertyChanged
    {
        private readonly string _leadingZeros;
        private int? _increment;

        public ExpressionValue(string value, IncrementExpression parent, char nextSeparator)
        {
            NextSeparator = nextSeparator;
            // Text that is null or is not an integer leaves Value null, and such a slot prints
            // nothing.
            if (BigInteger.TryParse(value, out var result))
            {
                Value = result;
                // For example, "007" before a dot keeps "00", but the same text at the end of the
                // expression or before ']' prints as "7".
                if (nextSeparator == '[' || nextSeparator == '.')
                {
                    var leadingZeros = new StringBuilder();
                    foreach (var symbol in value)
                    {
                        if (symbol != '0')
                        {
                            break;
                        }

                        leadingZeros.Append(symbol);
                    }

                    _leadingZeros = leadingZeros.ToString();
                }
            }

            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int? Increment
        {
            get
            {
                return _increment;
            }
            set
            {
                if (!Equals(value, _increment))
                {
                    _increment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Increment)));
                    Parent?.RaiseIncremented();
                }
            }
        }

        public char NextSeparator { get; }

        public IncrementExpression Parent { get; internal set; }

        public string StringValue => GetStringValue(Value);

        public BigInteger? Value { get; }

        private string GetStringValue(BigInteger? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            // A zero value is printed as the recorded zeros alone, so "000" stays "000" and does
            // not gain another digit.
            if (!string.IsNullOrEmpty(_leadingZeros) && (value == BigInteger.Zero))
            {
                return _leadingZeros;
            }

            return _leadingZeros + value;
        }

        public ExpressionValue Next(IncrementExpression parent, uint nextCount)
        {
            var offset = Value;
            if (Increment.HasValue)
            {
                // A slot with no number counts from zero, so an empty slot with Increment 1
                // becomes 3 for nextCount 3.
                offset = (offset ?? BigInteger.Zero) + (BigInteger)(Increment.Value * nextCount);
            }

            var text = offset?.ToString();
            if (text != null && !string.IsNullOrEmpty(_leadingZeros))
            {
                // Pads to the current width, so "007" advanced by 5 becomes "012"; a result longer
                // than that width is not cut.
                text = text.PadLeft(StringValue.Length, '0');
            }

            return new ExpressionValue(text, parent, NextSeparator)
            {
                Increment = Increment
            };
        }

        public override string ToString()
        {
            // Shows the step, or "*" when the slot has none.
            return Increment?.ToString() ?? "*";
        }
    }
}
