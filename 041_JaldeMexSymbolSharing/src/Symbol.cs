using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
	 /// <summary>
	 ///	 
	 ///	 Represent a symbol according to IEC61131 standard.
	 ///	  
	 /// <para>Access only by :</para>
	 /// <para> - <see cref="InternalSymbolsLink.Variables"/> of the root InternalSymbolsLink.</para>
	 /// <para> - <see cref="SymbolsGroup.GetChildByID(System.String)">SymbolsGroup.Symbols</see> of an encapsulating group.</para>
	 /// <para>Refer also to <see cref="ISymbolsLink"/> interface.</para>
	 ///  
	 ///	</summary>

	 public class Symbol : SymbolBase
	 {
		#region "Variables"
		
		private bool											_Synchronous = false;
		private bool											_SupportsSynchronousProperty = false;
		private SymbolsGroup									_ParentGroup = null;
		private bool											_GroupOwnerInitialized = false;
		
		#endregion

		#region "Events"

		SymbolsListItemEventHandler								_evtOnSynchronousChanged = null;
		SymbolsListItemEventHandler								_evtOnSupportsSynchronousChanged = null;
		SymbolsListItemEventHandler								_evtOnGroupOwnerChanged = null;

		#endregion

		#region "Constructors/Destructor"

		/// <summary>
		/// Every public constructor routes into one of the two full constructors, so the read-only
		/// check, ID registration and insertion into a list happen exactly once per instance.
		/// </summary>
		public Symbol(ISymbolsLink AttachedToLink) : this(AttachedToLink, null, null, null, false, DataTypeKind.Invalid, false)
		{
		}

		/// <summary>
		/// TheParentGroup is passed on, so the symbol lands in the given group, or in the root list
		/// of the link when it is null.
		/// </summary>
		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup) : this(AttachedToLink, TheParentGroup, null, null, false, DataTypeKind.Invalid, false)
		{
		}

		public Symbol(ISymbolsLink AttachedToLink, string WithID, string WithName) : this(AttachedToLink, null, WithID, WithName, true, DataTypeKind.Invalid, false)
		{
		}

		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, string WithID, string WithName) : this(AttachedToLink, TheParentGroup, WithID, WithName, true, DataTypeKind.Invalid, false)
		{
		}

		public Symbol(ISymbolsLink AttachedToLink, DataTypeKind WithTypeKind, string WithName) : this(AttachedToLink, null, null, WithName, true, WithTypeKind, true)
		{
		}

		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, DataTypeKind WithTypeKind) : this(AttachedToLink, TheParentGroup, null, null, false, WithTypeKind, true)
		{
		}

		public Symbol(ISymbolsLink AttachedToLink, DataTypeBase WithDataType, string WithName) : this(AttachedToLink, null, WithDataType, WithName)
		{

		}

		/// <summary>
		/// TheParentGroup is passed on here too, so the symbol is added to the given group, or to
		/// the root list of the link when it is null.
		/// </summary>
		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, DataTypeBase WithDataType) : this(AttachedToLink, TheParentGroup, WithDataType, null)
		{
	
		}

		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, DataTypeKind WithTypeKind, string WithName) : this(AttachedToLink, TheParentGroup, null, WithName, true, WithTypeKind, true)
		{
		}

		/// <summary>
		/// Order matters: the ID is taken before the name check, the type is attached before the
		/// name is set, and the symbol is added to a list only after every check has passed. A
		/// throw after the ID is taken leaves that ID registered to an instance that sits in no
		/// list.
		/// </summary>
		public Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, DataTypeBase WithDataType, string WithName) : base(AttachedToLink)
		{
			if (AttachedToLink.ReadOnly)
			{
				throw new LinkAccessException(AttachedToLink);
			}

			if (WithDataType == null)
			{
				throw new ArgumentNullException("WithDataType");
			}
			
			_IDCacheType = IDCacheType.Symbol;

			// A new ID is always generated in this constructor; there is no overload taking both a
			// DataTypeBase and a chosen ID.
			_ID = _AttachedToLink.IdGenerator.UseNextSymbolID(this);

			_DataTypeKind = DataTypeBase.ConvertAsDataTypeKind(WithDataType.Kind);

			_AttachedType = WithDataType;

			// Before setting Name as AttachedType has to be set first
			if (IsAnotherItemUseTheName(WithName, TheParentGroup))
			{
				throw new SymbolsSharingException("Specified Name already exists in the attached ISymbolsLink!");
			}

			// The IEC name rule is applied only when the link publishes, and a null name skips it,
			// so a nameless symbol is accepted here.
			if (_AttachedToLink.IsPublisher && (WithName != null) && !Utility.Utilities.IsItemNameIECCompatible(WithName) )
			{
				throw new SymbolsSharingException("Name is not IEC61131 compliant");
			}

			_Name = WithName;

			ValidateTypeFromAttachedType();

			if (TheParentGroup == null)
			{
				_AttachedToLink.Symbols.InternalAdd(this);
			}
			else
			{
				if (TheParentGroup.AttachedToLink != _AttachedToLink)
				{
					throw new SymbolsSharingException("This Symbol doesn't belong to same link than its Parent");
				}

				TheParentGroup.Symbols.InternalAdd(this);
			}

			// Set only after the symbol is in a list, so GroupOwner changes made during
			// construction do not try to remove it from a list it is not yet in.
			_GroupOwnerInitialized = true;

			_ValueModificationRate = new ValueModificationRate();
			AttachToValueModificationRate();
		}

		/// <summary>
		/// CheckName false leaves _Name null and skips both the uniqueness and IEC checks.
		/// UseTypeKind false leaves the type kind at its default and skips validation.
		/// </summary>
		private Symbol(ISymbolsLink AttachedToLink, SymbolsGroup TheParentGroup, string WithID, string WithName, bool CheckName, DataTypeKind WithTypeKind, bool UseTypeKind) : base (AttachedToLink)
		{
			if (AttachedToLink.ReadOnly)
			{
				throw new LinkAccessException(AttachedToLink);
			}
			
			_IDCacheType = IDCacheType.Symbol;

			// A null or empty WithID asks the generator for a fresh ID. A given ID must be unused
			// and is cached against this instance so lookups by ID find it.
			if (string.IsNullOrEmpty(WithID))
			{
				_ID = _AttachedToLink.IdGenerator.UseNextSymbolID(this);
			}
			else
			{
				if (_AttachedToLink.IdGenerator.SymbolIDExist(WithID) == true)
				{
					throw new ItemIDException("Another Symbol has already the ID: " + WithID);
				}
				else
				{
					_ID = WithID;
					_AttachedToLink.IdGenerator.CacheSymbolID(_ID, this);
				}
			}
			if (UseTypeKind)
			{
				if (WithTypeKind == DataTypeKind.Invalid)
				{
					throw new SymbolsSharingException("DataType is Invalid");
				}
				else if (WithTypeKind > DataTypeKind.ENUM64)
				{
					// can't be a complex type.
					throw new SymbolsSharingException("DataType can't be a complex one");
				}
			}

			if (CheckName)
			{
				if (IsAnotherItemUseTheName(WithName, TheParentGroup))
				{
					throw new SymbolsSharingException("Specified Name already exists in the attached ISymbolsLink!");
				}
				
				// Unlike the other full constructor, a null name is not exempt here, so the result
				// depends on how IsItemNameIECCompatible treats null.
				if (_AttachedToLink.IsPublisher && !Utility.Utilities.IsItemNameIECCompatible(WithName) )
				{
					throw new SymbolsSharingException("Name is not IEC61131 compliant");
				}

				_Name = WithName;
			}

			if (UseTypeKind)
			{
				_DataTypeKind = WithTypeKind;

				ValidateTypeFromDataTypeKind();
			}

			if (TheParentGroup == null)
			{
				_AttachedToLink.Symbols.InternalAdd(this);
			}
			else
			{
				if (TheParentGroup.AttachedToLink != _AttachedToLink)
				{
					throw new SymbolsSharingException("This Symbol doesn't belong to same link than its Parent");
				}

				TheParentGroup.Symbols.InternalAdd(this);
			}

			_GroupOwnerInitialized = true;
			
			_ValueModificationRate = new ValueModificationRate();

			AttachToValueModificationRate();
		}

		#endregion 

		#region "Public properties"


		/// <summary>
		/// The type kind this instance is attached to.
		/// </summary>
		public sealed override DataTypeBase AttachedType
		{
			get
			{
			    return base.AttachedType;
			}
			set
			{
				// The getter of Synchronous also reads the attached type, but this compares only
				// the local flag, so the event is raised only when the base setter changes
				// _Synchronous.
				bool							OldSynchronousValue = _Synchronous;

				base.AttachedType = value;

				if (OldSynchronousValue != _Synchronous)
				{
					AttachedTypeOnSynchronousChanged(null);
				}
			}
		}

		/// <summary>
		/// Gets or sets the user visible type name. read/write
		/// </summary>
		public sealed override string UserVisibleTypeName
		{
			get
			{
				return base.UserVisibleTypeName;
			}

			set
			{
				if (_AttachedToLink.ReadOnly)
				{
					throw new LinkAccessException(_AttachedToLink);
				}
				
				if (_UserVisibleTypeName != value)
				{
					_UserVisibleTypeName = value;
					RaiseOnUserVisibleTypeNameModified();
					HasBeenModified();
				}
			}
		}

		/// <summary>
		///  <para>This property is valid only if <see cref="SupportsSynchronousProperty"/> return true.</para>
		///  <para>When the data type supports the synchronous property (for hardware variables only) you can use this property to indicate if the value should be "forced to be written/read".</para>
		/// </summary>
		public bool Synchronous
		{
		    get
		    {
                if (_AttachedType != null)
                {
                    // Effective value is an OR: a type that is synchronous makes every symbol of
                    // it synchronous, whatever the local flag holds.
                    return _AttachedType.Synchronous || _Synchronous;
                }
                else
                {
                    return _Synchronous;
                }
            }
		    set
		    {
		        if (_AttachedToLink.ReadOnly)
		        {
		            throw new LinkAccessException(_AttachedToLink);
                }

		        // Only the local flag is compared; setting false while the attached type is
		        // synchronous still raises the event, yet the getter keeps returning true.
		        if (_Synchronous != value)
                {
                    _Synchronous = value;
                    AttachedTypeOnSynchronousChanged(null);
                }
		    }
		}

		/// <summary>
		///  <para>When the symbol belongs to INPUT or OUPUT hardware variables, tell if this symbol can be changed to support the <see cref="Synchronous"/> property (USE/NO_USE) </para>
		///  <para>for more information about synchronous property see <a href="../../../Documentation/Internal links/hwvariablesdefinition.html#synchronous">here</a></para>
		/// </summary>
		/// <returns>True when the synchronous property is available for this variable</returns>
		public bool SupportsSynchronousProperty
		{
			get
			{
				return _SupportsSynchronousProperty;
			}
		}

		/// <summary>
		/// <para>Get or set the encapsulating group the Symbol belongs to, Null when the Symbol isn't associated to any group.</para>
		/// <para>Should be Null when the symbol belongs to a DataType</para>
		/// </summary>
		public SymbolsGroup GroupOwner
		{
			 get
			 {
				 return _ParentGroup;
			 }

			 set
			 {
				if (_AttachedToLink.ReadOnly)
				{
					throw new LinkAccessException(_AttachedToLink);
				}

				if ((value != null) && (value.AttachedToLink != _AttachedToLink))
				{
					throw new SymbolsSharingException("Current Symbol doesn't belong to same SymbolLink that the SymbolsGroup");
				}


				if (_ParentGroup != value)
				{

					// Suppresses OnElementModified in the owning SymbolList while the symbol is
					// moved, so the remove and add below do not each report a modification.
					_OwnerIsChanging = true;

					SymbolsGroup			OldParentGroup = _ParentGroup;

					if (_GroupOwnerInitialized)
					{
						if (_ParentGroup != null)
						{
							// Uses Remove and Add, not the internal variants, so list events fire
							// and the name and reference checks of Add run against the new
							// container.
							_ParentGroup.Symbols.Remove(this);
						}
						else
						{
							_AttachedToLink.Symbols.Remove(this);
						}
					}

					_ParentGroup = value;

					// Rebuilt before adding to the new list so the full name, and those of
					// sub-symbols, already hold the new parent path when OnElementAdded fires.
					BuildFullName();

					if (_GroupOwnerInitialized)
					{
						try
						{
							if (_ParentGroup != null)
							{
								// If Add throws on a duplicate name or reference, the symbol is
								// put back in its old list with its old parent before rethrowing.
								_ParentGroup.Symbols.Add(this);
							}
							else
							{
								_AttachedToLink.Symbols.Add(this);
							}
						}
						catch
						{
							_ParentGroup = OldParentGroup;
							BuildFullName();
							if (_ParentGroup != null)
							{
								_ParentGroup.Symbols.InternalAdd(this, false);
							}
							else
							{
								_AttachedToLink.Symbols.InternalAdd(this, false);
							}
							_OwnerIsChanging = false;
							throw;
						}

						_GroupOwnerInitialized = true;
					}

					if (_evtOnGroupOwnerChanged != null)
					{
						_evtOnGroupOwnerChanged(this);
					}

					_OwnerIsChanging = false;

					HasBeenModified();
				}
			 }
		 }

		#endregion 

		#region "Public overridable properties"

		/// <summary>
		/// <para>Gets or sets the String length for variable of type String or WString, zero otherwise</para>
		/// <para>For WString type the value is expressed in number of characters</para>
		/// </summary>
		public sealed override int StringLength
		{
			get
			{
				if (_AttachedType != null)
				{
					// For a named basic type the length comes from the type, so a value stored
					// locally through the setter is not returned for such symbols.
					if (_AttachedType.Kind == ComplexDataTypeKind.NamedBasicType)
					{
						return (_AttachedType as NamedBasicDataType).StringLength;
					}
					else
					{
					    return _StringLength;
                    }
				}
				else
				{
					return _StringLength;
				}
			}

			set
			{
                base.StringLength = value;
			}
		}
	
		#endregion 

		#region "Public overridable methods"

		/// <summary>
		/// Send a request for remove the symbol to the encapsulating group Symbols property or to attached link.
		/// </summary>
		public override void Remove()
		{
			SymbolList						ItemList;

			if (_ParentGroup != null)
			{
				ItemList = _ParentGroup.Symbols;
			}
			else
			{
				ItemList = _AttachedToLink.Symbols;
			}

			// Removing from the list first raises OnElementRemoving while the symbol is still
			// intact; Dispose then releases the ID.
			ItemList.Remove(this);

			Dispose();
		}
	
		/// <summary>
		/// <para>Clear everything about the Symbol... Doesn't Remove it from the list it belongs to!</para>
		///		<para>use Remove() instead</para>
		/// </summary>
		public override void Dispose()
		{
			if (_GroupOwnerInitialized)
			{
				if (_ParentGroup != null)
				{
					// When the containing list is clearing itself it owns the removal, so calling
					// Remove here would modify the dictionary it is clearing.
					if (!_ParentGroup.Symbols.InternalDispose)
					{
						_ParentGroup.Symbols.Remove(this);
						// to prevent subsequent calls to group.remove when it is itself being disposed
						_ParentGroup = null;
					}
				}
				else
				{
					if (!_AttachedToLink.Symbols.InternalDispose)
					{
						_AttachedToLink.Symbols.Remove(this);
					}
				}
			}

			// The ID is released last so it can be handed out again; any later lookup by this ID
			// returns nothing or a new symbol.
			if (!string.IsNullOrEmpty(_ID))
			{
				_AttachedToLink.IdGenerator.ReleaseSymbolID(_ID);
			}

			base.Dispose();
		}

		/// <summary>
		/// Gets a string that represents the Symbol
		/// </summary>
		public override string ToString()
		{
			return _Name + " (" + _DataTypeKind.ToString() + ")";
		}

		/// <summary>
		/// Gets the hash code for this instance
		/// </summary>
		public override int GetHashCode()
		{
			int						HashValue = base.GetHashCode();

			// Example: a kind with value 3 XORs 0x30000 into the hash, keeping small kind values
			// apart from the low bits of the base hash.
			HashValue ^= (int)_DataTypeKind << 16;

			// Complex kinds hash the type's ID, and simple kinds hash the visible type name.
			if ((_DataTypeKind > DataTypeKind.ENUM64) && _AttachedType != null)
			{
				HashValue += _AttachedType.ID.GetHashCode();
			}
			else
			{
				HashValue += UserVisibleTypeName.GetHashCode();
			}

			if (_ParentGroup != null)
			{
				HashValue += _ParentGroup.ID.GetHashCode();
			}

			if (_Synchronous)
			{
				HashValue++;
			}

			return HashValue;
		}

		/// <summary>
		/// Determine whether the specified Symbol is equal to another Symbol
		/// </summary>
		public override bool Equals(object With)
		{
			bool					Result;

			if (With == null)
			{
				return false;
			}

			// A non-Symbol argument gives null here, so the check below returns false.
			Symbol					Value = With as Symbol;

			if (Value == null)
			{
				return false;
			}

			// Compares the local _Synchronous and _StringLength, not the effective values from the
			// properties, which can also come from the attached type.
			Result = base.Equals(With) && _Synchronous == Value._Synchronous && _StringLength == Value._StringLength;

			if (Result)
			{
				// Parents match when both are absent, or when both exist and share an ID; one
				// present and one absent is unequal.
				if (_ParentGroup != null || Value._ParentGroup != null)
				{
					if (_ParentGroup != null && Value._ParentGroup != null)
					{
						Result &= _ParentGroup.ID == Value._ParentGroup.ID;
					}
					else
					{
						return false;
					}
				}
			}

			if (Result && _SubSymbols != null)
			{
				Result &= _SubSymbols.Equals(Value._SubSymbols);
			}

			return Result;
		}

		/// <summary>
		/// Clone the Symbol to the given DestinationLink with the exact same content including Name, ID 
		/// </summary>
		public void SimpleCloneTo(ISymbolsLink DestinationLink)
		{
			InternalSimpleCloneTo(DestinationLink as InternalSymbolsLink);
		}

		/// <summary>
		/// Atomic clone function, it preserve the Name and the Container properties of the destination Symbol, Directly copyFrom from the aimed Symbol with those Values.
		/// If the <paramref name="WithID" /> or the <paramref name="TheParentGroup" /> are null then their values will not be used to preserve id/structure integrity so beware!
		/// </summary>
		/// <param name="DestinationLink">Aimed encapsulating ISymbolsLink</param>
		/// <param name="WithID">Give a specific destination ID, not the standard new one</param>
		/// <param name="TheParentGroup">Aimed encapsulating SymbolsGroup</param>
		/// <returns>Return the cloned Symbol</returns>
		public Symbol AtomicCloneTo(ISymbolsLink DestinationLink, string WithID, SymbolsGroup TheParentGroup)
		{
			// Goes through the public constructor, so a null WithID takes a fresh ID and a name
			// that is already used in the target container throws before anything is copied.
			Symbol							Destination = new Symbol(DestinationLink, TheParentGroup, WithID, _Name);

			Destination.CloneFrom(this);

			return Destination;
		}

		#endregion 

		#region "Public overridable events"

		/// <summary>
		/// <para>Raised when synchronous attribute of the symbol has been modified.</para>
		/// <para>Refer to <see cref="SymbolsListItemEventHandler" /></para>
		/// </summary>
		public event SymbolsListItemEventHandler OnSynchronousChanged
		{
			add
			{
				_evtOnSynchronousChanged += value;
			}

			remove
			{
				_evtOnSynchronousChanged -= value;
			}
		}

		/// <summary>
		/// <para>Raised when supports synchronous attribute of the symbol has been modified.</para>
		/// <para>Refer to <see cref="SymbolsListItemEventHandler" /></para>
		/// </summary>
		public event SymbolsListItemEventHandler OnSupportsSynchronousChanged
		{
			add
			{
				_evtOnSupportsSynchronousChanged += value;
			}

			remove
			{
				_evtOnSupportsSynchronousChanged -= value;
			}
		}

		/// <summary>
		/// <para>Raised when the GroupOwner of the symbol is changed, after the change.</para>
		/// <para>Refer to <see cref="SymbolsListItemEventHandler" /></para>
		/// </summary>
		public event SymbolsListItemEventHandler OnGroupOwnerChanged
		{
			add
			{
				_evtOnGroupOwnerChanged += value;
			}

			remove
			{
				_evtOnGroupOwnerChanged -= value;
			}
		}

		#endregion

		#region "Internal properties"

		internal override Symbol TopSymbol
		{
			get
			{
				return this;
			}
		}

		#endregion 

		#region "Internal methods"

		// The copy takes this symbol's name in DestinationGroup (a SymbolsGroup of DestinationLink, or null for its root).
		internal override void CopyTo(ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver)
		{
			Utility.DataCopy.CopySymbolAsNewFrom(this, DestinationLink, DestinationGroup, "", UsingDataTypeCopyResolver, UsingAddressCopyResolver);
		}

		internal override SymbolsListItem Clone(ISymbolsLink DestinationLink, SymbolsGroup TheParentGroup)
		{
			if (DestinationLink == null)
			{
				if (TheParentGroup != null)
				{
					DestinationLink = TheParentGroup.AttachedToLink;
				}
				else
				{
					throw new CloneOperationException("Clone(ISymbolsLink DestinationLink,SymbolsGroup TheParentGroup) can't be called with both null parameter");
				}
			}
        
			// Copy builds the symbol in the root list of DestinationLink; setting GroupOwner
			// afterwards moves it from the root list into TheParentGroup.
			Symbol							Value = Copy(DestinationLink);

			if (TheParentGroup != null)
			{
				Value.GroupOwner = TheParentGroup;
			}
			return Value;
		}

		internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
		{
			SymbolsGroup					ParentGroup = null;

			if (_ParentGroup != null)
			{
				// The destination parent is looked up by the same ID; if it is missing it is
				// cloned first, so the hierarchy is recreated top-down and the IDs keep matching.
				ParentGroup = DestinationLink.IdGenerator.GetSymbolsGroupAssociatedToID(_ParentGroup.ID);

				if (ParentGroup == null)
				{
					_ParentGroup.SimpleCloneTo(DestinationLink);

					ParentGroup = DestinationLink.IdGenerator.GetSymbolsGroupAssociatedToID(_ParentGroup.ID);
				}
			}

			Symbol							Destination = new Symbol(DestinationLink, ParentGroup, _ID, _Name);

			Destination.CloneFrom(this);
		}

		#endregion 

		#region "Protected methods"

		 protected override void AttachToDataType()
		 {
			 base.AttachToDataType();

			 // Only named basic types carry their own string length, so only they are watched for
			 // length changes; DetachFromDataType must mirror these subscriptions exactly.
			 if (_AttachedType.Kind == ComplexDataTypeKind.NamedBasicType)
			 {
				 ((_AttachedType as NamedBasicDataType)).OnStringLengthChanged += WhenStringLengthChanged;
			 }

			 _AttachedType.OnSynchronousChanged += AttachedTypeOnSynchronousChanged;
		 }

		 protected override void DetachFromDataType()
		 {
			 base.DetachFromDataType();

			 if (_AttachedType.Kind == ComplexDataTypeKind.NamedBasicType)
			 {
				 ((_AttachedType as NamedBasicDataType)).OnStringLengthChanged -= WhenStringLengthChanged;
			 }

			 _AttachedType.OnSynchronousChanged -= AttachedTypeOnSynchronousChanged;
		 }

		 protected override void ValidateDestinationGroup(SymbolsGroup DestinationGroup)
		 {
			 if (GroupOwner != null && DestinationGroup.ID == GroupOwner.ID)
			 {
				 throw new ArgumentException("DestinationGroup cannot be the same as parent Group.");
			 }
		 }

		 protected override bool IsAnotherItemUseTheName(string TheName)
		 {
			 // Name uniqueness here is governed by EnsureUniqueDataTypeNames, while SymbolList
			 // checks EnsureUniqueSymbolNames; the two flags are separate.
			 if ((_AttachedToLink as IInternalSymbolsLink).EnsureUniqueDataTypeNames)
			 {
				 if (_ParentGroup != null)
				 {
					 return _ParentGroup.Symbols.GetLocalSymbolByName(TheName) != null;
				 }
				 else
				 {
					 return (_AttachedToLink as IInternalSymbolsLink).Symbols.GetLocalSymbolByName(TheName) != null;
				 }
			 }
			 else
			 {
				 return false;
			 }
		 }

		 /// <summary>
		 /// Checks against the container the symbol will join, for use before _ParentGroup is set,
		 /// as in the constructors.
		 /// </summary>
		 protected bool IsAnotherItemUseTheName(string TheName, SymbolsGroup FutureOwner)
		 {
			 if ((_AttachedToLink as IInternalSymbolsLink).EnsureUniqueDataTypeNames)
			 {
				 if (FutureOwner != null)
				 {
					 return FutureOwner.Symbols.GetLocalSymbolByName(TheName) != null;
				 }
				 else
				 {
					 return (_AttachedToLink as IInternalSymbolsLink).Symbols.GetLocalSymbolByName(TheName) != null;
				 }
			 }
			 else
			 {
				 return false;
			 }
		 }

		 protected sealed override void BuildFullName()
		 {
			 if (_ParentGroup != null)
			 {
				 // Example: a group with full name "Plant.Line1" and a symbol named "Speed" give
				 // "Plant.Line1.Speed".
				 _FullName = _ParentGroup.FullName + '.' + _Name;
			 }
			 else
			 {
				 _FullName = _Name;
			 }

			 if (_SubSymbols != null)
			 {
				 _SubSymbols.UpdateFullNames();
			 }
		 }
	
		protected override void ValidateTypeFromDataTypeKind()
		 {
			 base.ValidateTypeFromDataTypeKind();

			 CalculateSupportsSynchronousProperty();
		 }

		 protected override void ValidateTypeFromAttachedType()
		 {
			 base.ValidateTypeFromAttachedType();

			 CalculateSupportsSynchronousProperty();
		 }

		 #endregion 

		 #region "Private methods"

		 private void AttachedTypeOnSynchronousChanged(DataTypeBase TheDataType)
		 {
			 if (_evtOnSynchronousChanged != null)
			 {
				 _evtOnSynchronousChanged(this);
			 }

			 HasBeenModified();
		 }

		 private void WhenStringLengthChanged(DataTypeBase TheDataType)
		 {
			 RaiseOnStringLengthModified();
		 }

		 private Symbol Copy(ISymbolsLink DestinationLink)
		 {
			 // The one-argument constructor registers the copy in the root list of DestinationLink
			 // with a fresh ID and a null name, so the name is set afterwards directly, without
			 // the uniqueness or IEC checks.
			 Symbol						Destination = new Symbol(DestinationLink);

			 Destination._Name = this._Name;

			 Destination._Comment.CloneFrom(_Comment);

			 Destination.DataTypeKind = _DataTypeKind;

			 Destination._SetAccess = _SetAccess;
			 Destination._Access = _Access;

			 // The field is set without attaching to the type, so the copy does not receive
			 // string-length or synchronous events from it.
			 Destination._AttachedType = _AttachedType;

			 if (_SubSymbols != null)
			 {
				 Destination._SubSymbols = _SubSymbols.Clone(Destination);
			 }


			 Destination._UserVisibleTypeName = _UserVisibleTypeName;

			 Destination._RangeDefinition.CloneFrom(_RangeDefinition);

			 Destination._Address.CloneFrom(this.Address);

			 Destination._Synchronous = _Synchronous;

			 Destination._StringLength = _StringLength;

			 // Those two fields are special because the item can be null
			 if (_Unit != null)
			 {
				 Destination._Unit = _Unit.Clone();
			 }

			 if (_BitsDefinition != null)
			 {
				 // Assumes the destination already has a _BitsDefinition instance to copy into;
				 // only the source is checked for null.
				 Destination._BitsDefinition.CloneFrom(_BitsDefinition);
			 }

			 return Destination;
		 }

		 private void CalculateSupportsSynchronousProperty()
		 {
			 // The previous value is kept so the event fires only on a real change of the flag,
			 // not on each validation.
			 bool						SynchronousEnable = _SupportsSynchronousProperty;

			 _SupportsSynchronousProperty = (_AttachedType != null && _AttachedType.SupportsSynchronous);

			 if (_SupportsSynchronousProperty != SynchronousEnable && _evtOnSupportsSynchronousChanged != null)
			 {
				 _evtOnSupportsSynchronousChanged(this);
			 }
		 }

		 #endregion
    }
}
