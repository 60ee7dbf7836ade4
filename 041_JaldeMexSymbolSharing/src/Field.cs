using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
  /// <summary>
  /// One field of a structured data type. It tracks the field's kind, its attached type, its order,
  /// offset, address, range, unit, bit layout, string length and access, and it reports each change
  /// through its events and HasBeenModified.
  /// </summary>
  public class Field : FieldListItem
  {
    /// <summary>
    /// Creates a new instance of Field with the specified properties.
    /// </summary>
    /// <param name="TheOwner">The owner of the data type.</param>
    /// <remarks>
    /// This is the simplest constructor.
    /// </remarks>
    public Field (FieldList TheOwner) : base (TheOwner.Owner.AttachedToLink)
    {
      if (TheOwner == null)
      {
        throw new ArgumentNullException ("TheOwner");
      }

      if (TheOwner.Owner.AttachedToLink == null)
      {
        throw new ArgumentNullException ("WithAttachedToLink", "WithAttachedToLink argument cannot be null!");
      }
      
      // The ID is a sub-item ID derived from the owner type's ID, so it is cached as a data type
      // sub item rather than as a top-level data type.
      _IDCacheType = IDCacheType.DataTypeSubItem;
      _OwnerList = TheOwner;
      _AsSubItemID = true;
      _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeSubItemID (_OwnerList.Owner.ID, this);

      _Address = new SymbolAddress ();
      // The address is only a template for the field. Any change to it is relayed through
      // WhenAddressOnElementChanged, which throws while the link is read only.
      _Address.UseAsTemplate = true;
      _Address.OnElementChanged += WhenAddressOnElementChanged;
      
      // The range starts as Invalid until a kind or attached type is set.
      // ManageRangeDefinitionAccordingToDataType later retypes it, replaces it or drops it.
      _RangeDefinition = new RangeDefinition (_OwnerList.Owner, DataTypeKind.Invalid);
      _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;

      // This subscription is removed in Dispose; the effective access must follow the owner's
      // access.
      _OwnerList.Owner.OnAccessModeChanged += WhenOwnerAccessModeChanged;
      // This constructor starts the user-set access from the list's default. The other
      // constructors keep the default value of _SetAccess.
      _SetAccess = _OwnerList.FieldsAccessMode;

      // The effective access is combined in two steps: first the list's FieldsAccessMode with the
      // user-set access, then the owner type's access with that result. The same two steps are
      // repeated in the Access setter and in WhenOwnerAccessModeChanged.
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      // The field is added to the list before _Built is set. Until then HasBeenModified does
      // nothing, so building the field raises no modification.
      TheOwner.InternalAdd (this);

      // _Built is readonly and set last, so every change made inside a constructor stays silent.
      _Built = true;
    }
    
    /// <summary>
    /// Creates a new instance of Field with the specified properties;
    /// the field is added at the end of the list.
    /// </summary>
    /// <param name="TheOwner">The owner of the data type.</param>
    /// <param name="WithID">The ID of the data type; the owning ISymbolsLink will assign one if the argument is null.</param>
    /// <param name="WithName">The name of the data type; <b>the name cannot be null or empty</b>.</param>
    public Field (FieldList TheOwner, string WithID, string WithName) : base (TheOwner.Owner.AttachedToLink, WithName, true)
    {
      if (TheOwner == null)
      {
        throw new ArgumentNullException ("TheOwner");
      }
    
      _IDCacheType = IDCacheType.DataTypeSubItem;

      _OwnerList = TheOwner;

      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      // Assign an ID
      _AsSubItemID = true;
      if (string.IsNullOrEmpty (WithID))
      {
        _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeSubItemID (_OwnerList.Owner.ID, this);
      }
      else
      {
        // A given ID is cached against this field instead of generating a new one, so clones keep
        // their source ID.
        _AttachedToLink.IdGenerator.CacheDataTypeSubItemID (WithID, this);
        _ID = WithID;
      }

      _Address = new SymbolAddress ();
      _Address.UseAsTemplate = true;
      _Address.OnElementChanged += WhenAddressOnElementChanged;
      
      _RangeDefinition = new RangeDefinition (_OwnerList.Owner, DataTypeKind.Invalid);
      _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;

      _OwnerList.Owner.OnAccessModeChanged += WhenOwnerAccessModeChanged;

      TheOwner.InternalAdd (this);

      // The full name needs _OwnerList, so it is built only after the owner list is set.
      BuildFullName ();

      // We can call events now...
      _Built = true;
    }

    /// <summary>
    /// Creates a new instance of Field with the specified properties.
    /// </summary>
    /// <param name="TheOwner">The owner of the data type.</param>
    /// <param name="WithOrder">The order of the field in the list; <see cref="FieldList.FieldCount"/> if equal;
    /// if greater exception is thrown.</param>
    /// <param name="WithID">The ID of the data type; the owning ISymbolsLink will assign one if the argument is null</param>
    /// <param name="WithName">The name of the data type; does not accept null nor empty param.</param>
    [CLSCompliant (false)]
    public Field (FieldList TheOwner, uint WithOrder, string WithID, string WithName) : base (TheOwner.Owner.AttachedToLink, WithName, true)
    {
      if (TheOwner == null)
      {
        throw new ArgumentNullException ("TheOwner");
      }
    
      _IDCacheType = IDCacheType.DataTypeSubItem;

      _OwnerList = TheOwner;

      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      // Assign an ID
      _AsSubItemID = true;
      if (string.IsNullOrEmpty (WithID))
      {
        _ID = _AttachedToLink.IdGenerator.UsesNextDataTypeSubItemID (_OwnerList.Owner.ID, this);
      }
      else
      {
        _AttachedToLink.IdGenerator.CacheDataTypeSubItemID (WithID, this);
        _ID = WithID;
      }
      
      _Address = new SymbolAddress ();
      _Address.UseAsTemplate = true;
      _Address.OnElementChanged += WhenAddressOnElementChanged;
      
      _RangeDefinition = new RangeDefinition (_OwnerList.Owner, DataTypeKind.Invalid);
      _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;

      _OwnerList.Owner.OnAccessModeChanged += WhenOwnerAccessModeChanged;

      // WithOrder equal to the field count appends the field; a greater value makes the list
      // throw.
      TheOwner.InternalInsert ((int) WithOrder, this);

      BuildFullName ();

      // We can call events now...
      _Built = true;
    }

    /// <summary>
    /// Gets/sets the data type kind of the data type.
    /// </summary>
    public DataTypeKind DataTypeKind
    {
      get
      {
        return _DataTypeKind;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        // Only basic kinds up to ComplexDataType can be set directly. Kinds above it come only
        // from an attached type, through ValidateTypeFromAttachedType.
        if (value == DataTypeKind.Invalid)
        {
          throw new SymbolsSharingException ("Invalid Data Type");
        }

        if (value > DataTypeKind.ComplexDataType)
        {
          throw new SymbolsSharingException ("Can't set DataTypeKind for ComplexDataTypeKind");
        }

        if (_DataTypeKind != value)
        {
          _DataTypeKind = value;

          // Setting a basic kind releases any attached type, resets the string length and rebuilds
          // the bit layout and range to fit the new kind.
          ValidateTypeFromTypeKind ();

          if (OnDataTypeKindChanged != null)
          {
            OnDataTypeKindChanged (this);
          }
          HasBeenModified ();
        }
      }
    }

    /// <summary>
    /// Gets/sets the attached data type.
    /// </summary>
    /// <remarks>
    /// Once the attached data type is changed, the DataTypeKind is modified as
    /// well. That's why don't set it before setting a new data type; if it does
    /// like so, your data type kind will be replaced according to the data type
    /// attached. The data type kind is replaced only if the attached type is basic.
    /// </remarks>
    public DataTypeBase AttachedType
    {
      get
      {
        return _AttachedType;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        // The comparison is by reference, so assigning the same instance again does not detach,
        // re-validate or raise events.
        if (!ReferenceEquals (_AttachedType, value))
        {
          if (_AttachedType != null)
          {
            // The old type must be detached before the swap, or its events would still reach this
            // field after it is replaced.
            DetachFromDataType ();
          }

          _AttachedType = value;

          // This overwrites _DataTypeKind from the attached type, and sets it to NotDefined when
          // the new value is null, before the full name and events are updated.
          ValidateTypeFromAttachedType ();
          BuildFullName ();

          if (OnDataTypeChanged != null)
          {
            OnDataTypeChanged (this);
          }
          HasBeenModified ();
        }
        else
        {
          // Assigning null when no type is attached resets a kind above ComplexDataType to
          // NotDefined.
          if (value == null)
          {
            if (DataTypeKind > DataTypeKind.ComplexDataType)
            {
              DataTypeKind = DataTypeKind.NotDefined;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets/sets the field's order in the parent data type list.
    /// </summary>
    /// <returns>
    /// Returns an integer between 0 and FieldList.FieldsCount-1.
    /// </returns>
    [CLSCompliant (false)]
    public uint FieldOrder
    {
      get
      {
        return _FieldOrder;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        if (_FieldOrder != value)
        {
          // Notes that we tell the owner list our order changed..
          if (!_OwnerList.IsInternalReorderingField)
          {
            _OwnerList.MoveField (_FieldOrder, value);
            return;
          }

          uint OldOrder = _FieldOrder;

          _FieldOrder = value;
          
          if (_Built)
          {
            if (OnFieldOrderChanged != null)
            {
              OnFieldOrderChanged (this, OldOrder);
            }
          }
          
          HasBeenModified ();
        }
      }
    }

    /// <summary>
    /// Returns the owner data type.
    /// </summary>
    public DataTypeBase OwnerType
    {
      get
      {
        return _OwnerList.Owner;
      }
    }

    /// <summary>
    /// Returns the parent FieldList.
    /// </summary>
    public FieldList OwnerList
    {
      get
      {
        return _OwnerList;
      }
    }

    /// <summary>
    /// Gets/sets the offset value in a FunctionBlock type.
    /// </summary>
    [CLSCompliant(false)]
    public uint Offset
    {
      get
      {
        return _Offset;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        if (_Offset != value)
        {
          _Offset = value;
          HasBeenModified ();
        }
      }
    }

    /// <summary>
    /// Gets the range definition value.
    /// </summary>
    /// <remarks>
    /// This property returns <b>null</b> for complex data types, but it does return
    /// for enumeration and named basic data type.
    /// <br />
    /// The range definition for a <b>named basic data type</b> is the overriden internal type,
    /// and not the named basic data type.
    /// </remarks>
    public RangeDefinition RangeDefinition
    {
      get
      {
        return _RangeDefinition;
      }
    }

    /// <summary>
    /// Gets/sets the unit used on the field.
    /// </summary>
    public Unit Unit
    {
      get
      {
        return _Unit;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        // The field listens only to the current unit. The old one is unsubscribed before the swap,
        // so its later changes no longer mark this field modified.
        if (!ReferenceEquals (_Unit, value))
        {
          if (_Unit != null)
          {
            _Unit.OnUnitChanged -= WhenUnitAsChanged;
          }

          _Unit = value;

          if (_Unit != null)
          {
            _Unit.OnUnitChanged += WhenUnitAsChanged;
          }

          // This runs even when the unit is set to null, so removing a unit is reported too.
          WhenUnitAsChanged ();
        }
      }
    }

    /// <summary>
    /// Gets the target of the field as a SymbolAddress instance.
    /// </summary>
    public SymbolAddress Address
    {
      get
      {
        return _Address;
      }
    }

    /// <summary>
    /// Gets/sets the access mode of the field.
    /// </summary>
    /// <remarks>
    /// Note that there is also the Fields access mode which makes the resulting access mode of the field.
    /// </remarks>
    public AccessMode Access
    {
      get
      {
        return _Access;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        // The comparison is against the user-set access, not the effective one. The event is
        // raised only if the combined effective access really changes, for example when the list
        // or owner already restricts it.
        if (_SetAccess != value)
        {
          _SetAccess = value;
          AccessMode TmpAccess = _Access;

          _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
          _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

          if (TmpAccess != _Access)
          {
            if (OnAccessModeChanged != null)
            {
              OnAccessModeChanged (this);
            }
            HasBeenModified ();
          }
        }
      }
    }

    /// <summary>
    /// Gets whether a local user-friendly data type name is set.
    /// </summary>
    public bool AsLocalUserVisibleTypeName
    {
      get
      {
        // True only for a non-empty local name. An empty string counts as no local name.
        return !string.IsNullOrEmpty (_UserVisibleTypeName);
      }
    }

    /// <summary>
    /// Gets/sets the user defined data type name.
    /// </summary>
    public string UserVisibleTypeName
    {
      get
      {
        // If we have a new user visible type name, then we replace
        // it. This means that if the attached type is changed, we
        // don't support this new data type name.

        // If not define, we attempt the fullname of the data type if defined.
        // Otherwise we take on the data type kind.
        if (DataTypeKind < DataTypeKind.ComplexDataType)
        {
          if (!string.IsNullOrEmpty (_UserVisibleTypeName))
          {
            return _UserVisibleTypeName;
          }

          return _DataTypeKind.ToString ();
        }

        if (DataTypeKind.NotDefined.Equals (_DataTypeKind))
        {
          if (!string.IsNullOrEmpty (_UserVisibleTypeName))
          {
            return _UserVisibleTypeName;
          }

          return string.Empty;
        }
        else
        {
          if (!string.IsNullOrEmpty (_UserVisibleTypeName))
          {
            return _UserVisibleTypeName;
          }

          return _AttachedType.Name;
        }
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException (_AttachedToLink);
        }

        if (_UserVisibleTypeName != value)
        {
          _UserVisibleTypeName = value;

          if (OnUserVisibleTypeNameChanged != null)
          {
            OnUserVisibleTypeNameChanged (this);
          }
          HasBeenModified ();
        }
      }
    }

    /// <summary>
    /// Gets a struture composed of bits useful for bit management
    /// </summary>
    /// <remarks>
    /// This property works only for following data types:
    /// <ul>
    /// <li>BitString;</li>
    /// <li>BitField.</li>
    /// </ul>
    /// In all other cases, this property returns null.
    /// </remarks>
    public BitsManagement BitsDefinition
    {
      get
      {
        return _BitsDefinition;
      }
    }

    /// <summary>
    /// Gets/sets the string length if applicable.
    /// </summary>
    /// <remarks>
    /// This property works changes the length only for <i>String</i>
    /// or <i>UnicodeString</i>. Otherwise, SymbolsSharingException
    /// is raised when trying to set a value not zero.
    /// <br />
    /// A value of <i>zero</i> means no limit.
    /// </remarks>
    /// <exception cref="LinkAccessException">Thrown when setting a value when the ISymbolLink is <b>ReadOnly</b>.</exception>
    /// <exception cref="SymbolsSharingException">If the data type kind is not <i>String</i> nor <i>UnicodeString</i> and the string length is not zero (<b>no string limit</b>).</exception>
    public int StringLength
    {
      get
      {
        return _StringLength;
      }
      set
      {
        if (_AttachedToLink.ReadOnly)
        {
          throw new LinkAccessException ();
        }

        // Zero means no limit and is accepted for every kind. Any other value is accepted only for
        // String and UnicodeString.
        if (!DataTypeKind.String.Equals (_DataTypeKind))
        {
          if (!DataTypeKind.UnicodeString.Equals (_DataTypeKind))
          {
            if (value != 0)
            {
              throw new SymbolsSharingException ("The DataTypeKind is not String or UnicodeString");
            }
          }
        }

        if (_StringLength != value)
        {
          _StringLength = value;
          if (OnStringLengthChanged != null)
          {
            OnStringLengthChanged (this);
          }
          HasBeenModified ();
        }
      }
    }

    /// <summary>
    /// If the TheOwner is in the hierarchy (the FieldList, the DataType, the StructureDataType, ..., 
    /// a SymbolGroup, the TheSymbolsLink, return its OriginType; otherwise returns OriginType.Unspecified.
    /// </summary>
    public override OriginType Origin
    {
      get
      {
        // The origin always comes from the owner type. Values assigned to the setter are ignored.
        return _OwnerList.Owner.Origin;
      }
      set
      {
      }
    }

    /// <summary>
    /// Removes the current field from is list if any.
    /// </summary>
    public override void Remove ()
    {
      // Leaves the list first, then releases all subscriptions in Dispose.
      if (IsInList != null)
      {
        IsInList.Remove (this);
      }

      Dispose ();
    }

    /// <summary>
    /// Disposes the field entirely.
    /// </summary>
    /// <remarks>
    /// Called automatically by the Remove method.
    /// </remarks>
    public override void Dispose ()
    {
      // This also runs when Dispose is called directly, so the list never keeps a disposed field.
      if (IsInList != null)
      {
        IsInList.Remove (this);
      }

      // Detach from datatype events
      if (_AttachedType != null)
      {
        DetachFromDataType ();
      }

      // Detach from unit events
      if (_Unit != null)
      {
        _Unit.OnUnitChanged -= WhenUnitAsChanged;
        _Unit = null;
      }

      _Address.OnElementChanged -= WhenAddressOnElementChanged;
      _Address.Dispose ();
      _Address = null;

      if (_RangeDefinition != null)
      {
        _RangeDefinition.OnRangeDefinitionChanged -= OnRangeDefinitionModified;
        _RangeDefinition.Dispose ();
        _RangeDefinition = null;
      }

      // Data Type are in a ISymbolsLink hierarchy...
      _OwnerList.Owner.OnAccessModeChanged -= WhenOwnerAccessModeChanged;

      base.Dispose ();
    }

    /// <summary>
    /// Gets whether the compared field contents is the same.
    /// </summary>
    /// <param name="Compare">Another field.</param>
    /// <returns>True if the two fields have the same properties, otherwise False.</returns>
    public new bool Equals (Field Compare)
    {
      if (Compare == null)
      {
        return false;
      }

      // Each further property is compared only while every earlier one has matched. The reference
      // members are compared only when this field has one.
      bool HasSameValues = base.Equals (Compare);

      HasSameValues = HasSameValues && _DataTypeKind == Compare._DataTypeKind;
      HasSameValues = HasSameValues && _Access == Compare._Access;
      HasSameValues = HasSameValues && _UserVisibleTypeName == Compare._UserVisibleTypeName;
      HasSameValues = HasSameValues && _StringLength == Compare._StringLength;
      HasSameValues = HasSameValues && _Offset == Compare._Offset;
      HasSameValues = HasSameValues && _FieldOrder == Compare._FieldOrder;

      if (HasSameValues && _AttachedType != null)
      {
        // Attached types are compared by ID, not by reference, so fields in different links can
        // match.
        HasSameValues = HasSameValues && _AttachedType.ID == Compare._AttachedType.ID;
      }

      if (HasSameValues && _Address != null)
      {
        HasSameValues = HasSameValues && _Address.Equals (Compare._Address);
      }

      if (HasSameValues && _BitsDefinition != null)
      {
        HasSameValues = HasSameValues && _BitsDefinition.Equals (Compare._BitsDefinition);
      }

      if (HasSameValues && _Unit != null)
      {
        HasSameValues = HasSameValues && _Unit.Equals (Compare._Unit);
      }

      if (HasSameValues && _RangeDefinition != null)
      {
        HasSameValues = HasSameValues && _RangeDefinition.Equals (Compare._RangeDefinition);
      }

      return HasSameValues;
    }

    /// <summary>
    /// Returns a string like {ID}Name:DataTypeName 
    /// </summary>
    /// <returns>Returns a string that helps identify the instance of this class. This should not be used as an identifier.</returns>
    public override string ToString ()
    {
      string DataTypeName;

      if (_AttachedType != null)
      {
        DataTypeName = _AttachedType.Name;
      }
      else
      {
        if (string.IsNullOrEmpty (_UserVisibleTypeName))
        {
          DataTypeName = DataTypeKind.ToString ();
        }
        else
        {
          DataTypeName = _UserVisibleTypeName;
        }
      }

      // For example, ID "F1", name "Speed" and no attached type with kind Int give
      // "{F1}Speed:Int".
      return "{" + _ID + "}" + _Name + ":" + DataTypeName;
    }

    /// <summary>
    /// Creates a new ID for the specified link from the specified root.
    /// </summary>
    /// <param name="ForTheLink">The ISymbolsLink to creates the ID for.</param>
    /// <param name="RootID">The ID of the data type beginning the ID.</param>
    /// <returns>Returns a string that represents a new unique identifier.</returns>
    public static string GetUnusedID (ISymbolsLink ForTheLink, string RootID)
    {
      // The link must be an InternalSymbolsLink, because only it exposes the ID generator.
      InternalSymbolsLink LocalLink = ForTheLink as InternalSymbolsLink;
      return LocalLink.IdGenerator.GetNextSymbolSubItemID (RootID);
    }

    /// <summary>
    /// Does a simple clone of current data type to another.
    /// </summary>
    /// <param name="DestinationLink">The destination link to clone to.</param>
    public void SimpleCloneTo (ISymbolsLink DestinationLink)
    {
      _OwnerList.Owner.SimpleCloneTo (DestinationLink);
    }

    #region Events

    /// <summary>
    /// Occurs when the data type attached to the field changes.
    /// </summary>
    public event FieldEventHandler OnDataTypeChanged;

    /// <summary>
    /// Occurs when the data type kind is changed.
    /// </summary>
    public event FieldEventHandler OnDataTypeKindChanged;

    /// <summary>
    /// Occurs when the Field has moved to a new position.
    /// </summary>
    public event FieldMoveEventHandler OnFieldOrderChanged;

    /// <summary>
    /// Occurs when one of the access modes changes.
    /// </summary>
    public event FieldEventHandler OnAccessModeChanged;

    /// <summary>
    /// Occurs when the UserVisibleTypeName changes.
    /// </summary>
    public event FieldEventHandler OnUserVisibleTypeNameChanged;

    /// <summary>
    /// Occurs when address has been modified.
    /// </summary>
    public event FieldEventHandler OnAddressChanged;

    /// <summary>
    /// Occurs when the unit of the field has changed.
    /// </summary>
    public event FieldEventHandler OnUnitChanged;

    /// <summary>
    /// Occurs when one of the range definition value has changed.
    /// </summary>
    public event FieldEventHandler OnRangeDefinitionChanged;

    /// <summary>
    /// Occurs when one of the bits definition has changed.
    /// </summary>
    public event FieldEventHandler OnBitsDefinitionChanged;

    /// <summary>
    /// Occurs when the size of the string changes
    /// </summary>
    public event FieldEventHandler OnStringLengthChanged;

    #endregion Events

    internal FieldList IsInList { get; set; }

    // A field is copied with the fields of its data type (FieldList.CopyContentFrom).
    public override void CopyTo (ISymbolsLink DestinationLink, IItemCommonProperties DestinationGroup, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
    {
      throw new NotSupportedException ("CopyTo is not supported by a Field");
    }

    internal override void SimpleCloneTo (FieldList DestinationList)
    {
      // The clone keeps the source ID and name. The constructor adds it to the destination list
      // before the properties are copied.
      Field NewField = new Field (DestinationList, _ID, _Name);
      NewField.CloneFrom (this);
    }

    internal override void CloneFrom (FieldListItem FromItem)
    {
      Field SourceField = FromItem as Field;

      base.CloneFrom (SourceField);

      // A basic kind is copied directly. A complex one is resolved to the type with the same ID in
      // this field's link.
      if (SourceField.DataTypeKind <= DataTypeKind.ComplexDataType)
      {
        DataTypeKind = SourceField.DataTypeKind;
      }
      else
      {
        DataTypeBase MappedDataType = (_AttachedToLink as InternalSymbolsLink).IdGenerator.
            GetDataTypeAssociatedToID (SourceField.AttachedType.ID);

        // If the destination link has no type with that ID yet, the source type is cloned there
        // first. The lookup is then repeated so that the field points to the local copy.
        if (MappedDataType == null)
        {
          SourceField.AttachedType.SimpleCloneTo (_AttachedToLink as InternalSymbolsLink);
          MappedDataType = (_AttachedToLink as InternalSymbolsLink).IdGenerator.
            GetDataTypeAssociatedToID (SourceField.AttachedType.ID);
        }

        AttachedType = MappedDataType;
      }

      if (SourceField.AsLocalUserVisibleTypeName)
      {
        UserVisibleTypeName = SourceField.UserVisibleTypeName;
      }
      else
      {
        // A local name left over on this field is cleared, so it falls back to the same derived
        // name as the source.
        if (AsLocalUserVisibleTypeName)
        {
          UserVisibleTypeName = string.Empty;
        }
      }

      // These are written to the fields directly, so they raise no events and skip the string-kind
      // check.
      _StringLength = SourceField._StringLength;

      // The kind assignment above has already rebuilt or dropped the bit layout. Only a layout
      // that exists for the new kind is copied into.
      if (_BitsDefinition != null)
      {
        _BitsDefinition.CloneFrom (SourceField._BitsDefinition);
      }

      // The user-set access is copied and the effective _Access is recombined from it.
      _SetAccess = SourceField._SetAccess;
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      // Since the datatypekind may create the _RangeDefinition internally, if it's not cloned here,
      // the creation of the rangedefinition is not accessible outside so that its available in the DataGrid.
      if (_RangeDefinition != null)
      {
        _RangeDefinition.CloneFrom (SourceField.RangeDefinition);
      }

      if (_Unit != null)
      {
        _Unit.CloneFrom (SourceField.Unit);
      }

      _Address.CloneFrom (SourceField._Address);
    }

    /// <summary>
    /// Unlike CloneFrom, this uses the public setters and so raises events. The optional resolvers
    /// let the caller map types and addresses, for example across links.
    /// </summary>
    internal void CopyPropertiesFrom (Field SourceField, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
    {
      base.CopyPropertiesFrom (SourceField);

      if (SourceField.DataTypeKind <= DataTypeKind.ComplexDataType)
      {
        DataTypeKind = SourceField._DataTypeKind;
      }
      else
      {
        DataTypeBase MappedDataType;
        if (UsingDataTypeCopyResolver != null)
        {
          // The resolver decides the mapping. If it gives null, the source type is cloned into
          // this link just as when no resolver is given.
          UsingDataTypeCopyResolver (SourceField.AttachedType.ID, out MappedDataType);
        }
        else
        {
          MappedDataType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID (SourceField.AttachedType.ID);
        }

        if (MappedDataType == null)
        {
          SourceField.AttachedType.InternalSimpleCloneTo (_AttachedToLink as InternalSymbolsLink);
          MappedDataType = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID (SourceField.AttachedType.ID);
        }

        AttachedType = MappedDataType;
      }

      if (SourceField.AsLocalUserVisibleTypeName)
      {
        UserVisibleTypeName = SourceField.UserVisibleTypeName;
      }
      else
      {
        if (AsLocalUserVisibleTypeName)
        {
          UserVisibleTypeName = string.Empty;
        }
      }

      // This goes through the setter, so it throws if the kind set above is neither String nor
      // UnicodeString and the source length is non-zero.
      StringLength = SourceField._StringLength;

      if (_BitsDefinition != null)
      {
        _BitsDefinition.CloneFrom (SourceField._BitsDefinition);
      }

      _SetAccess = SourceField._SetAccess;
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      // Since the datatypekind may create the _RangeDefinition internally, if it's not cloned here,
      // the creation of the rangedefinition is not accessible outside so that its available in the DataGrid.
      if (SourceField._RangeDefinition != null)
      {
        // A new range is built from the source's value type and replaces the current one, which is
        // unsubscribed and disposed. The new one is subscribed, so its changes are reported on this
        // field.
        if (_RangeDefinition != null)
        {
          _RangeDefinition.OnRangeDefinitionChanged -= OnRangeDefinitionModified;
          _RangeDefinition.Dispose ();
        }
        _RangeDefinition = new RangeDefinition (this, SourceField.RangeDefinition.RangeValueDataType);
        _RangeDefinition.CloneFrom (SourceField.RangeDefinition);
        _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;
      }

      if (SourceField._Unit != null)
      {
        // The unit is replaced through the Unit property, so the new unit is subscribed and the old
        // one released.
        Unit = new Unit ();
        _Unit.CloneFrom (SourceField.Unit);
      }

      // The address resolver receives this field, the source address and the target address, and
      // it fills in the target.
      if (UsingAddressCopyResolver != null)
      {
        UsingAddressCopyResolver (this, SourceField.Address, _Address);
      }
      else
      {
        _Address.CloneFrom (SourceField._Address);
      }
    }

    #region Private/Protected members

    protected sealed override void BuildFullName ()
    {
      if (_OwnerList != null)
      {
        if (_OwnerList.Owner != null)
        {
          // For example, an owner with the full name "Motor" and a field named "Speed" give
          // "Motor.Speed".
          _FullName = _OwnerList.Owner.FullName + "." + _Name;
        }
        else
        {
          _FullName = _Name;
        }
      }
      else
      {
        _FullName = _Name;
      }
    }

    protected sealed override void HasBeenModified ()
    {
      // This keeps construction silent, because _Built turns true only at the end of each
      // constructor.
      if (_Built)
      {
        base.HasBeenModified();
      }
    }

    /// <summary>
    /// Checks whether another field of the owner list already uses the name,
    /// when unique data type names are enforced.
    /// </summary>
    /// <param name="TheName">The name to check.</param>
    /// <returns>True if the name is already used, otherwise False.</returns>
    protected sealed override bool IsAnotherItemUseTheName (string TheName)
    {
      // A duplicate name counts only when the link enforces unique data type names. The search
      // covers this field's list only.
      return (_AttachedToLink as IInternalSymbolsLink).EnsureUniqueDataTypeNames
        && _OwnerList.FindFieldByName (TheName) != null;
    }

    private void ValidateTypeFromTypeKind ()
    {
      // This part does not handle the attached type kind since we're a private method
      // so that we know we know that the attached type and the kind is already the same; see AttachedType property
      // 1. Check the data type, if the data type kind is not complex, release the attached type.
      if (_DataTypeKind <= DataTypeKind.ComplexDataType)
      {
        // Basic kinds cannot have an attached type, so the type is released and its events are
        // unhooked. OnDataTypeChanged reports that it is gone.
        if (_AttachedType != null)
        {
          DetachFromDataType ();

          _AttachedType = null;

          // Warns the attached data type has has been removed.
          if (OnDataTypeChanged != null)
          {
            OnDataTypeChanged (this);
          }
        }
      }

      // 2. Check the supporting data type kind fields.
      if (_DataTypeKind != DataTypeKind.String &&
          _DataTypeKind != DataTypeKind.UnicodeString &&
          _StringLength != 0)
      {
        // A length is kept only for string kinds. Other kinds fall back to zero, which means no
        // limit.
        _StringLength = 0;

        // Notifes the update.
        if (OnStringLengthChanged != null)
        {
          OnStringLengthChanged (this);
        }
      }

      // 3. Check the bit definition field.
      if (_DataTypeKind == DataTypeKind.BitField ||
          _DataTypeKind == DataTypeKind.BitString)
      {
        // The layout is rebuilt every time a bit kind is set, even when the kind was already a bit
        // kind, so earlier bit definitions are dropped.
        if (_BitsDefinition != null)
        {
          _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
          _BitsDefinition = null;
        }

        _BitsDefinition = new BitsManagement (_AttachedToLink);
        _BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;

        if (OnBitsDefinitionChanged != null)
        {
          OnBitsDefinitionChanged (this);
        }
      }
      else
      {
        if (_BitsDefinition != null)
        {
          _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
          _BitsDefinition = null;

          if (OnBitsDefinitionChanged != null)
          {
            OnBitsDefinitionChanged (this);
          }
        }
      }

      // 4. Check the min/max fields that depends on the type
      ManageRangeDefinitionAccordingToDataType ();
    }

    private void ValidateTypeFromAttachedType ()
    {
      // 1. Check the bit definition field.
      if (_DataTypeKind == DataTypeKind.BitField ||
          _DataTypeKind == DataTypeKind.BitString)
      {
        // A bit layout belongs only to a directly set bit kind. When a type is attached, any
        // layout is dropped.
        if (_BitsDefinition != null)
        {
          _BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
          _BitsDefinition = null;

          if (OnBitsDefinitionChanged != null)
          {
            OnBitsDefinitionChanged (this);
          }
        }
      }

      // 2. Check the supporting data type kind fields.
      if (_DataTypeKind == DataTypeKind.String ||
          _DataTypeKind == DataTypeKind.UnicodeString)
      {
        // An attached type does not keep a string length. The event is raised before the value is
        // reset to zero.
        if (_StringLength != 0)
        {
          if (OnStringLengthChanged != null)
          {
            OnStringLengthChanged (this);
          }

          _StringLength = 0;
        }
      }

      // Maps the datatype with the attached type
      if (_AttachedType != null)
      {
        // Check the order here, since the datatypekind is mandatory,
        // we update it to map the attached type kind.
        if (_DataTypeKind != DataTypeBase.ConvertAsDataTypeKind (_AttachedType.Kind))
        {
          _DataTypeKind = DataTypeBase.ConvertAsDataTypeKind (_AttachedType.Kind);
          if (OnDataTypeKindChanged != null)
          {
            OnDataTypeKindChanged (this);
          }
        }

        AttachToDataType ();
      }
      else
      {
        if (_DataTypeKind != DataTypeKind.NotDefined)
        {
          // Without an attached type the kind becomes NotDefined, even when it was a basic kind.
          _DataTypeKind = DataTypeKind.NotDefined;
          if (OnDataTypeKindChanged != null)
          {
            OnDataTypeKindChanged (this);
          }
        }
      }

      // 4. Check the min/max fields that depends on the type
      ManageRangeDefinitionAccordingToDataType ();
    }

    /// <summary>
    /// Array, Structure and FunctionBlock types have no range, so it is disposed and set to null.
    /// An enumeration uses its base type, a named basic type uses its overridden type, and with no
    /// attached type the field's own kind is used. Other complex kinds leave the range untouched.
    /// </summary>
    protected void ManageRangeDefinitionAccordingToDataType ()
    {
      if (_AttachedType != null)
      {
        switch (_AttachedType.Kind)
        {
          case ComplexDataTypeKind.Array:
          case ComplexDataTypeKind.Structure:
          case ComplexDataTypeKind.FunctionBlock:
          {
            if (_RangeDefinition != null)
            {
              // Release the ref events from the range definition
              _RangeDefinition.OnRangeDefinitionChanged -= OnRangeDefinitionModified;
              // Dispose the range definition
              _RangeDefinition.Dispose ();
              _RangeDefinition = null;
              if (OnRangeDefinitionChanged != null)
              {
                OnRangeDefinitionChanged(this);
              }
            }
            break;
          }

          case ComplexDataTypeKind.Enumeration:
          {
            if (_RangeDefinition == null)
            {
              _RangeDefinition = new RangeDefinition (this, (_AttachedType as EnumerationDataType).BaseOfType);
              // Make the ranges accessible
              _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;
              if (OnRangeDefinitionChanged != null)
              {
                OnRangeDefinitionChanged(this);
              }
            }
            else
            {
              _RangeDefinition.ChangeRangeDefinitionDataType ((_AttachedType as EnumerationDataType).BaseOfType);
            }
            break;
          }

          case ComplexDataTypeKind.NamedBasicType:
          {
            if (_RangeDefinition == null)
            {
              _RangeDefinition = new RangeDefinition (this, (_AttachedType as NamedBasicDataType).OverridenType);
              // Make the ranges accessible
              _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;
              if (OnRangeDefinitionChanged != null)
              {
                OnRangeDefinitionChanged(this);
              }
            }
            else
            {
              _RangeDefinition.ChangeRangeDefinitionDataType ((_AttachedType as NamedBasicDataType).OverridenType);
            }
            break;
          }
        }
      }
      else
      {
        if (_RangeDefinition == null)
        {
          _RangeDefinition = new RangeDefinition (this, _DataTypeKind);
          // Make the ranges accessible
          _RangeDefinition.OnRangeDefinitionChanged += OnRangeDefinitionModified;
          if (OnRangeDefinitionChanged != null)
          {
            OnRangeDefinitionChanged(this);
          }
        }
        else
        {
          _RangeDefinition.ChangeRangeDefinitionDataType (_DataTypeKind);
        }
      }
    }

    private void WhenBitsDefinitionAsChanged ()
    {
      if (OnBitsDefinitionChanged != null)
      {
        OnBitsDefinitionChanged (this);
      }
      HasBeenModified ();
    }

    private void WhenAddressOnElementChanged ()
    {
      if (_AttachedToLink.ReadOnly)
      {
        // Any change to the address while the link is read only is refused here, after
        // SymbolAddress has already raised its change.
        throw new LinkAccessException (
          "Address can't be modified; ISymbolsLink " + _AttachedToLink.ID + " is ReadOnly");
      }

      if (OnAddressChanged != null)
      {
        OnAddressChanged (this);
      }
      HasBeenModified ();
    }

    private void WhenAttachedTypeModified ()
    {
      if (OnDataTypeChanged != null)
      {
        OnDataTypeChanged (this);
      }
    }

    private void AttachToDataType ()
    {
      // Every handler added here must also be removed in DetachFromDataType, which runs before
      // each swap and in Dispose.
      _AttachedType.OnItemModified += OnAttachedTypeModified;
      _AttachedType.OnAccessModeChanged += UpdateAccessMode;
      _AttachedType.OnDataTypeReplaced += OnDataTypeReplaced;
      _AttachedType.OnDataTypeDeleted += OnDataTypeDeleted;
    }

    private void DetachFromDataType ()
    {
      _AttachedType.OnItemModified -= OnAttachedTypeModified;
      _AttachedType.OnAccessModeChanged -= UpdateAccessMode;
      _AttachedType.OnDataTypeReplaced -= OnDataTypeReplaced;
      _AttachedType.OnDataTypeDeleted -= OnDataTypeDeleted;
    }

    private void OnDataTypeReplaced (DataTypeBase CurrentDataType, DataTypeBase ByNewDataType)
    {
      // Replacing or deleting the attached type goes through the property. It detaches, resyncs
      // the kind and range, and raises the usual events; a deletion leaves the kind NotDefined.
      AttachedType = ByNewDataType;
    }

    private void OnDataTypeDeleted (DataTypeBase TheDataType)
    {
      AttachedType = null;
    }

    private void OnRangeDefinitionModified ()
    {
      if (OnRangeDefinitionChanged != null)
      {
        OnRangeDefinitionChanged(this);
      }
      HasBeenModified();
    }

    private void OnAttachedTypeModified(IItemCommonProperties TheItem)
    {
    }

    private void UpdateAccessMode (DataTypeBase ThItem)
    {
      // This combines the current effective access with the type's access, so it can only narrow
      // what the list and owner already allow until they are recomputed.
      AccessMode NewAccess = Utilities.CalculateAccessConbinaison (Access, ThItem.Access);

      if (NewAccess != _Access)
      {
        _Access = NewAccess;

        if (OnAccessModeChanged != null)
        {
          OnAccessModeChanged (this);
        }
        HasBeenModified ();
      }
    }

    private void WhenUnitAsChanged ()
    {
      if (OnUnitChanged != null)
      {
        OnUnitChanged (this);
      }
      HasBeenModified ();
    }

    private void WhenOwnerAccessModeChanged (DataTypeBase TheDataType)
    {
      // The access is recomputed from the user-set access, so a looser owner access can widen it
      // again. Events are raised only on a real change.
      AccessMode SaveAccess = _Access;

      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.FieldsAccessMode, _SetAccess);
      _Access = Utilities.CalculateAccessConbinaison (_OwnerList.Owner.Access, _Access);

      if (SaveAccess != _Access)
      {
        if (OnAccessModeChanged != null)
        {
          OnAccessModeChanged (this);
        }
        HasBeenModified ();
      }
    }

    #endregion Private members

    #region Private Fields

    private readonly bool _Built;

    private readonly FieldList _OwnerList;
    private DataTypeKind _DataTypeKind;
    private string _UserVisibleTypeName;
    private SymbolAddress _Address;
    private DataTypeBase _AttachedType; // Pointer to a datatype Structure reference.

    /// <summary>
    /// Effective access is the combination of the list's FieldsAccessMode, the owner's access and
    /// _SetAccess. It is never assigned directly by users.
    /// </summary>
    private AccessMode _Access;     // This is a group between field access and owner access
    private AccessMode _SetAccess;  // This is the access writen by the user
    private uint _FieldOrder;
    private uint _Offset;

    private int _StringLength;

    private RangeDefinition _RangeDefinition;
    private Unit _Unit;

    private BitsManagement _BitsDefinition;

    #endregion Private Fields
  }
}
