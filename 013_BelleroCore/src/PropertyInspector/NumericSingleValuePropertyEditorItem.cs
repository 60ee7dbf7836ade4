/*
 * Edits a single numeric value, optionally limited to a range. When the constructor is asked to
 * apply a range, GetRange reads the first Range validator of the primary property definition and
 * takes its constant Min and Max parameters. Both bounds are converted to the context's primitive
 * type, and any bound that is missing or does not convert falls back to that type's own limit.
 * IsValidValue converts each candidate value the same way and accepts it only inside the inclusive
 * bounds. MinValue exposes the context's MinValue when the context implements
 * INumericValuePropertyEditorItemContext, otherwise null.
 */
using System;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents an property item associated with a single value numeric field.
    /// 
    /// Note: Handle with care! This property item will not backup the previous value!
    /// 
    /// </summary>
    public class NumericSingleValuePropertyEditorItem : SingleValuePropertyEditorItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericSingleValuePropertyEditorItem"/> class.
        /// </summary>
        /// <param name="editorContext">The property item context.</param>
        /// <param name="applyRange">Specifies if the range should be applied.</param>
        public NumericSingleValuePropertyEditorItem( PropertyEditorItemContext editorContext, bool applyRange )
            : base( editorContext )
        {
            // Min and Max are get-only, so this constructor is the only place they are assigned;
            // with applyRange false both stay null, and IsValidValue then skips the range check.
            if ( applyRange == true )
            {
                (IComparable min, IComparable max) = GetRange();

                this.Min = min;
                this.Max = max;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the minimum numerical value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public virtual IComparable Min { get; }

        /// <summary>
        /// Gets the maximum numerical value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public virtual IComparable Max { get; }

        /// <summary>
        /// Gets the min value of the context.
        /// </summary>
        /// <value>
        /// The min value of the context.
        /// </value>
        public object MinValue => ( Context as INumericValuePropertyEditorItemContext )?.MinValue;

        /// <summary>
        /// Determines whether the specified value is valid.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is valid; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsValidValue(object value)
        {
            // GetRange never yields a null bound, so a null here means no range was applied; in
            // that case any non-null value is accepted.
            if (this.Min == null || this.Max == null)
            {
                return value != null;
            }

            // The value is converted to the same primitive type as Min and Max, so CompareTo
            // compares like with like; a value whose conversion yields null is rejected.
            var convertedValue = ToTargetType(value);
            if (convertedValue == null)
            {
                return false;
            }
            
            // Both bounds are inclusive: with a Range of Min 0 and Max 100 on an Int32 property, 0
            // and 100 pass while -1 and 101 fail.
            return convertedValue.CompareTo(this.Min) >= 0 && convertedValue.CompareTo(this.Max) <= 0;
        }

        private (IComparable, IComparable) GetRange()
        {
            var validators = Context.GetPrimaryPropertyDefinition().ValidationInfo;
            // A validator counts only if its Type parses to Validator.Range; if several do, only
            // the first one's parameters are used.
            var parameters = validators.Where( v => Enum.TryParse( v.Type, out Validator validator ) && validator == Validator.Range ).Select( v => v.Parameters ).FirstOrDefault();

            if (parameters == null)
            {
                return ( DefaultMin(), DefaultMax() );
            }

            // Only a parameter of type Constant supplies a bound; any other value type falls back
            // to the primitive type's own limit.
            IComparable min = parameters.TryGetValue( "Min", out var valueMin ) && valueMin?.Type == ValueInfoType.Constant
                ? ( IComparable )valueMin.Value
                : DefaultMin();

            IComparable max = parameters.TryGetValue( "Max", out var valueMax ) && valueMax?.Type == ValueInfoType.Constant
                ? ( IComparable )valueMax.Value
                : DefaultMax();

            // The ?? calls DefaultMin or DefaultMax only when a constant fails to convert, so a
            // type without defaults throws only when a fallback is actually needed.
            return ( ToTargetType( min ) ?? DefaultMin(), ToTargetType( max ) ?? DefaultMax() );
        }

        private IComparable DefaultMin()
        {
            IComparable result;

            // Each case yields the type's own minimum; for Float and Double this is the most
            // negative finite value, not the smallest positive one. Any type not listed throws
            // NotSupportedException.
            switch (Context.PrimitiveType)
            {
                case PrimitiveType.SByte:
                    result = sbyte.MinValue;
                    break;
                case PrimitiveType.Byte:
                    result = byte.MinValue;
                    break;
                case PrimitiveType.Int16:
                    result = short.MinValue;
                    break;
                case PrimitiveType.Int32:
                    result = int.MinValue;
                    break;
                case PrimitiveType.Int64:
                    result = long.MinValue;
                    break;
                case PrimitiveType.UInt16:
                    result = ushort.MinValue;
                    break;
                case PrimitiveType.UInt32:
                    result = uint.MinValue;
                    break;
                case PrimitiveType.UInt64:
                    result = ulong.MinValue;
                    break;
                case PrimitiveType.Float:
                    result = float.MinValue;
                    break;
                case PrimitiveType.Double:
                    result = double.MinValue;
                    break;
                case PrimitiveType.Decimal:
                    result = decimal.MinValue;
                    break;
                default:
                    throw new NotSupportedException( "Type not supported." );
            }

            return result;
        }

        private IComparable DefaultMax()
        {
            IComparable result;

            // Mirrors DefaultMin, yielding each type's largest value, and throws for the same
            // unlisted types.
            switch (Context.PrimitiveType)
            {
                case PrimitiveType.SByte:
                    result = sbyte.MaxValue;
                    break;
                case PrimitiveType.Byte:
                    result = byte.MaxValue;
                    break;
                case PrimitiveType.Int16:
                    result = short.MaxValue;
                    break;
                case PrimitiveType.Int32:
                    result = int.MaxValue;
                    break;
                case PrimitiveType.Int64:
                    result = long.MaxValue;
                    break;
                case PrimitiveType.UInt16:
                    result = ushort.MaxValue;
                    break;
                case PrimitiveType.UInt32:
                    result = uint.MaxValue;
                    break;
                case PrimitiveType.UInt64:
                    result = ulong.MaxValue;
                    break;
                case PrimitiveType.Float:
                    result = float.MaxValue;
                    break;
                case PrimitiveType.Double:
                    result = double.MaxValue;
                    break;
                case PrimitiveType.Decimal:
                    result = decimal.MaxValue;
                    break;
                default:
                    throw new NotSupportedException( "Type not supported." );
            }

            return result;
        }

        #endregion

        private IComparable ToTargetType(object value)
        {
            // The bounds and every validated value go through this one conversion, which keeps
            // them comparable.
            return PrimitiveValueConverter.TryConvert(Context.PrimitiveType, value);
        }
    }
}
