/*
 * Represents a named group of symbols inside a symbols link. Each group owns a child SymbolList,
 * gets its ID from the link's ID generator, and places itself either in its parent group's list
 * or, with no parent, in the link's top-level list. Changes in the child list are passed on as
 * OnGroupContentModified and declared to the link. Moving a group through ParentGroup takes it out
 * of the old owner list, rebuilds FullName and adds it to the new owner list, rolling back if that
 * add fails. Remove clears the content and detaches the group, and Dispose then releases the ID.
 */
using System;	// Exception
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.DataExtension;
using System.Diagnostics.CodeAnalysis; // for the SuppressMessage Attribute, used by Sonar, which ignores pragma

namespace JaldeMex.SymbolSharing {
	public class SymbolsGroup : SymbolsListItem {

		/// <summary>
		/// Child items of this group; every constructor creates it and subscribes to its events
		/// before the group is placed in an owner list.
		/// </summary>
		private readonly SymbolList _SymbolList;
		/// <summary>
		/// Null means the group sits directly in the link's Symbols list rather than inside another
		/// group.
		/// </summary>
		private SymbolsGroup _ParentGroup;
		/// <summary>
		/// False until a constructor has placed the group in its owner list; the ParentGroup setter
		/// only removes from and adds to owner lists while it is true, and Remove and Dispose reset
		/// it.
		/// </summary>
		private bool _GroupOwnerInitialized;
		/// <summary>
		/// Makes a second Dispose call return at once.
		/// </summary>
		private bool _Disposed = false;

		/// <summary>
		/// The ID comes from UseNextSymbolsGroupID, which is handed this group; this constructor
		/// does not call BuildFullName.
		/// </summary>
		public SymbolsGroup(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup) : base(AttachedToLink) {
			_IDCacheType = IDCacheType.SymbolGroup;
			_ID = _AttachedToLink.IdGenerator.UseNextSymbolsGroupID(this);
			_SymbolList = new SymbolList(AttachedToLink, this);
			SubscribeToSymbolListEvents();

			_ParentGroup = TheParentGroup;
			if (_ParentGroup != null) {
				if(TheParentGroup.AttachedToLink!=_AttachedToLink)
					throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");
				// _ParentGroup is assigned first, so if the parent's list reports the addition,
				// its handler sets ParentGroup to the same parent and the setter does nothing.
				_ParentGroup.Symbols.InternalAdd(this);
			}else{
				_AttachedToLink.Symbols.InternalAdd(this);
			}

			// Set last, so the setter's owner-list moves only apply to a group that is already in
			// a list.
			_GroupOwnerInitialized = true;
    }

		/// <summary>
		/// The base constructor checks that WithName is not null or empty; a null WithID gets a
		/// generated ID, while an explicit ID is rejected if the generator already knows it.
		/// </summary>
		public SymbolsGroup(ISymbolsLink AttachedToLink,SymbolsGroup TheParentGroup,string WithID,string WithName) : base(AttachedToLink,WithName,IDCacheType.SymbolGroup) {
			if(WithID == null)
				_ID = _AttachedToLink.IdGenerator.GetNextSymbolsGroupID();
			else{
				if(_AttachedToLink.IdGenerator.SymbolsGroupIDExist(WithID))
					throw new ItemIDException("SymbolsGroupIDCache already contains data type group ID: " + WithID);
				_ID = WithID;
			}
			_AttachedToLink.IdGenerator.CacheSymbolsGroupID(_ID,this);

			_SymbolList = new SymbolList(AttachedToLink,this);
			SubscribeToSymbolListEvents();

			_ParentGroup = TheParentGroup;
			if(_ParentGroup != null) {
				if(TheParentGroup.AttachedToLink != _AttachedToLink)
						throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");
				_ParentGroup.Symbols.InternalAdd(this);
			}else{
				_AttachedToLink.Symbols.InternalAdd(this);
			}

			// Called after the parent is set, so the name includes the parent chain: parent
			// FullName "Motors" and name "Speed" give "Motors.Speed".
			BuildFullName();

			_GroupOwnerInitialized = true;
    }

    /// <summary>
    /// Create a new SymbolsGroup.
    /// </summary>
    /// <param name="AttachedToLink">The attached link.</param>
    /// <param name="TheParentGroup">The parent group, if any.</param>
    /// <param name="WithID">The ID for the new Group or null.</param>
    public SymbolsGroup(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, string WithID) : base(AttachedToLink) {
			// This constructor takes no name, so the base sets none; the ID is chosen and cached
			// as in the constructor above.
			_IDCacheType = IDCacheType.SymbolGroup;

      if (WithID == null)
        _ID = _AttachedToLink.IdGenerator.GetNextSymbolsGroupID();
      else {
        if (_AttachedToLink.IdGenerator.SymbolsGroupIDExist(WithID))
          throw new ItemIDException("SymbolsGroupIDCache already contains Symbol group ID: " + WithID);
        _ID = WithID;
      }
      _AttachedToLink.IdGenerator.CacheSymbolsGroupID(_ID, this);

      _SymbolList = new SymbolList(AttachedToLink, this);
      SubscribeToSymbolListEvents();

      _ParentGroup = TheParentGroup;
      if (_ParentGroup != null) {
        if (TheParentGroup.AttachedToLink != _AttachedToLink)
          throw new SymbolsSharingException("This Goup doesn't belong to same link than its Parent");
        _ParentGroup.Symbols.InternalAdd(this); 
			}else{
				_AttachedToLink.Symbols.InternalAdd(this); 
			}

      _GroupOwnerInitialized = true;
    }


		#region Public properties
		/// <summary>
		/// The list of the Symbols contained in the group
		/// </summary>
		public SymbolList Symbols { get { return _SymbolList; } }

		/// <summary>
		/// The parent group.
		/// </summary>
		public SymbolsGroup ParentGroup { 
			get { return _ParentGroup; } 
			set { if (_AttachedToLink.ReadOnly) {
                throw new LinkAccessException(_AttachedToLink);
            }
            // Assigning the current parent again raises no events and leaves the modified flag
            // unchanged.
            if (_ParentGroup != value) {
              // OwnerIsChanging reports true until the move ends; the rollback path clears it too
              // before rethrowing.
              _OwnerIsChanging = true;

              // While false, only the field and the full name change and no list is touched.
              if (_GroupOwnerInitialized) {
                if (_ParentGroup != null)
                  _ParentGroup.Symbols.Remove(this);
                else
                  _AttachedToLink.Symbols.Remove(this);
              }

              // Kept so a failed Add can restore the previous owner.
              SymbolsGroup OldParentGroup = _ParentGroup;
              _ParentGroup = value;

              BuildFullName();

              // The group is added to the new owner only after BuildFullName, so listeners on the
              // new list see the updated full name. If Add throws, the group goes back to its old
              // parent and list before the exception is rethrown.
              if (_GroupOwnerInitialized) {
                try {
                  if (_ParentGroup != null)
                    _ParentGroup.Symbols.Add(this);
                  else
                    _AttachedToLink.Symbols.Add(this);
                } catch {
                  _ParentGroup = OldParentGroup;
                  BuildFullName();
                  if (_ParentGroup != null)
                    _ParentGroup.Symbols.InternalAdd(this, false);
                  else
                    _AttachedToLink.Symbols.InternalAdd(this, false);
                  _OwnerIsChanging = false;
                  throw;
                }
					
				_GroupOwnerInitialized = true;
				}

              // Raised only once the group is in its new list with its new full name.
              if (OnParentGroupChanged != null) OnParentGroupChanged(this);
              HasBeenModified();

              _OwnerIsChanging = false;
            }
          
			}
		}

		/// <summary>
		/// Tells callers that this item holds sub-elements, unlike a single symbol.
		/// </summary>
		public override bool ManageSubElements {
			get { return true; }
     }
     #endregion


      #region public methods
      /// <summary>
      /// Remove a group and its content, and release the Id. 
      /// This method will trigger all events related to SymbolList removal and the group's Removing.
      /// </summary>
      public override void Remove() {
			// Content is cleared first, while the group is still attached, then the group leaves
			// its owner; the flag is reset so Dispose does not remove it a second time.
			if (_SymbolList != null)
				_SymbolList.Clear();

			if(_ParentGroup!=null)
				_ParentGroup.Symbols.Remove(this);
			else
				_AttachedToLink.Symbols.Remove(this);
			
			_GroupOwnerInitialized = false;
			Dispose();
		}

		public override void Dispose () {
			if(_Disposed)
				return;

			// Handlers are still subscribed here; when reached through Remove, the content has
			// already been cleared.
			if (OnGroupRemoving != null) OnGroupRemoving(this);
			// Unsubscribing before Clear stops the clearing below from raising
			// OnGroupContentModified or declaring link changes.
			UnSubscribeToSymbolListEvents();

			if (_SymbolList.AttachedToLink != null) {
				_SymbolList.Clear();
				_SymbolList.Dispose();
			}

			// Frees the ID in the generator, so the same ID can be passed to a constructor again
			// afterwards.
			_AttachedToLink.IdGenerator.ReleaseSymbolsGroupID(_ID);

			if(_GroupOwnerInitialized) {
				if (_ParentGroup != null) {
					// Removal is skipped while the owner list reports InternalDispose.
					if (!_ParentGroup.Symbols.InternalDispose){
						_ParentGroup.Symbols.Remove(this);
					}
				}else{
					if (!_AttachedToLink.Symbols.InternalDispose){
						_AttachedToLink.Symbols.Remove(this);
					}
				}
				_GroupOwnerInitialized = false;
			}

			// Must be after Remove, since the SymbolListElementDeleted uses that test to disambiguate
			// normal call from interanl Symbols.Clear(null, true, false) deletion operation
			_ParentGroup = null;

			// The base disposes the comment and detaches its handler.
			base.Dispose();
			_Disposed = true;
		}
		#endregion


		#region public overrides
		[SuppressMessage("Sonar (c#:S107)", "Sonar S107 false warning is because we need a base.GetHasCode which is not available in IItemCommonProperties ", Justification = "We need a base.GetHasCode which is not available in IItemCommonProperties")]
    public override int GetHashCode() {
      // Adds the parent's ID to the base hash of ID, Name and Comment, in line with Equals, which
      // also requires the same parent ID.
      int xHash = base.GetHashCode();
      if (_ParentGroup != null) xHash ^= _ParentGroup.ID.GetHashCode();
      return xHash;
    }

		[SuppressMessage("Sonar (c#:S107)", "Sonar S107 false warning is because we need a base.Equals which is not available in IItemCommonProperties", Justification = "We need a base.Equals which is not available in IItemCommonProperties")]
		public override bool Equals(Object With) {
      if (With == null) return false;
      var xOtherGroup = With as SymbolsGroup;
      if (xOtherGroup == null) return false;

      bool xIsEqual = base.Equals(With);

      if (xIsEqual) {
        // Both parents null counts as equal; if only one is null the groups differ.
        if ((_ParentGroup != null) || (xOtherGroup._ParentGroup != null)) {
          if ((_ParentGroup != null) && (xOtherGroup._ParentGroup != null))
            xIsEqual &= (_ParentGroup.ID == xOtherGroup._ParentGroup.ID);
          else
            return false;
        }
			}

			// The child lists are compared only when ID, name, comment and parent already match.
			if (xIsEqual)
				xIsEqual &= _SymbolList.Equals(xOtherGroup._SymbolList);

			return xIsEqual;
    }
		#endregion


		/// <summary>
		/// Checks the Name of direct children only and does not recurse into subgroups.
		/// </summary>
		public override bool IsSubElementIsUsingName(string TheName) {
			bool xFound = false;

			foreach (SymbolsListItem xElem in _SymbolList)
				if (xElem.Name == TheName) {
					xFound = true;
					break;
				}

			return xFound;
		}

		/// <summary>
		/// Matches by reference among direct children only.
		/// </summary>
		public override bool SubElementContainsReferenceTo(object TheObject) {
			bool xFound = false;

			foreach (SymbolsListItem xElem in _SymbolList)
				if (xElem == TheObject) {
					xFound = true;
					break;
				}

			return xFound;
		}

    /// <summary>
    /// Clone all the group content to another SymbolsLink objet
    /// To be used with cautions, only within the UtilityLibrary
    /// </summary>
    /// <param name="DestinationLink"></param>
    public void SimpleCloneTo(ISymbolsLink DestinationLink) {
      // The 'as' cast yields null when the link is not an InternalSymbolsLink.
      InternalSimpleCloneTo(DestinationLink as InternalSymbolsLink);
    }


    #region Public events
    public event SymbolsGroupEventHandler OnParentGroupChanged;
		public event SymbolsGroupEventHandler OnGroupContentModified;
		public event SymbolsGroupEventHandler OnGroupRemoving;
		#endregion


		protected override bool IsAnotherItemUseTheName(string TheName) {
			// Name clashes are only checked when the link enforces unique data-type names, by
			// looking up a group with that name in the ID generator.
			return (_AttachedToLink as IInternalSymbolsLink).EnsureUniqueDataTypeNames ? (_AttachedToLink.IdGenerator.FindSymbolsGroup(TheName) != null) : false;
		}


		internal override void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver) {
			throw new NotSupportedException("CopyTo is not supported by SymbolsGroup");
		}


		/// <summary>
		/// A null destination link falls back to the parent group's link. The copy gets a new ID
		/// and takes this group's name and comment, but not its content.
		/// </summary>
		internal override SymbolsListItem Clone(ISymbolsLink DestinationLink, SymbolsGroup TheParentGroup) {
			if (DestinationLink == null) {
				if (TheParentGroup != null)
					DestinationLink = TheParentGroup.AttachedToLink;
				else
					throw new CloneOperationException("Clone(ISymbolsLink DestinationLink,SymbolsGroup TheParentGroup) can't be called with both null parameter");
			}
			var xNewGroup = new SymbolsGroup(DestinationLink, TheParentGroup);
			xNewGroup.Name = _Name;
			xNewGroup.Comment.CloneFrom(_Comment);
			return xNewGroup;
		}


		/// <summary>
		/// Missing ancestors are cloned into the destination first, so the parent exists there with
		/// the same ID before this group is created with this group's ID and name.
		/// </summary>
		internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink) {
			SymbolsGroup xDestParentGroup = null;
			if (_ParentGroup != null) {
				xDestParentGroup = DestinationLink.IdGenerator.GetSymbolsGroupAssociatedToID(_ParentGroup.ID);
				if (xDestParentGroup == null) {
					_ParentGroup.SimpleCloneTo(DestinationLink);
					xDestParentGroup = DestinationLink.IdGenerator.GetSymbolsGroupAssociatedToID(_ParentGroup.ID);
				}
			}
			var xNewGroup = new SymbolsGroup(DestinationLink, xDestParentGroup, _ID, _Name);
			xNewGroup.CloneFrom(this);
		}


		internal virtual void CopyPropertiesFrom(SymbolsGroup SourceSymbolsGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver) {
			// Takes the part of this name beyond the source name's length: "MotorsCopy" with
			// source "Motors" gives "Copy". String.Remove throws if this name is shorter than the
			// source's name.
			string xFullNamePortion = _Name.Remove(0, SourceSymbolsGroup.Name.Length);

			// Copies Origin, Signature and Comment; sub-elements follow below.
			base.CopyPropertiesFrom(SourceSymbolsGroup);

			// But we must copy sub elements, after ensuring current group is empty
			if (_SymbolList.Count > 0)
				throw new InvalidOperationException("The group already contains Symbols");

			// Each source item is copied as a new item into this group, passing the name portion
			// computed above.
			foreach (var xSymbolItem in SourceSymbolsGroup.Symbols)
				DataCopy.CopyAsNewFrom(xSymbolItem, _AttachedToLink, this, xFullNamePortion, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
		}


		#region internal methods
		/// <summary>
		/// Children are reset before this group's own flag.
		/// </summary>
		internal override void ResetModifiedFlag() {
			if (_SymbolList != null) {
				foreach (SymbolsListItem xItem in _SymbolList)
					xItem.ResetModifiedFlag();
			}
			base.ResetModifiedFlag();
		}
		#endregion


		#region Protected methods
		protected override void ValidateDestinationGroup(SymbolsGroup DestinationGroup) {
			// Rejects copying into the group that is already this group's parent, comparing by ID.
			if ((ParentGroup != null) && (DestinationGroup.ID == ParentGroup.ID))
				throw new ArgumentException("DestinationGroup cannot be the same as parent Group.");
		}

		protected override void ValidateIDChange(string WithCandidateID) {
			if (_AttachedToLink.IdGenerator.SymbolsGroupIDExist(WithCandidateID))
				throw new ItemIDException("The ID '" + WithCandidateID + "' of the SymbolsGroup is already in use");
		}
		#endregion


		#region Private/internal collaboration methods
		/// <summary>
		/// A parent FullName "A.B" and name "C" give "A.B.C"; with no parent the full name is just
		/// the name.
		/// </summary>
		protected sealed override void BuildFullName() {// Sealed because it is called from an overloaded constructor
			if (_ParentGroup != null)
				_FullName = _ParentGroup.FullName + "." + _Name;
			else
				_FullName = _Name;
		}
		#endregion


		#region Private internal Events Managment
		private void SubscribeToSymbolListEvents() {
			_SymbolList.OnElementAdded += SymbolListElementAdded;
			_SymbolList.OnElementModified += SymbolListContentModified;
			// Removal is reported through the same handler as modification, so both count as
			// content changes.
			_SymbolList.OnElementRemoving += SymbolListContentModified;
		}

		private void UnSubscribeToSymbolListEvents() {
			_SymbolList.OnElementAdded -= SymbolListElementAdded;
			_SymbolList.OnElementModified -= SymbolListContentModified;
			_SymbolList.OnElementRemoving -= SymbolListContentModified;
		}

		/// <summary>
		/// The added element is given this group as its owner; any element that is not a group is
		/// cast to Symbol.
		/// </summary>
		private void SymbolListElementAdded(SymbolList TheList, IItemCommonProperties Element) {
			if (Element != null) {
				if (Element is SymbolsGroup)
					(Element as SymbolsGroup).ParentGroup = this;
				else
					(Element as Symbol).GroupOwner = this;
			}
			if (OnGroupContentModified != null) OnGroupContentModified(this);
		}

		private void SymbolListContentModified(SymbolList TheList, IItemCommonProperties Element) {
			if (OnGroupContentModified != null) OnGroupContentModified(this);
			// Unlike additions, modifications and removals are also declared to the link.
			_AttachedToLink.ContentModificationDeclaration();
		}
		#endregion
	}
}
