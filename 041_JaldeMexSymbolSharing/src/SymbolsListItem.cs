using System;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.DataExtension;

namespace JaldeMex.SymbolSharing {
  /// <summary>
  /// This is the common base for everything held in a SymbolList: it tracks the ID in the link's ID
  /// generator, the name and full name, the comment, origin, signature and extension, and it raises
  /// change events.
  /// </summary>
  public abstract class SymbolsListItem : IItemCommonProperties, IDisposable {
		#region Fields
		internal readonly BaseSymbolsLink _AttachedToLink;
		internal IDCacheType _IDCacheType;

		[CLSCompliant(false)]
    protected string _ID;
		[CLSCompliant(false)]
		protected string _Name;
		[CLSCompliant(false)]
		protected string _FullName;
		[CLSCompliant(false)]
		protected readonly MultiLanguageString _Comment;
		[CLSCompliant(false)]
		protected bool _ModifiedFlag;
		protected bool _OwnerIsChanging;

		private bool _AvoidMultipleNotification;
		private bool _ModifiedFlagBefoerAvoidMultipleNotification;
		private bool _MultipleNotification;

		private OriginType _Origin;
		private Object _Signature;
		private IItemExtension _ItemExtension;
		#endregion

    #region abstract methods
    public abstract void Remove();

    internal abstract void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver);
    internal abstract SymbolsListItem Clone(ISymbolsLink DestinationLink, SymbolsGroup TheParentGroup);
    internal abstract void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink);
    #endregion
    #region constructors
    protected SymbolsListItem(ISymbolsLink WithAttachedToLink) {
			if (WithAttachedToLink == null) {
				throw new ArgumentNullException("WithAttachedToLink", "AttachedToLink argument cannot be null!");
			}
			if (WithAttachedToLink.ReadOnly)
				throw new LinkAccessException(WithAttachedToLink);

			// A link that does not derive from BaseSymbolsLink makes the field null, and later
			// calls through it then throw.
			_AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

			_Comment = new MultiLanguageString(1);
			_Comment.OnModified += RaiseOnCommentModified;
			// A new item always starts modified, so the first HasBeenModified does not raise
			// OnItemModified.
			_ModifiedFlag = true;
		}
		/// <summary>
		/// An ID is generated or cached before the name is validated, so a bad name throws after
		/// the ID has already been registered.
		/// </summary>
		protected SymbolsListItem(ISymbolsLink WithAttachedToLink, string WithID, string WithName, IDCacheType WithIDCacheType, bool ByPassNameUnicity = false) {
			_IDCacheType = WithIDCacheType;

			if (WithAttachedToLink == null) {
				throw new ArgumentNullException("AttachedToLink", "AttachedToLink argument cannot be null!");
			}
			if (WithAttachedToLink.ReadOnly)
				throw new LinkAccessException(WithAttachedToLink);

			_AttachedToLink = WithAttachedToLink as BaseSymbolsLink;

			if (WithID == null) {
				_ID = _AttachedToLink.IdGenerator.UseNextItemID(this, _IDCacheType);
			} else {
				if (WithID == string.Empty)
					throw new ArgumentException("WithID argument cannot be empty String", "WithID");
				_ID = WithID;
				_AttachedToLink.IdGenerator.CacheItemID(_ID, this, _IDCacheType);
			}

			if (WithName == null) {
				throw new ArgumentNullException("WithName", "WithName argument cannot be null!");
			}
			if (WithName == string.Empty)
				throw new ArgumentException("WithName argument cannot be empty String", "WithName");
			_Name = WithName;

			if (_AttachedToLink.EnsureUniqueSymbolNames) {
				// Uniqueness is checked only against the link's top-level list, and
				// ByPassNameUnicity skips the check.
				if (!ByPassNameUnicity && _AttachedToLink.Symbols.GetByName(_Name) != null)
					throw new ArgumentException("List already contains Symbol " + _Name);
			}

    	_Comment = new MultiLanguageString(1);
			_Comment.OnModified += RaiseOnCommentModified;
			_ModifiedFlag = true;
		}

		protected SymbolsListItem(ISymbolsLink AttachedToLink, string WithName,IDCacheType WithIDCacheType,bool ByPassNameUnicity = false)
		{
			// This constructor sets neither ID nor full name; derived constructors must assign and
			// cache the ID.
			_IDCacheType = WithIDCacheType;

			if (AttachedToLink == null) {
				throw new ArgumentNullException("AttachedToLink", "AttachedToLink argument cannot be null!");
			}
			if (AttachedToLink.ReadOnly)
				throw new LinkAccessException(AttachedToLink);

			_AttachedToLink = AttachedToLink as BaseSymbolsLink;

			if (WithName == null) {
				throw new ArgumentNullException("WithName", "WithName argument cannot be null!");
			}
			if (WithName == string.Empty)
				throw new ArgumentException("WithName argument cannot be empty String", "WithName");
			_Name = WithName;

			if (_AttachedToLink.EnsureUniqueSymbolNames) {
				if (!ByPassNameUnicity && _AttachedToLink.Symbols.GetByName(_Name) != null)
					throw new ArgumentException("List already contains Symbol " + _Name);
			}

    	_Comment = new MultiLanguageString(1);
			_Comment.OnModified += RaiseOnCommentModified;
			_ModifiedFlag = true;
		}
    #endregion

		#region public properties
		/// <summary>
		/// Get the attached SymbolsLink
		/// </summary>
		public ISymbolsLink AttachedToLink { get { return _AttachedToLink; } }

    /// <summary>
    /// Set/Get the ID.
    /// This setter will raise an ArgumentNullException if argument is null.
    /// If the Link is readonly, this setter will raise a LinkAccessException.
    /// If provided argument is invalid, this setter will raise an ItemIDException.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">with Definition NullReferenceException 
    /// <code>Thrown in the case the supplied value is null</code>
    /// </exception>
    /// <exception cref="System.ArgumentException">with Definition ArgumentException
    /// <code>Thrown in the case the supplied value is empty string</code>
    /// </exception>
    /// <exception cref="JaldeMex.SymbolSharing.LinkAccessException">with Definition LinkAccessException
    /// <code>Thrown in the case the Link is in ReadOnly mode</code>
    /// </exception>
    /// <exception cref="JaldeMex.SymbolSharing.ItemIDException">with Definition ItemIDException
    /// <code>Thrown in the case the ID is already used by another item</code>
    /// </exception>
    public string ID {
			get { return _ID; }
			set {
				if (value == null) {
					throw new ArgumentNullException("ID", "ID argument cannot be null!");
				}
				if (value == string.Empty)
					throw new ArgumentException("ID argument cannot be empty String", "ID");
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException("ID property cannot be set. Attached SymbolLink " + _AttachedToLink.ID + " is ReadOnly!");

				if (_ID != value) {
					// Validation runs before the swap, so a rejected ID leaves both _ID and the
					// generator cache unchanged.
					ValidateIDChange(value);

					string xOldId = _ID;
					_ID = value;
					// The generator is updated after _ID, so any lookup during ReplaceID already
					// sees the new value.
					_AttachedToLink.IdGenerator.ReplaceID(xOldId, _ID, _IDCacheType);

					HasBeenModified();
				}
			}
		}

    /// <summary>
    /// Set/Get the Name.
    /// This setter will raise an ArgumentNullException if argument is not provided.
    /// If the Link is readonly, this setter will raise a LinkAccessException.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">with Definition NullReferenceException 
    /// <code>Thrown in the case the supplied value is null</code>
    /// </exception>
    /// <exception cref="System.ArgumentException">with Definition ArgumentException
    /// <code>Thrown in the case the supplied value is empty string</code>
    /// </exception>
    /// <exception cref="JaldeMex.SymbolSharing.LinkAccessException">with Definition LinkAccessException
    /// <code>Thrown in the case the Link is in ReadOnly mode</code>
    /// </exception>
    public virtual string Name {
			get { return _Name; }
			set {
				if (value == null) {
					throw new ArgumentNullException("Name", "Name argument cannot be null!");
				}
				if (value == string.Empty)
					throw new ArgumentException("Name argument cannot be empty String", "Name");
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException("Name property cannot be set. Attached SymbolLink " + _AttachedToLink.ID + " is ReadOnly!");

				if (_Name != value) {
					// Uniqueness and the IEC check run before assignment, so a rejected name
					// leaves the item unchanged.
					if (IsAnotherItemUseTheName(value))
						throw new ArgumentException("An Item with requested Name '" + value + "' already exists in Link", "Name");
					if (_AttachedToLink.IsPublisher && !Utilities.IsItemNameIECCompatible(value))
						throw new ArgumentException("Name '" + value + "' is not IEC61131 compliant", "Name");

					_Name = value;
					// Only this item's full name is rebuilt; the stored full names of its children
					// keep the old prefix.
					BuildFullName();
					RaiseOnNameModified();
				}
			}
		}

    /// <summary>
    /// Get the full name of the item.
    /// The FullName is the concatenation of all the parent group names of the item plus the item name.
    /// </summary>
    public string FullName {
			get { return _FullName; }
		}

    /// <summary>
    /// Specification of the properties of an object of the SymbolsListItem class by an MultiLanguageString object
    /// </summary>
    public virtual MultiLanguageString Comment {
			get { return _Comment; }
		}

    /// <summary>
    /// True if some changes have been made to the object, false other wise
    /// </summary>
    public bool ModifiedFlag {
			get { return _ModifiedFlag; }
			internal set {
				if (_ModifiedFlag != value){
					_ModifiedFlag = value;
					// Only a change to false notifies listeners directly, while a change to true
					// is reported through HasBeenModified.
					if(!_ModifiedFlag)
						WhenItemModified(this);
				}
			}
		}

    /// <summary>
    /// A reference to an object like a UI or a UI specialised class...
    /// Mainly used by automatic testing purpose
    /// </summary>
    public Object ReferenceTag { get; set; }

		/// <summary>
		/// Specification of an extension that relates to the object.
		/// </summary>
		public IItemExtension ItemExtension {
			get { return _ItemExtension; }

			set {
				// only when no Factory is known (library used independently of extension) and Item Extension creation done exernally
				if (_AttachedToLink.ReadOnly) {
	        if (_ItemExtension == null) {
	          throw new SymbolsSharingException("ItemExtension property can't be set because the Extension module do not handle ItemExtension.");
	        }
	        if (value == null) { throw new SymbolsSharingException("ItemExtension property can't be null because the Extension module provided one."); }
	        if (_ItemExtension != value) {
	          // Do a new, temporary, sub-item attribution, so that in event we know the right owner !
	          _ItemExtension.OnModified -= WhenItemExtensionChanged;
						_ItemExtension.Owner = null;

						value.CloneFrom(_ItemExtension);
						_ItemExtension = value;

						_ItemExtension.Owner = this;
	          _ItemExtension.OnModified += WhenItemExtensionChanged;

	          WhenItemExtensionChanged(this);
	        }
				} else {
	        if (_ItemExtension != value) {
	          if (_ItemExtension != null) {
	            _ItemExtension.OnModified -= WhenItemExtensionChanged;
	            _ItemExtension.Owner = null;
	          }
	          if (value != null) {
	            // A replacement extension inherits the old one's state, and setting null detaches
	            // the old one.
	            if (_ItemExtension != null)
	              value.CloneFrom(_ItemExtension);
	            _ItemExtension = value;
	            _ItemExtension.Owner = this;
	            _ItemExtension.OnModified += WhenItemExtensionChanged;
	          } else {
	            // Here _ItemExtension is non-null, because value is null and differs from the
	            // current extension.
	            _ItemExtension.Owner = null;
	            _ItemExtension = null;
	          }
	          WhenItemExtensionChanged(this);
	        }
				}
			}
		}

		/// <summary>
		/// Specification of the signature that is associated to the object. The application using this library should respect the format of the string returned by this property.
		/// </summary>
		public Object Signature {
			get { return _Signature; }
			set {
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);
				if (_Signature != null) {
					// Equality is tested with Equals, not by reference, so an equal replacement
					// object is ignored and no event fires.
					if (!_Signature.Equals(value)) {
						_Signature = value;
						if (OnSignatureChanged != null) OnSignatureChanged(this);
						HasBeenModified();
					}
				} else {
					if (value != null) {
						_Signature = value;
						if (OnSignatureChanged != null) OnSignatureChanged(this);
						HasBeenModified();
					}
				}
			}
		}

    /// <summary>
    /// This navigating property value is False on the following two cases:
    /// 1) The item is a Symbol (the fallback Group)
    /// 2) The item is a SymbolList (the fallback SymbolBag)
    /// You can use Symbols.Add, Symbols.CopyTo,  SymbolBags.Add or SymbolBags.CopyTo safely 
    /// because those functions do check those two poorly designed objects.
    /// The true case is defined for the groups and the links.
    /// </summary>
    public virtual bool ManageSubElements {
			get { return false; }
    }

		public virtual OriginType Origin {
			get { return _Origin; }

			set {
				if( _AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (_Origin != value) {
					_Origin = value;
					if(OnOriginChanged != null)OnOriginChanged(this);
					HasBeenModified();
				}
			}
		}

		public bool OwnerIsChanging { get { return _OwnerIsChanging; } }

		public SymbolsListItem CopyToSymbolsLink(ISymbolsLink DestinationLink) {
			if (DestinationLink == null)
				throw new ArgumentNullException("DestinationLink","DestinationLink cannot be null!");
			if (_AttachedToLink == DestinationLink)
				throw new ArgumentException("DestinationLink cannot be the same as attached link!","DestinationLink");

			// The clone takes a fresh ID in the destination, and the clone itself may already
			// insert it.
			SymbolsListItem xNewItem = Clone(DestinationLink, null);

			DestinationLink.Symbols.Add(xNewItem);

			return xNewItem;
		}


		public SymbolsListItem CopyToSymbolsGroup(SymbolsGroup DestinationGroup) {
			SymbolsListItem xNewItem;

			if (DestinationGroup == null) {
				// With a null destination group, the clone goes to the top level of this same
				// link.
				xNewItem = Clone(_AttachedToLink, null);
			} else {
				ValidateDestinationGroup(DestinationGroup);
				xNewItem = Clone(DestinationGroup.AttachedToLink, DestinationGroup);
			}
			return xNewItem;
		}
		#endregion


		#region public overrides
    #region Equals and GetHashCode

		/// <summary>
		/// Function comparing this instance of SymbolsListItem with another object
		/// </summary>
		/// <param name="With">the object to compare with</param>
		/// <returns>true if the objects are equal</returns>
    public override bool Equals(Object With) {
      if (With == null) return false;
      var xOtherSLIItem = With as SymbolsListItem;
      if (xOtherSLIItem == null) return false;

			bool xIsEqual = (_ID == xOtherSLIItem._ID) && (_Name == xOtherSLIItem._Name) && _Comment.Equals(xOtherSLIItem._Comment);
			return xIsEqual;
    }
		
		public bool Equals(SymbolsListItem OtherSymbolItem) {
			return Equals((Object)OtherSymbolItem);
		}
		
		
		/// <summary>
		/// Function of showing the instance of SymbolsListItem as HashCode
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode() {
			// Only the values compared in Equals are hashed, so equal instances share a hash.
			int xHash = _ID.GetHashCode();

			// Include all the properties that participate with Equals
			if (!string.IsNullOrWhiteSpace(_Name))
				xHash += _Name.GetHashCode();

			xHash ^= _Comment.GetHashCode();
			return xHash;
		}
		#endregion


		public virtual void Dispose() {
			_Comment.OnModified -= RaiseOnCommentModified;
			_Comment.Dispose();
		}
    #endregion

    /// <summary>
    /// Virtual function to be overloaded by SymbolsGroup, it allows to scan all the content of a Group
    /// down to the last item within the child list of groups.
    /// This allows to look for potential name conflict in an effective manner.
    /// </summary>
    /// <param name="TheName">The name to search</param>
    /// <returns>True if found, false elsewhere</returns>
    public virtual bool IsSubElementIsUsingName(string TheName) {
			return false;
		}

    /// <summary>
    /// Virtual function to be overloaded by SymbolsGroup, it allows to scan all the content of a Group
    /// down to the last item within the child list of groups.
    /// </summary>
    /// <param name="TheObject">the object to search</param>
    /// <returns>True if found, false elsewhere</returns>
    public virtual bool SubElementContainsReferenceTo(Object TheObject) {
			// Any type that manages sub-elements must override this, so a missing override throws
			// instead of wrongly answering false.
			if(ManageSubElements)
				throw new InvalidOperationException("Bad Implementation of SubElementContainsReferenceTo in " + GetType().ToString());

			return false;
		}

    #region public events
    /// <summary>
    /// Event raised when the item Name has been modified by direct and explicit actions
    /// </summary>
    public event ItemCommonPropertiesEventHandler OnNameChanged;
		/// <summary>
		/// Event raised when the item Origine has been modified by direct and explicit actions
		/// </summary>
		public event ItemCommonPropertiesEventHandler OnOriginChanged;
		/// <summary>
		/// Event raised when the Comment has been modified by direct and explicit actions
		/// </summary>
		public event ItemCommonPropertiesEventHandler OnCommentChanged;
    /// <summary>
    /// Event raised when the Item has ben modified
    /// </summary>
    public event ItemCommonPropertiesEventHandler OnItemModified;
		/// <summary>
		/// Event raised when the object's signature is attributed/modified
		/// </summary>
		public event ItemCommonPropertiesEventHandler OnSignatureChanged;
		/// <summary>
		/// Event raised when the object's ItemExtension is attributed/modified
		/// </summary>
		public event ItemCommonPropertiesEventHandler OnItemExtensionChanged;
    #endregion

    #region protected methods
    protected abstract void ValidateIDChange(string WithCandidateID);
		protected abstract void ValidateDestinationGroup(SymbolsGroup DestinationGroup);
    protected abstract void BuildFullName();

    #endregion

    #region internal methods
    internal void UpdateAfterOwnerAdded() {
			BuildFullName();
		}

    internal virtual void CloneFrom(SymbolsListItem FromItem) {
			// CloneFrom requires the same ID, which is why InternalSimpleCloneTo creates the
			// target with the source ID first.
			if (_ID != FromItem._ID)
				throw new CloneOperationException("Can't CloneFrom SymbolsListItem with Different ID");

			// The name goes through the setter, so its uniqueness and IEC checks apply and can
			// throw.
			Name = FromItem._Name;
			// The full name is copied as stored, overriding what the Name setter just built.
			_FullName = FromItem._FullName;
			Origin = FromItem._Origin;

			Signature = FromItem._Signature;
			Comment.CloneFrom(FromItem.Comment);
			if (FromItem.ItemExtension != null) {
        ItemExtension = FromItem._ItemExtension.GetNewClone();
			}
    }

		internal virtual void CopyPropertiesFrom(SymbolsListItem FromItem) {
			Origin = FromItem._Origin;
			Signature = FromItem._Signature;
			Comment.CloneFrom(FromItem.Comment);
		}

		internal virtual void ResetModifiedFlag() {
			ModifiedFlag = false;
		}
		#endregion


		#region protected and internal collaboration methods
		protected void RaiseOnCommentModified() {
			if (OnCommentChanged != null) OnCommentChanged(this);
			HasBeenModified();
		}

		protected void RaiseOnNameModified() {
			if (OnNameChanged != null) OnNameChanged(this);
			HasBeenModified();
		}

		protected void HasBeenModified() {
			// OnItemModified fires only on a change from unmodified to modified, so repeated edits
			// notify once until the flag is reset.
			bool xPreviousState = _ModifiedFlag;

			_ModifiedFlag = true;

			// While notifications are suspended, only the fact that a change happened is recorded.
			if (_AvoidMultipleNotification) {
				_MultipleNotification = true;
				return;
			}

			if (!xPreviousState && OnItemModified != null)
				OnItemModified(this);
		}


		protected void WhenItemModified(SymbolsListItem TheItem) {
			if (OnItemModified != null) OnItemModified(this);
		}

		protected virtual bool IsAnotherItemUseTheName(string TheName) {
			return false;
		}

		protected virtual bool AvoidMultipleNotification {
			set {
				if (_AvoidMultipleNotification != value) {
					_AvoidMultipleNotification = value;

					if (_AvoidMultipleNotification) {
						_ModifiedFlagBefoerAvoidMultipleNotification = ModifiedFlag;
						_MultipleNotification = false;
					}
					else {
						// When suspension ends, one notification is sent only if the item was
						// unmodified at the start and something changed in between.
						if (_MultipleNotification && !_ModifiedFlagBefoerAvoidMultipleNotification)
							WhenItemModified(this);
						_MultipleNotification = false;
					}
				}
			}
		}
		#endregion


		#region Private Methods
		private bool IsNewNameAlreadyUsedInSymbolsLink(string TheNewName) {
			foreach (var xSymbol in _AttachedToLink.Symbols) {
				if (xSymbol.Name == TheNewName)
					return true;

				if (xSymbol.IsSubElementIsUsingName(TheNewName))
					return true;
			}
			return false;
		}

		#endregion


		#region Events Managment

		private void WhenItemExtensionChanged(IItemCommonProperties TheItem) {
			if (OnItemExtensionChanged != null) OnItemExtensionChanged(this);
			HasBeenModified();
		}
		#endregion
	}
}
