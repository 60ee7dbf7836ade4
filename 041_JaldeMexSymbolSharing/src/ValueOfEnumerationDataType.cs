using System;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// This class is representing a single value of an enumeration data type.
    /// </summary>
    public class ValueOfEnumerationDataType : IDisposable, IComparable
    {
        #region Constructor
        /// <summary>
        /// The description is built and subscribed here so that edits made to it are forwarded as
        /// OnElementChanged of this value.
        /// </summary>
        public ValueOfEnumerationDataType()
        {
            this._Description = new MultiLanguageString(1);
            // Connect the "subscriber" with the publisher
            this._Description.OnModified += new InternalSubElementEventHandler(WhenDescriptionModified);
        }

        public ValueOfEnumerationDataType(string WithName, object WithValue)
        {
            // Only the name is checked; a null value is accepted and stored as given.
            if (String.IsNullOrEmpty(WithName))
            {
                throw new ArgumentNullException("Name can't be null or empty");
            }
            // Same wiring as the parameterless constructor, done before the fields are set so the
            // description exists even if the name check is the only thing that fails first.
            this._Description = new MultiLanguageString(1);
            // Connect the "subscriber" with the publisher
            this._Description.OnModified += new InternalSubElementEventHandler(WhenDescriptionModified);
            this._Name = WithName;
            this._Value = WithValue;
        }
        #endregion


        #region Public properties
        /// <summary>
        /// Gets or sets the name of this value.
        /// </summary>
        /// <remarks>
        /// The name is unique inside the enumeration.
        /// </remarks>
        public string Name
        {
            get
            {
                return this._Name;

            }
            set
            {
                // Setting the same name again raises no event, so listeners only hear about real
                // changes.
                if (this._Name != value)
                {
                    this._Name = value;
                    if (this.OnElementChanged != null)
                    {
                        this.OnElementChanged();
                    }
                }
            }
        }
        private string _Name;

        /// <summary>
        /// Gets the multi-language description of this value in an enumeration.
        /// </summary>
        public MultiLanguageString Description
        { 
            get => _Description; 
        }
        private readonly MultiLanguageString _Description;

        /// <summary>
        /// Gets or sets the numeric value of this value in an enumeration.
        /// </summary>
        public dynamic Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                // Both sides are dynamic, so this comparison is resolved at run time from the
                // types actually stored; values of types with no != operator between them fail
                // here.
                if (this._Value != value)
                {
                    this._Value = value;
                    if (this.OnElementChanged != null)
                    {
                        this.OnElementChanged();
                    }
                }
            }
        }
        private dynamic _Value;
        #endregion

        #region BaseClass method redefinition
        /// <summary>
        /// Perform clean-up before being released
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing with a new delegate still works because delegates on the same method
            // and target compare equal.
            this._Description.OnModified -= new InternalSubElementEventHandler(WhenDescriptionModified);
            this._Description.Dispose();
        }

        /// <summary>
        /// Return an hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override Int32 GetHashCode()
        {
            // Every instance shares one hash code, which keeps hashing consistent with Equals, a
            // mix of mutable name, value and description, at the cost of one bucket per hash
            // table.
            Int32 hashCode = 0;
            return hashCode;
        }
        #endregion

        #region IEquatable<ValueOfEnumerationDataType> Members
        /// <summary>
        /// Indicates whether the current <see cref="ValueOfEnumerationDataType"/> is equal to another object of the same type. 
        /// </summary>
        /// <returns>
        /// true if this instance and the <paramref name="With"/> parameter are considered to be equal; otherwise, false.
        /// </returns>
        /// <param name="With">An object to compare with this instance</param>
        public bool Equals(ValueOfEnumerationDataType With)
        {
            if (With == null)
            {
                return false;
            }
            // Values are compared through the static Equals, so a null value compares without throwing.
            return (this._Name == With._Name) && object.Equals((object)this._Value, (object)With._Value) && this._Description.Equals(With._Description);
        }
        #endregion

        #region IEquatable<object> Members
        /// <summary>
        /// Indicates whether the current <see cref="ValueOfEnumerationDataType"/> is equal to another object.
        /// </summary>
        /// <returns>
        /// true if this instance and the <paramref name="With"/> parameter are considered to be equal; otherwise, false
        /// </returns>
        /// <param name="With">An object to compare with this instance</param>
        public override bool Equals(object With)
        {
            return Equals(With as ValueOfEnumerationDataType);
        }
        #endregion

        #region IComparable Members
        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <remarks>
        /// This method performs a numeric comparison between an instance of <see cref="ValueOfEnumerationDataType"/> and
        /// a specified one with the same type
        /// </remarks>
        /// <param name="TheObject">An object to compare with this instance</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.  The return value has the following meanings: 
        /// 
        /// Value             Meaning 
        /// Less than zero    This instance is less than <paramref name="TheObject"/>.
        /// Zero              This instance is equal to <paramref name="TheObject"/>.
        /// Greater than zero This instance is greater than <paramref name="TheObject"/>.
        ///</returns>
        public int CompareTo(object TheObject)
        {
            // An argument of another type becomes null here and so throws ArgumentNullException
            // rather than giving an order.
            return CompareTo(TheObject as ValueOfEnumerationDataType);
        }
        #endregion

        #region IComparable<ValueOfEnumerationDataType> Members
        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <remarks>
        /// This method performs a numeric comparison between an instance of <see cref="ValueOfEnumerationDataType"/> and
        /// a specified one with the same type
        /// </remarks>
        /// <param name="With">A element to compare with this instance</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.  The return value has the following meanings: 
        /// 
        /// Value             Meaning 
        /// Less than zero    This instance is less than <paramref name="With"/>.
        /// Zero              This instance is equal to <paramref name="With"/>.
        /// Greater than zero This instance is greater than <paramref name="With"/>.
        ///</returns>
        public int CompareTo(ValueOfEnumerationDataType With)
        {
            if (With == null)
            {
                throw new ArgumentNullException();
            }
            // Resolved at run time: both values need a CompareTo that accepts each other, for
            // example two Int32 values 3 and 5 give a negative result.
            return this.Value.CompareTo(With.Value);
        }
        #endregion

        /// <summary>
        /// Makes a deep copy of current unit and use it to initialize a new instance with the same values.
        /// </summary>
        /// <param name="TheOwner">The enumeration to which the values copy will belong</param>
        /// <returns>A deep copy of the current unit</returns>
        internal ValueOfEnumerationDataType Clone(EnumerationDataType TheOwner)
        {
            // The parameterless constructor is used so the copy gets its own description and
            // subscription; the owner argument is not stored.
            ValueOfEnumerationDataType copy = new ValueOfEnumerationDataType();
            copy._Description.CloneFrom(this._Description);
            copy._Name = this._Name;
            // The value is assigned as is, so a reference type stays shared with the original.
            copy._Value = this._Value;
            return copy;
        }

        #region Elements update handling

        /// <summary>
        /// Event used to notify any change on any modifiable element of this enumeration value,
        /// such as the value, the name, the description
        /// </summary>
        internal event InternalSubElementEventHandler OnElementChanged;

        /// <summary>
        /// Forwards description changes so listeners see them like name or value changes.
        /// </summary>
        private void WhenDescriptionModified()
        {
            if (this.OnElementChanged != null)
            {
                this.OnElementChanged();
            }
        }
        #endregion
    }
}
