using System;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// This class holds information on a SymbolsLink
    /// </summary>
    [DataContract(Name = "SymbolsLinkInformation", Namespace = "http://symbols.example/SSB")]
    public class SymbolsLinkInformation : ISymbolsLinkInformation, IExtensibleDataObject
    {
        #region public or protected members
        /// <summary>
        /// The link specific properties
        /// </summary>
        protected SpecificLinkProperties _SpecificLinkProperties;

        /// <summary>
        /// The processes used to produce the link
        /// </summary>
        protected SymbolsLinkSourceApplicativeStatus _SymbolsLinkSourceApplicativeStatus;
        
        /// <summary>
        /// Textual description of the symbols link content and author()
        /// </summary>
        protected MultiLanguageString _Comment;
        
        /// <summary>
        /// Manufacturer name of the symbols link
        /// </summary>
        protected string _Manufacturer = string.Empty;

        /// <summary>
        /// Engineering Tool name of the symbols link
        /// </summary>
        protected string _EngineeringTool = string.Empty;

        /// <summary>
        /// Applicative Name of the symbols link
        /// </summary>
        protected string _Name = string.Empty;
        
        /// <summary>
        /// Version of the symbols link
        /// </summary>
        protected string _ApplicativeVersion = string.Empty;
        
        /// <summary>
        /// Application instance identifier for the symbols link
        /// </summary>
        protected string _ApplicativeID = string.Empty;

        /// <summary>
        /// Constructor Initializing the class internal data structure
        /// </summary>
        public SymbolsLinkInformation()
            : base()
        {
            // The comment object is created once and never replaced; the Comment setter copies
            // into it instead.
            _Comment = new MultiLanguageString(1);
            // SpecificLinkProperties needs an ISymbolsLink for its read-only checks; if this
            // instance is not one, it receives null and its setters will fail.
            _SpecificLinkProperties = new SpecificLinkProperties(this as ISymbolsLink);
        }

        /// <summary>
        /// Manufacturer name of the symbols link
        /// </summary>
        [DataMember(Name = "Manufacturer", IsRequired = true, Order = 0)]
        public virtual string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
            set
            {
                _Manufacturer = value;
            }
        }

        /// <summary>
        /// Engineering Tool name of the symbols link
        /// </summary>
        [DataMember(Name = "EngineeringTool", IsRequired = true, Order = 1)]
        public virtual string EngineeringTool
        {
            get
            {
                return _EngineeringTool;
            }
            set
            {
                _EngineeringTool = value;
            }
        }

        /// <summary>
        /// Applicative Name of the symbols link
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true, Order = 2)]
        public virtual string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// Version of the symbols link
        /// </summary>
        [DataMember(Name = "ApplicativeVersion", IsRequired = true, Order = 3)]
        public virtual string ApplicativeVersion
        {
            get
            {
                return _ApplicativeVersion;
            }
            set
            {
                _ApplicativeVersion = value;
            }
        }

        /// <summary>
        /// specific properties of the symbols link
        /// </summary>
        [DataMember(Name = "SpecificLinkProperties", IsRequired = true, Order = 4)]
        public SpecificLinkProperties SpecificLinkProperties
        {
            get
            {
                // The setter below only fills a missing instance, so the same instance is always
                // returned and callers edit it in place.
                return _SpecificLinkProperties;
            }
            set
            {
                if (_SpecificLinkProperties == null)
                {
                    _SpecificLinkProperties = value;
                }
            }
        }

        /// <summary>
        /// Sources process of the symbols link
        /// </summary>
        [DataMember(Name = "SymbolsLinkSourceApplicativeStatus", IsRequired = true, Order = 5)]
        public virtual SymbolsLinkSourceApplicativeStatus SymbolsLinkSourceApplicativeStatus
        {
            get
            {
                return _SymbolsLinkSourceApplicativeStatus;
            }
            set
            {
                _SymbolsLinkSourceApplicativeStatus = value;
            }
        }
        
        /// <summary>
        /// Application instance identifier for the symbols link
        /// </summary>
        [DataMember(Name = "ApplicativeID", IsRequired = true, Order = 6)]
        public virtual string ApplicativeID
        {
            get
            {
                return _ApplicativeID;
            }
            set
            {
                _ApplicativeID = value;
            }
        }

        /// <summary>
        /// Textual description of the symbols link content and author()
        /// </summary>
        [DataMember(Name = "Comment", IsRequired = true, Order = 7)]
        public MultiLanguageString Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                // Copies content into the existing object so references held elsewhere stay valid;
                // a null value depends on how CloneFrom handles null.
                if (_Comment == null)
                {
                    _Comment = new MultiLanguageString(1);
                }
                _Comment.CloneFrom(value);
            }
        }
        #endregion

        #region internal members

        internal void SymbolsLinkInformationFreeMemory()
        {
            // Empties the comment before disposing it, and disposes the specific properties, so
            // neither may be used after this call.
            _Comment.DeleteAll();
            _Comment.Dispose();
            _SpecificLinkProperties.Dispose();
        }
        #endregion

        #region [DataMembers] Serialization members

        private ExtensionDataObject _ExtensionDataField;

        /// <summary>
        /// Keeps unknown data members from deserialization so they are written back out on
        /// serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return _ExtensionDataField;
            }
            set
            {
                _ExtensionDataField = value;
            }
        }
        #endregion
    }

}
