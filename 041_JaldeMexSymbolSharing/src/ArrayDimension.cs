using System;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.DataExtension;

namespace JaldeMex.SymbolSharing
{
    // Custom Delegates
    public delegate void ArrayDimentionEventHandler (ArrayDimension TheDimension);

    /// <summary>
    /// Definition of the dimension of an array.
    /// The Dimension of an array can be manipulated only if the attached link is not read only 
    /// </summary>
    public class ArrayDimension : IItemCommonProperties, IDisposable
    {
        /// <summary>
        /// Defines members of a Dimension of an ArrayDatatype
        /// </summary>

        #region data members

        internal IDCacheType _IDCacheType;              //!< contains the type of ID for caching in the SymbolID global list
        private string _ID;                             //!< ID of the Dimension.
        private ArrayDataType _Owner;                   //!< Owner of the dimension.
        private readonly MultiLanguageString _Comment;  //!< Multilanguage comment of the dimension. 
        private int _Order;                             //!< Range of the Dimension
        private int _Size;                              //!< size of the Dimension.
        private int _StartIndex;                        //!< Start index of the Dimension.
        private bool _ModifiedFlag;                     //!< Flag is set to true when one of the Dimension members has been modified.
        private object _Signature;                      //!< Signature value of this ArrayDimension
        #endregion

        #region constructors

        /// <summary>
        /// The owner's link must be writable before the constructor takes an ID from its generator.
        /// On success the dimension appends itself to the owner's list, so its Order comes from its
        /// position in that list.
        /// </summary>
        public ArrayDimension(ArrayDataType TheOwner)
        {
            _IDCacheType = IDCacheType.ArrayDimension;
            if (TheOwner == null)
                throw new ArgumentNullException("TheOwner can't be null");
            // This check comes before any ID is taken, so a refused construction leaves the ID
            // generator unchanged.
            if (TheOwner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(TheOwner.AttachedToLink);

            _Owner = TheOwner;
            // The ID is built from the owner's ID and registered against this instance, so later
            // lookups by ID resolve to this object.
            _ID = (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.UsesNextArrayDimensionID(TheOwner.ID, this);
            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += WhenCommentModified;
            // Add sets Order to the new last index and subscribes the list to this dimension's
            // OnItemModified.
            _Owner.Dimensions.Add(this);
            // Adding to the list raises events that can set the flag, so the flag is cleared last
            // and a new dimension never starts out modified.
            _ModifiedFlag = false;
        }

        /// <summary>
        /// TheOrder is an insertion index into the owner's list. It must lie between 0 and Count,
        /// or List.Insert throws after the ID has already been taken.
        /// </summary>
        public ArrayDimension(ArrayDataType TheOwner, int TheOrder)
        {
            if (TheOwner == null)
                throw new ArgumentNullException("TheOwner", "TheOwner argument cannot be null!");
            if (TheOwner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(TheOwner.AttachedToLink);
            _IDCacheType = IDCacheType.ArrayDimension;
            _Owner = TheOwner;
            _ID = (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.UsesNextArrayDimensionID(TheOwner.ID, this);
            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += WhenCommentModified;
            _Order = TheOrder;
            // Insert renumbers every dimension from TheOrder to the end, this one included.
            _Owner.Dimensions.Insert(_Order, this);
            _ModifiedFlag = false;
        }

        /// <summary>
        /// This overload registers its cache type as ArrayDimension. That
        /// value is later passed to ReplaceID when the ID changes.
        /// </summary>
        public ArrayDimension(ArrayDataType TheOwner, int WithStartIndex, int WithSize)
        {
            if (TheOwner == null)
                throw new ArgumentNullException("TheOwner", "TheOwner argument cannot be null!");
            if (TheOwner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(TheOwner.AttachedToLink);
            _IDCacheType = IDCacheType.ArrayDimension;
            _Owner = TheOwner;
            _ID = (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.UsesNextArrayDimensionID(TheOwner.ID, this);
            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += WhenCommentModified;
            _StartIndex = WithStartIndex;
            // A negative WithSize is refused before it is assigned.
            if (WithSize < 0)
                throw new ArgumentOutOfRangeException("WithSize", "ArrayDimension Size can't be negative");
            _Size = WithSize;
            _Owner.Dimensions.Add(this);
            _ModifiedFlag = false;
        }

        /// <summary>
        /// A null WithID makes the constructor generate a new ID. A given WithID is registered as
        /// it stands, and Clone relies on this to keep the same ID under a new owner.
        /// </summary>
        public ArrayDimension(ArrayDataType TheOwner, string WithID, int TheOrder, int WithStartIndex, int WithSize)
        {
            if (TheOwner == null)
                throw new ArgumentNullException("TheOwner", "TheOwner argument cannot be null!");
            if (TheOwner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(TheOwner.AttachedToLink);
            _IDCacheType = IDCacheType.ArrayDimension;
            _Owner = TheOwner;
            if (WithID == null)
                _ID = (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.UsesNextArrayDimensionID(TheOwner.ID, this);
            else
            {
                _ID = WithID;
                (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.CacheArrayDimensionID(_ID, this);
            }
            _Comment = new MultiLanguageString(1);
            _Comment.OnModified += WhenCommentModified;
            _StartIndex = WithStartIndex;
            // As in the overload above, WithSize is tested before assignment.
            if (WithSize < 0)
                throw new ArgumentOutOfRangeException("WithSize", "ArrayDimension Size can't be negative");
            _Size = WithSize;
            _Order = TheOrder;
            // Order is set before the insert because the insert position is read from _Order.
            _Owner.Dimensions.Insert(_Order, this);
            _ModifiedFlag = false;
        }
        #endregion

        #region properties

        public ISymbolsLink AttachedToLink { get { return _Owner.AttachedToLink; } }
        public string ID
        {
            get { return _ID; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ID", "ID argument cannot be null!");
                // An empty ID is refused as well as null, because IDs are cache keys in the
                // generator.
                if (value == String.Empty)
                    throw new ArgumentException("ID argument cannot be empty String", "ID");
                BaseSymbolsLink AttachedLink = _Owner.AttachedToLink as BaseSymbolsLink;
                if(AttachedLink.ReadOnly)
                    throw new LinkAccessException("ID property cannot be set. Attached SymbolLink " + AttachedLink + " is ReadOnly!");

                // Setting the same ID again does nothing, so it raises no uniqueness error and no
                // modification event.
                if (_ID != value)
                {
                    // This throws ItemIDException if the candidate is already registered, before
                    // any state changes.
                    this.ValidateIDChange(value);

                    string previousID = _ID;
                    _ID = value;
                    // The generator's cache is rekeyed from the old ID to the new one under this
                    // dimension's cache type. It has to follow the field assignment, so the cache
                    // and _ID never disagree once the setter returns.
                    AttachedLink.IdGenerator.ReplaceID(previousID, _ID, _IDCacheType);
                    this.HasBeenModified();
                }
            }
        }
        /// <summary>
        /// Name of the ArrayDimension. Cannot be set because not managed by ArrayDimension itself
        /// </summary>
        public string Name
        {
            get { return null; }
            set { throw new NotSupportedException("Name can't be set for an ArrayDimension"); }
        }
        /// <summary>
        /// Hierarchical Name of the Dimension. Cannot be given because not managed by ArrayDimension itself.
        /// </summary>
        public string FullName { get { return null;}}
        /// <summary>
        /// Multilanguage comment
        /// </summary>
        public MultiLanguageString Comment { get { return _Comment; } }
        /// <summary>
        /// Notifies that this ArrayDimension has been modified if TRUE. FALSE value can only be set with internal access.
        /// </summary>
        public bool ModifiedFlag
        {
            get { return _ModifiedFlag; }
            // OnItemModified is raised only when the flag is cleared. Setting it true here is
            // silent, unlike HasBeenModified, which raises the event on every call.
            internal set
            {
                if (_ModifiedFlag != value)
                {
                    _ModifiedFlag = value;
                    if (!_ModifiedFlag && OnItemModified != null)
                        OnItemModified(this);
                }
            }
        }
        /// <summary>
        /// Used by implementing applications if needed to keep reference an external object (i.e. a Dynamic Graphic symbol) to the ArrayDimension
        /// </summary>
        public object ReferenceTag
        { get; set; }
        /// <summary>
        /// Sets or Returns the Extension of the current ArrayDimension
        /// </summary>
        public IItemExtension ItemExtension
        {
            get
            {
                // Extension is not managed by ArrayDimension directly
                return null;
            }
            set
            {}
        }

        /// <summary>
        /// N/A, ArrayDimension has no other parent
        /// </summary>
        public bool OwnerIsChanging { get { return false; } }
        /// <summary>
        /// N/A, ArrayDimension has no other parent
        /// </summary>
        public bool ManageSubElements
        {
            get { return false;}
        }
        /// <summary>
        /// Origin of the ArrayDimension is depending of its parent ArrayDatatype Origin.
        /// It can't be directly set, ArrayDatatype origin has to be changed.
        /// </summary>
        public OriginType Origin
        {
            get { return _Owner.Origin; }
            set {throw new SymbolsSharingException("Origin can't be set for an ArrayDimension");}

        }
        /// <summary>
        /// Parent ArrayDatatype containing this ArrayDimension
        /// </summary>
        public ArrayDataType BelongsTo { get { return _Owner; } }
        /// <summary>
        /// Range of the Dimension inside the DimensionList
        /// </summary>
        public int Order
        {
            get { return _Order; }
            // The setter is internal because only the owning list keeps Order equal to the list
            // index. It does not check ReadOnly, since the list methods that call it already do.
            internal set
            {
                if (_Order != value)
                {
                    _Order = value;
                    if (OnOrderChanged != null)
                        OnOrderChanged(this);
                    this.HasBeenModified();
                }
            }
        }
        /// <summary>
        /// Size of the Dimension
        /// </summary>
        public int Size
        {
            get { return _Size; }
            set
            {
                if (_Owner.AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_Owner.AttachedToLink);
                if (_Size != value)
                {
                    // The new value is tested before it is stored.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException("Size", "ArrayDimension Size can't be negative");
                    _Size = value;
                    if (OnSizeChanged != null)
                        OnSizeChanged(this);
                    this.HasBeenModified();
                }
            }
        }
        /// <summary>
        /// StartIndex of the Dimension
        /// </summary>
        public int StartIndex
        {
            get { return _StartIndex; }
            set
            {
                if (_Owner.AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_Owner.AttachedToLink);
                if (_StartIndex != value)
                {
                    _StartIndex = value;
                    if (OnStartIndexChanged != null)
                        OnStartIndexChanged(this);
                    this.HasBeenModified();
                }
            }
        }
        /// <summary>
        /// EndIndex of the Dimension (computed so no Set accessor)
        /// </summary>
        public int EndIndex
        {
            // Example: StartIndex 2 and Size 3 give EndIndex 4. With Size 0 the result is
            // StartIndex - 1.
            get { return _StartIndex + _Size - 1; }
        }
        /// <summary>
        /// An object used to tag this ArrayDimension by the calling program
        /// </summary>
        public object Signature
        {
            get {return _Signature;}
            set
            {
                if (_Owner.AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_Owner.AttachedToLink);
                // Equals is called only on a non-null current value. A null to null assignment
                // raises nothing, and a non-null to null assignment goes through Equals(null).
                if (_Signature != null)
                {
                    if (!_Signature.Equals(value))
                    {
                        _Signature = value;
                        if (OnSignatureChanged != null)
                            OnSignatureChanged(this);
                        this.HasBeenModified();
                    }
                }
                else if (value != null)
                {
                    _Signature = value;
                    if (OnSignatureChanged != null)
                        OnSignatureChanged(this);
                    this.HasBeenModified();
                }
            }
        }
        /// <summary>
        /// Returns a user readable string corresponding to element Type of the ArrayDatatype (depending of culture information)
        /// </summary>
        public string UserVisibleTypeName
        {
            get
            { return _Owner.ElementUserVisibleTypeName; }
        }

        #endregion

        #region methods

        /// <summary>
        /// This can only be called by the owning list while it sets IsDisposingElement. A direct
        /// call throws, so a dimension cannot release its ID while it is still listed.
        /// </summary>
        public void Dispose ()
        {
            if (!_Owner.Dimensions.IsDisposingElement)
                throw new SymbolsSharingException("Can't Dispose an ArrayDimension");
            _Comment.OnModified -= WhenCommentModified;// Unsubscribe OnModified event
            _Comment.Dispose();
            (_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.ReleaseArrayDimensionID(_ID);
            if (ItemExtension != null)
                ItemExtension = null;
        }

        public override int GetHashCode()
        {
            // Shift binds tighter than XOR, so this is StartIndex ^ (Size << 8).
            int h = _StartIndex.GetHashCode() ^ _Size.GetHashCode() << 8;
            // Addition binds tighter than shift, so _Order is shifted by (24 + comment hash), not
            // by 24. C# masks an int shift count to its low 5 bits.
            h += _Order << 24 + _Comment.GetHashCode();
            return h;
        }

        /// <summary>
        /// Equality compares content (order, comment, size and start) and ignores ID, owner and
        /// Signature.
        /// </summary>
        public bool Equals(ArrayDimension With)
        {
            if (With == null)
                return false;
            bool Result = _Order == With._Order && _Comment.Equals(With._Comment) && _Size == With._Size && _StartIndex == With._StartIndex;
            return Result;
        }

        public override string ToString()
        {
            // A zero-sized dimension is shown as an empty range with reversed brackets, for
            // example "]3..3[". A non-empty one is shown inclusive, for example start 2 and size 3
            // give "[2..4]".
            if (_Size == 0)
                return "]" + _StartIndex.ToString() + ".." + _StartIndex.ToString() + "[";
            return "[" + _StartIndex.ToString() + ".." + (_StartIndex + _Size - 1).ToString() + "]";
        }
    #endregion

    #region events
        public event ItemCommonPropertiesEventHandler OnOriginChanged;
        public event ItemCommonPropertiesEventHandler OnNameChanged;
        public event ItemCommonPropertiesEventHandler OnCommentChanged;
        public event ItemCommonPropertiesEventHandler OnItemModified;
        public event ArrayDimentionEventHandler OnOrderChanged;
        public event ArrayDimentionEventHandler OnSizeChanged;
        public event ArrayDimentionEventHandler OnStartIndexChanged;
        public event ItemCommonPropertiesEventHandler OnSignatureChanged;
        public event ItemCommonPropertiesEventHandler OnItemExtensionChanged;

        #endregion

        #region methods
        public void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
        {
            throw new NotSupportedException("CopyTo is not supported for an ArrayDimension");
        }
        #endregion

        #region internal
        internal ArrayDimension Clone(ArrayDataType TheOwner)
        {
            // This goes through the constructor with the same ID, so the dimension inserts itself
            // into the new owner's list at the same Order. The new owner's link must be writable.
            ArrayDimension Clone = new ArrayDimension(TheOwner, _ID, _Order, _StartIndex, _Size);
            Clone._Comment.CloneFrom(_Comment);
            Clone._Signature = _Signature;
            return Clone;
        }

        #endregion

        #region private
        /// <summary>
        /// This raises OnItemModified on every change, even when the flag is already true, because
        /// the owning list listens to it to relay dimension changes.
        /// </summary>
        private void HasBeenModified()
        {
            _ModifiedFlag = true;
            if (OnItemModified != null) 
                OnItemModified(this);
        }
        /// <summary>
        /// Comment edits count as modifications of the dimension, so they reach the list's change
        /// events.
        /// </summary>
        private void WhenCommentModified()
        {
            if (OnCommentChanged != null)
                OnCommentChanged(this);
            HasBeenModified();
        }

        // Throw an exception if ID is already used!
        private void ValidateIDChange(string WithCandidateID)
        {
            if((_Owner.AttachedToLink as BaseSymbolsLink).IdGenerator.ArrayDimensionIDExist(WithCandidateID))
                throw new ItemIDException("The ID '" + WithCandidateID + "' of the ArrayDimension is already in use");
        }
        #endregion
    }
}
