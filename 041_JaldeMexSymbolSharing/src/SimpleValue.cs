using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// AllowedValue object that defines a single value for symbol asset.
    /// </summary>
    public class SimpleValue : AllowedValues
    {
        #region Private members

        private dynamic _Value;
        private readonly MultiLanguageString _ValueDescription;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleValue"/> class.
        /// </summary>
        /// <param name="TheOwner">The owner <see cref="RangeDefinition"/> object.</param>
        public SimpleValue(RangeDefinition TheOwner) : base(TheOwner)
        {
            _ValueDescription = new MultiLanguageString();
            _ValueDescription.OnModified += OnDescriptionModified;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleValue"/> class.
        /// </summary>
        /// <param name="TheOwner"> The owner <see cref="RangeDefinition"/> object.</param>
        /// <param name="TheValue"> Value.</param>
        /// <param name="TheValueDescription"> Value description.</param>
        public SimpleValue(RangeDefinition TheOwner, dynamic TheValue, MultiLanguageString TheValueDescription) : base(TheOwner)
        {
            // A value of the wrong kind is given one chance: it is turned into text and parsed
            // again for the owner's data type. If it still does not fit, construction fails.
            if (!Utilities.ValidateDynamicDataTypeKind(TheValue, TheOwner.RangeValueDataType))
            {
                TheValue = Utilities.MakeValueForType(TheValue.ToString(), TheOwner.RangeValueDataType);
                if (!Utilities.ValidateDynamicDataTypeKind(TheValue, TheOwner.RangeValueDataType))
                {
                    throw new ArithmeticException("LowerValue not compatible with " + TheOwner.RangeValueDataType.ToString());
                }
            }
            _Value = TheValue;
            _ValueDescription = TheValueDescription == null ? new MultiLanguageString() : TheValueDescription;
            _ValueDescription.OnModified += OnDescriptionModified;
            // Only this constructor adds the new item to the owner; the owner-only constructor
            // does not, and Clone relies on that.
            _Owner.Add(this);
        }
        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public dynamic Value
        {
            get => _Value;
            set
            {
                // Null is refused here because IsValid treats a null value as the invalid state.
                if (value == null)
                {
                    throw new ArgumentNullException("Value", "Value cannot be null!");
                }
                else if (value != _Value)
                {
                    if (!Utilities.ValidateDynamicDataTypeKind(value, Owner.RangeValueDataType))
                    {
                        throw new ArithmeticException("Value value not compatible with " + Owner.RangeValueDataType.ToString());
                    }
                    // Kept so the old value can be restored if a listener of the change event
                    // rejects the new one.
                    object Previous = _Value;
                    _Value = value;
                    // The new value is stored before the event fires, so listeners see it; on
                    // rejection it is rolled back and the setter throws, leaving the object as it
                    // was.
                    if (!RaiseOnValueChanged())
                    {
                        _Value = Previous;
                        throw new SymbolsSharingException("Value not acceptable for this RangeDefinition");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value description.
        /// </summary>
        public MultiLanguageString ValueDescription => _ValueDescription;

        /// <summary>
        /// Gets a value indicating whether this item is valid.
        /// </summary>
        public override bool IsValid => _Value != null;

        #endregion


        #region Override methods

        /// <summary>   
        /// Determines whether there is at least an intersection between this and specified items.
        /// </summary>
        /// <param name="Item">The item to test if it intersects with this object.</param>
        /// <returns>True if there are intersecting values.</returns>
        /// <exception cref="ArgumentException">Not supported AllowedValues derived class!;Item</exception>
        public override bool IsIntersectingWith(AllowedValues Item)
        {
            if (Item is SimpleValue)
            {
                // With dynamic operands this equality is resolved at run time on the actual types
                // of the two values.
                if (Value == (Item as SimpleValue).Value)
                {
                    return true;
                }
            }

            else if (Item is SimpleRange)
            {
                // The second argument is passed as true; the range's own type is passed through as
                // well.
                if (IsSimpleValueInRange(Value, true, (Item as SimpleRange).LowerValue, (Item as SimpleRange).UpperValue, (Item as SimpleRange).RangeType))
                {
                    return true;
                }
            }
            else
            {
                throw new ArgumentException("Not supported AllowedValues derived class!", "Item");
            }
            return false;
        }

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="OtherAllowedValue">Other AllowedValue to be compares with</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Not supported AllowedValues derived class!;OtherAllowedValue</exception>
        public override int CompareTo(AllowedValues OtherAllowedValue)
        {
            if (OtherAllowedValue is SimpleValue)
            {
                // Comparison is delegated at run time to the stored value's own CompareTo, so both
                // values need to be of comparable kinds.
                return Value.CompareTo((OtherAllowedValue as SimpleValue).Value);
            }
            else if (OtherAllowedValue is SimpleRange)
            {
                // Against a range, only the range's upper value takes part in the comparison.
                return Value.CompareTo((OtherAllowedValue as SimpleRange).UpperValue);
            }
            else
            {
                throw new ArgumentException("Not supported AllowedValues derived class!", "OtherAllowedValue");
            }
        }

        /// <summary>
        /// Deletes an allowed value.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing stops later edits to the description from raising value-change events
            // for this item. After this call, IsValid is false.
            _ValueDescription.OnModified -= OnDescriptionModified;
            _Value = null;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Both parts used by Equals feed the hash, so two equal items hash the same. This
            // throws while the value is null.
            return _Value.GetHashCode() + _ValueDescription.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="With"></param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object" />, is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }

            if (!(With is SimpleValue))
            {
                return false;
            }

            SimpleValue o = With as SimpleValue;

            // Two items count as equal only when both the value and the description match.
            bool retVal = _Value == o.Value;
            retVal = retVal && _ValueDescription.Equals(o._ValueDescription);

            return retVal;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>Object as string</returns> 
        public override string ToString()
        {
            return Value.ToString();
        }
        #endregion


        #region internal methods
        /// <summary>
        /// Makes the clone of the SimpleValue instance.
        /// </summary>
        /// <param name="TheOwner">The parent object that will contain the cloned item.</param>
        /// <returns>Return the cloned object.</returns>
        internal override AllowedValues Clone(RangeDefinition TheOwner)
        {
            SimpleValue cl = new SimpleValue(TheOwner);
            // The value is copied straight into the field, bypassing the setter, so no type check
            // runs and no change event is raised for the clone.
            cl._Value = _Value;
            // The description is filled from this one through CloneFrom, so the clone keeps its
            // own description object and its own OnModified subscription.
            cl.ValueDescription.CloneFrom(_ValueDescription);
            return cl;
        }

        /// <summary>
        /// Determines whether the given value is part of the "Allowed values" of this SimpleValue instance.
        /// </summary>
        /// <param name="TheValue">The value to test.</param>
        /// <returns><c>true</c> when the given value is part of the "Allowed values" of this SimpleValue instance; otherwise, <c>false</c>.</returns>
        internal override bool IsValidValue(dynamic TheValue)
        {
            // This uses Equals rather than ==, so two values of different run-time types do not
            // match even when they are numerically equal.
            return TheValue.Equals(_Value);
        }

        internal override object GetFirstRangeValue()
        {
            return _Value;
        }
        #endregion


        #region callback functions

        //This callback function is called when any sub element contained inside this one has been modified.
        private void OnDescriptionModified()
        {
            // An edit to the description is reported as a change to this item. The result of the
            // event is ignored here, so nothing is rolled back.
            RaiseOnValueChanged();
        }

        #endregion

    }
}
