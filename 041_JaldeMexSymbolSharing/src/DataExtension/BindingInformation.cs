using System;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// Definition of an link information binding to another one sharring engine element defined in another Data Extensions.
    /// </summary>
    public class BindingInformation
    {
        private string _ElementName;
        /// <summary>
        /// The default constructor leaves this at 0, which is Unknown. The full constructor
        /// defaults it to NotSet instead.
        /// </summary>
        private AccessMode _WhishedAccess;
        private string _ReferenceID;

        /// <summary>
        /// Create an empty and not valid defintion of a binding.
        /// </summary>
        public BindingInformation()
        {
        }

        /// <summary>
        /// Create an full defintion of a binding.
        /// </summary>
        /// <param name="WithElementName"> a valid element name</param>
        /// <param name="WithWhishedAccess">a whished acces access methode. Fill if you wish to determin en access methode to the datas. This is not a ober defintion that could be receid. the real response could be different and could be teste against the real access methode that will be given to this binding</param>
        /// <param name="WithReferenceID">The symbol sharing engine reference ID it is mandatory for data that are stored in the symbol sahring engine. Could be null</param>
        public BindingInformation(string WithElementName, AccessMode WithWhishedAccess = AccessMode.NotSet, string WithReferenceID = null)
        {
            // Backing fields are written directly, so OnModified is never raised during
            // construction.
            _ElementName = WithElementName;
            _WhishedAccess = WithWhishedAccess;
            _ReferenceID = WithReferenceID;
        }

        /// <summary>
        /// Create a clone instance of an existing binding
        /// </summary>
        /// <param name="Withinformation"></param>
        public BindingInformation(BindingInformation Withinformation)
        {
            // Only values are copied. The clone starts with no OnModified subscribers. A null
            // Withinformation throws NullReferenceException.
            this._ElementName = Withinformation.ElementName;
            this._WhishedAccess = Withinformation.WhishedAccess;
            this._ReferenceID = Withinformation.ReferenceID;
        }

        /// <summary>
        /// Element name that will be resolve by the data extension to resolve the biding data.
        /// </summary>
        public string ElementName
        {
            get { return _ElementName; }
            // Setters are protected, so only derived classes change values after construction.
            // They raise OnModified only on a real change.
            protected set
            {
                // String inequality compares content, so assigning an equal string raises nothing.
                if (this._ElementName != value)
                {
                    this._ElementName = value;
                    if (OnModified != null)
                    {
                        OnModified();
                    }
                }
            }
        }


        /// <summary>
        /// This indicate the whished acces access methode. Fill if you wish to determin en access methode to the datas. The real response could be different and could be teste against the real access methode that will be given to this binding
        /// 
        /// </summary>
        public AccessMode WhishedAccess
        {
            get { return _WhishedAccess; }
            protected set
            {
                if (this._WhishedAccess != value)
                {
                    this._WhishedAccess = value;
                    if (OnModified != null)
                    {
                        OnModified();
                    }
                }
            }
        }
        /// <summary>
        /// The symbol sharing engine reference ID it is mandatory for data that are stored in the symbol sahring engine but you could also uses the nexts to refence others data
        ///   - "/Namespace" : to refer to the link container namespace settings sheet
        ///   - "/ResourceName" : to refer to the container resource settings sheet
        ///   - "/ResourceName/SubName" : to refer to  an element into the container resource settings sheet
        /// </summary>
        public string ReferenceID
        {
            get { return _ReferenceID; }
            protected set
            {
                if (this._ReferenceID != value)
                {
                    this._ReferenceID = value;
                    if (OnModified != null)
                    {
                        OnModified();
                    }
                }
            }
        }

        /// <summary>
        /// Raised with no arguments, once per changed property. Listeners must re-read the
        /// properties they need.
        /// </summary>
        public event Action OnModified;
    }
}
