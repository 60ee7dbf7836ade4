/*
 * Identifies a symbols container by a fixed name and an optional display label, and serializes it
 * through an internal reference. The constructors are protected, so only derived classes create
 * instances and can set InternalReference. Without that reference ToSerialString returns an empty
 * string and FromSerialString does nothing.
 */
using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    public class SymbolsContainerIdentifier
    {
        #region Public Enum's

        #endregion Public Enum's

        #region Public Events and delegates

        #endregion Public Events and delegates

        #region Private Events and Delegates

        #endregion

        #region Public Members

        /// <summary>
        /// May stay null; each method that uses it checks for null first.
        /// </summary>
        protected IPrivateSymbolsContainerIdentifier InternalReference = null;

        public string Name
        {
            get;
            private set;
        }

        private string _Label = null;

        public string Label
        {
            get
            {
                // A null or empty label falls back to Name, so Label shows the name until a
                // non-empty label is given.
                if (string.IsNullOrEmpty(_Label))
                {
                    return Name;
                }

                return _Label;
            }

            protected set
            {
                _Label = value;
            }
        }

        #endregion Public Members

        #region Constructor

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// Returns Name, not Label, so a custom label never shows up here.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion Public Members

        #region Public Methods

        public string ToSerialString()
        {
            if (InternalReference != null)
            {
                return InternalReference.ToString();
            }
            else
            {
                return "";
            }
        }

        public void FromSerialString(string Value)
        {
            if (InternalReference != null)
            {
                InternalReference.FromSerialString(Value);
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// With this constructor _Label stays null, so Label reports Name.
        /// </summary>
        protected SymbolsContainerIdentifier(string WithName)
        {
            Name = WithName;
        }

        protected SymbolsContainerIdentifier(string WithName, string WithLabel)
        {
            Name = WithName;
            _Label = WithLabel;
        }

        #endregion Protected Methods

        #region Internal Methods

        #endregion Internal Methods

        #region Internal Members

        #endregion Internal Members
    }
}
