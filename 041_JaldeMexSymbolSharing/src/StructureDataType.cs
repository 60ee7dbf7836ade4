#region Using directives

using System;
using System.Diagnostics;

#endregion

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Describes a complex structure data type, in which Fields are packed together
    /// </summary>
    [DebuggerDisplay("ID = {ID}, Name :{Name}, {Fields.Count} ")]
    [System.CLSCompliant(false)]
    public class StructureDataType : DataTypeBase
    {
        #region Fields

        /// <summary>
        /// Field list of the structure. The constructors wire it to this type's handlers, so that
        /// field edits mark the type as modified.
        /// </summary>
        readonly FieldList _Fields;
        
        bool _DiscardFieldChangeEvent = false;

        /// <summary>
        /// Block mode is on by default for a new structure.
        /// </summary>
        bool _IsBlockMode = true;

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Creates a StructureDataType instance, by being attached to a SymbolsLink and to a parent DataTypesGroup
        /// </summary>
        /// <param name="AttachedTo">SymbolsLink to which the instance will be attached to</param>
        /// <param name="TheParentGroup">parent DataTypesGroup to which the instance will be attached to</param>
        public StructureDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup):base(ComplexDataTypeKind.Structure,AttachedTo, TheParentGroup)
        {
            _SupportsUnit = false;
            _Fields = new FieldList(this, AccessMode.Unknown, FieldListDirection.FieldsDependent);
            _Fields.OnFieldListModified += this.FieldsListAsBeenModified;
            _Fields.OnElementChanged += this.AFieldsAsBeenModified;
            // Registers the new type with its parent group. The replacing constructor below skips
            // this step and keeps the base's placement.
            AddToParent();
        }

        

        /// <summary>
        /// Creates a StructureDataType instance, by being attached to a SymbolsLink, to a parent DataTypesGroup, and with a specified ID
        /// </summary>
        /// <param name="AttachedTo">SymbolsLink to which the instance will be attached to</param>
        /// <param name="TheParentGroup">parent DataTypesGroup to which the instance will be attached to</param>
        /// <param name="WithID">ID of the instance. Must be unique</param>
        public StructureDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID):base(ComplexDataTypeKind.Structure, AttachedTo,TheParentGroup,WithID)
        {
            _SupportsUnit = false;
            _Fields = new FieldList(this, AccessMode.Unknown, FieldListDirection.FieldsDependent);
            _Fields.OnFieldListModified += this.FieldsListAsBeenModified;
            _Fields.OnElementChanged += this.AFieldsAsBeenModified;
            AddToParent();
        }

        /// <summary>
        /// Creates a StructureDataType instance, by being attached to a SymbolsLink, to a parent DataTypesGroup, with a specified ID, and with a specified Name
        /// </summary>
        /// <param name="AttachedTo">SymbolsLink to which the instance will be attached to</param>
        /// <param name="TheParentGroup">parent DataTypesGroup to which the instance will be attached to</param>
        /// <param name="WithID">ID of the instance. Must be unique</param>
        /// <param name="WithName">Name of the instance. Doesn't need to be unique</param>
        public StructureDataType(ISymbolsLink AttachedTo, DataTypesGroup TheParentGroup, string WithID, string WithName) : base(ComplexDataTypeKind.Structure, AttachedTo, TheParentGroup, WithID, WithName)
        {
            _SupportsUnit = false;
            _Fields = new FieldList(this, AccessMode.Unknown, FieldListDirection.FieldsDependent);
            _Fields.OnFieldListModified += this.FieldsListAsBeenModified;
            _Fields.OnElementChanged += this.AFieldsAsBeenModified;
            AddToParent();
        }

        internal StructureDataType(DataTypeBase ReplacedDataTypeBase) : base(ComplexDataTypeKind.Structure, ReplacedDataTypeBase)
        {
            _SupportsUnit = false;
            _Fields = new FieldList(this, AccessMode.Unknown, FieldListDirection.FieldsDependent);
            _Fields.OnFieldListModified += this.FieldsListAsBeenModified;
            _Fields.OnElementChanged += this.AFieldsAsBeenModified;
        }
        #endregion

        #region Public interface

        #region Overrides

        /// <summary>
        /// <see cref="DataTypeBase.SupportsSynchronous"/>
        /// </summary>
        public override bool SupportsSynchronous
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Gets or sets whether marshalled structure is in block mode (i.e.: Fields of the structure are contiguous)
        /// </summary>                                                                                                                                        
        public bool IsBlockMode
        {
            get 
            {
                return _IsBlockMode; 
            }
            set
            {
                // Changing block mode on a read-only link throws. Setting the same value raises no
                // event and does not mark the type as modified.
                if (_AttachedToLink.ReadOnly)
                {
                    throw new LinkAccessException(_AttachedToLink);
                }

                if (_IsBlockMode != value)
                {
                    _IsBlockMode = value;
                    if (OnBlockModeChanged != null)
                    {
                        OnBlockModeChanged(this);
                    }

                    HasBeenModified();
                }
            }
        }

        /// <summary>
        /// Gets the list of Fields of the structure, described as a list
        /// </summary>
        public FieldList Fields
        {
            get { return _Fields; }
        }

        /// <summary>
        /// <see cref="DataTypeBase.ManageSubElements"/>
        /// </summary>
        public sealed override bool ManageSubElements { get { return true; } }

        /// <summary>
        /// <see cref="DataTypeBase.Dispose()"/>
        /// </summary>
        public override void Dispose()
        {
            _Fields.OnFieldListModified -= FieldsListAsBeenModified;
            _Fields.OnElementChanged -= AFieldsAsBeenModified;
            _Fields.Dispose();
            
            base.Dispose();
        }

        #region Hash code and Equals

        /// <summary>
        /// <see cref="Object.GetHashCode"/>
        /// </summary>
        public override int GetHashCode()
        {
            int BaseHash = base.GetHashCode();

            int FieldsHashCode = 0;
            foreach (Field Field in Fields)
            {
                FieldsHashCode ^= Field.GetHashCode();
            }

            // Adding 1 to the base hash when block mode is on keeps block and non-block structures
            // from hashing alike when everything else is equal.
            if (_IsBlockMode)
            {
                BaseHash++;
            }
            
            return BaseHash ^ FieldsHashCode;
        }

        /// <summary>
        /// <see cref="DataTypeBase.SubElementContainsReferenceTo(Object)"/>
        /// </summary>
        public sealed override bool SubElementContainsReferenceTo(object TheObject)
        {
            // The fields are never reported as referring to other objects through this check.
            return false;
        }

        /// <summary>
        /// <see cref="Object.Equals(Object)"/>
        /// </summary>
        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }

            if (!(With is StructureDataType))
            {
                return false;
            }
            StructureDataType WithStructureDataType = (StructureDataType)With;

            // The field comparison runs only when the base properties and the block mode already
            // match.
            bool ContentIsEqual = base.Equals(With) && (_IsBlockMode == WithStructureDataType._IsBlockMode);

            if (ContentIsEqual)
            {
                ContentIsEqual &= _Fields.Equals(WithStructureDataType._Fields);
            }

            return ContentIsEqual;
        }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Event raised when IsBlockMode changed
        /// </summary>
        public event DataTypeEventHandler OnBlockModeChanged;

        /// <summary>
        /// Event raised when structure fields has somehow changed
        /// </summary>
        public event DataTypeEventHandler OnFieldsChanged;
        #endregion

        #region Private services

        #region CloneFrom
        internal void CloneFrom(StructureDataType FromItem)
        {
            base.CloneFrom(FromItem);

            // The field bypasses the IsBlockMode setter, so cloning ignores the read-only check
            // and raises no OnBlockModeChanged event.
            _IsBlockMode= FromItem._IsBlockMode;
            _Fields.CloneFrom(FromItem.Fields);
        }
        #endregion

        #region InternalSimpleCloneTo

        internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
        {
            /// visible DataTypesGroup (ID not available through public members)
            DataTypesGroup ParentGroup = null;

            if (GroupOwner != null)
            {
                // The destination link is looked up by the same group ID. If that group is not
                // there yet, it is cloned there first so the new structure has a parent.
                ParentGroup = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);

                if (ParentGroup == null)
                {
                    GroupOwner.InternalSimpleCloneTo(DestinationLink);
                    ParentGroup = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
                }
            }

            StructureDataType ClonedStructure = new StructureDataType(DestinationLink, ParentGroup, _ID, _Name);

            ClonedStructure.CloneFrom(this);
        }
        #endregion
        
        internal void CopyPropertiesFrom(StructureDataType SourceStructureDataType, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver)
        {
	    	base.CopyPropertiesFrom(SourceStructureDataType);
	    	
	    	// This goes through the setter, so, unlike CloneFrom, it throws on a read-only link
	    	// and raises OnBlockModeChanged when the value changes.
	    	IsBlockMode = SourceStructureDataType._IsBlockMode;
	    	_Fields.CopyContentFrom(SourceStructureDataType._Fields,UsingDataTypeCopyResolver,UsingAddressCopyResolver);
	    }

        internal override void ResetModifiedFlag()
        {
        	// While the fields' flags are being reset, their change callbacks must not mark this
        	// type as modified again. The base flag is reset last, after the flag is cleared.
        	_DiscardFieldChangeEvent= true; 
        	if(_Fields!=null)
        	{
           		foreach (Field TheField in _Fields)
            	{
                	TheField.ResetModifiedFlag();
            	}
        	}   
            _DiscardFieldChangeEvent= false;
        	 
            base.ResetModifiedFlag();
        }

        /// <summary>
        /// Handlers are detached before the fields are disposed, so clearing the list does not
        /// report a modification.
        /// </summary>
        protected override void OnClearSpecificDataAndEvents()
        {
            _Fields.OnFieldListModified -= FieldsListAsBeenModified;
            _Fields.OnElementChanged -= AFieldsAsBeenModified;
            // Clear content of the Fields list w/o raising onModified event
            _Fields.Dispose();
            _Fields.ClearSpecificDataAndEvents();
           
            OnBlockModeChanged = null;
            OnFieldsChanged = null;
        }
        #endregion Private services

        #region Copying
        /// <summary>
        /// Builds a copy under the given link and group with the same ID and name. The fields and
        /// flags are assigned directly, so no change events are raised by the setters.
        /// </summary>
        StructureDataType Copy(ISymbolsLink DestinationLink, DataTypesGroup TheParentGroup)
        {
            StructureDataType StructureDataTypeCopy = new StructureDataType(DestinationLink, TheParentGroup, _ID, _Name);

            StructureDataTypeCopy.Comment.CloneFrom(Comment);

            StructureDataTypeCopy._Access = this._Access;

            StructureDataTypeCopy._Fields.CloneFrom(this._Fields);

            StructureDataTypeCopy._IsBlockMode = this._IsBlockMode;

            StructureDataTypeCopy._SupportsUnit = this._SupportsUnit;

            StructureDataTypeCopy._Synchronous = this._Synchronous;
            
            return StructureDataTypeCopy;
        }

        #endregion Copying

        #region Events related
        void FieldsListAsBeenModified(Field TheField)
        {
            if (_DiscardFieldChangeEvent)
            {
                return;
            }
            HasBeenModified();
        }

        /// <summary>
        /// OnFieldsChanged is raised even while resets are being discarded. Only the modified flag
        /// is suppressed.
        /// </summary>
        void AFieldsAsBeenModified(Field TheField)
        {
            if (OnFieldsChanged != null)
            {
                OnFieldsChanged(this);
            }

            if (_DiscardFieldChangeEvent)
            {
                return;
            }
            HasBeenModified();
        }
        #endregion Events related
    }
}
