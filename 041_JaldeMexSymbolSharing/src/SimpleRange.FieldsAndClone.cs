/*
 * Holds a bounded range with a step and a description for each bound and for the step, and renders
 * it in interval notation. It also copies the range for a new owner, tests values against it and
 * yields its first allowed value. Bounds and step are dynamic, so arithmetic and comparisons on
 * them resolve at run time against whatever type was stored.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Windows;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
	public partial class SimpleRange : AllowedValues
	{
		private RangeSetType _RangeType = RangeSetType.MinInclusiveMaxInclusive;
		private dynamic _Step = 1;
		private readonly MultiLanguageString _StepDescription = new MultiLanguageString();
		private dynamic _LowerValue;
		private readonly MultiLanguageString _LowerValueDescription = new MultiLanguageString();
		private dynamic _UpperValue;
		private readonly MultiLanguageString _UpperValueDescription = new MultiLanguageString();

		public override string ToString()
		{
			char lowerRangeSymbol = '[';
			char upperRangeSymbol = ']';
			// The defaults "[" and "]" cover MinInclusiveMaxInclusive, and an excluded bound gets
			// a bracket facing outward: exclusive at both ends with 0 and 10 gives "]0..10[".
			switch (_RangeType)
			{
				case RangeSetType.MinExclusiveMaxExclusive:
					lowerRangeSymbol = ']';
					upperRangeSymbol = '[';
					break;
				case RangeSetType.MinExclusiveMaxInclusive:
					lowerRangeSymbol = ']';
					upperRangeSymbol = ']';
					break;
				case RangeSetType.MinInclusiveMaxExclusive:
					lowerRangeSymbol = '[';
					upperRangeSymbol = '[';
					break;
			}
			string stepDisplay = "";
			// The step is shown only when it differs from 1; for example, a step of 2 gives
			// "[0..10](2)".
			if (_Step != 1)
			{
				stepDisplay = '(' + Step.ToString() + ')';
			}
			return (lowerRangeSymbol + _LowerValue.ToString() + ".." + _UpperValue.ToString() + upperRangeSymbol + stepDisplay);
		}

		internal override AllowedValues Clone(RangeDefinition TheOwner)
		{
			// The description fields are readonly, so their contents are copied with CloneFrom
			// rather than replaced.
			SimpleRange result = new SimpleRange(TheOwner);
			result._RangeType = _RangeType;
			result._LowerValue = _LowerValue;
			result.LowerValueDescription.CloneFrom(_LowerValueDescription);
			result._Step = _Step;
			result.StepDescription.CloneFrom(_StepDescription);
			result.UpperValue = _UpperValue;
			result.UpperValueDescription.CloneFrom(_UpperValueDescription);
			return result;
		}

		/// <summary>
		/// Tests whether passed value is in the range
		/// </summary>
		/// <param name="TheValue">The value to test</param>
		internal override bool IsValidValue(object TheValue)
		{
			return IsSimpleValueInRange(TheValue, true, _LowerValue, _UpperValue, _RangeType);
		}
		internal override object GetFirstRangeValue()
		{
			if (_RangeType == RangeSetType.MinInclusiveMaxInclusive || _RangeType == RangeSetType.MinInclusiveMaxExclusive)
				return _LowerValue;
			// With an exclusive lower bound, the first value is the lower bound plus one step,
			// converted to the owner's data type (0 and step 1 give 1); if that fails, the lower
			// bound itself is returned.
			try
			{
				return Utilities.MakeValueForType(_LowerValue + _Step, Owner.RangeValueDataType);
			}
			catch { return _LowerValue; }
		}

		private void OnDescriptionModified()
		{
			// A description edit raises the same value-changed notification as a change to a
			// bound.
			RaiseOnValueChanged();
		}
	}
}
