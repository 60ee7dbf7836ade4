using System;
using System.Xml.Serialization;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
	/// <summary>
	/// <para>This class represent a complex array data type defined in Symbol Sharing system</para>
	/// <para>This class inherit from the base class <see cref="DataTypeBase">DataTypeBase</see></para>
	/// <para>For description of complex data type management in Symbol sharing please refer to the section:<br/>@ref SS_UnderstandingComplexDataTypesManagement<br/></para>
	/// <para>Array is a complex data type with the following characteristics:
    /// <list type="table">
	/// <listheader><term>Characteristics</term><description>value or possibles values</description></listheader>
	/// <item><term>Attachement point</term><description>Attached on top of the Datatype: <see cref="ArrayDataType.AttachedType">AttachedType</see></description></item>
	/// <item><term>Addressable</term><description>Non</description></item>
	/// <item><term>Navigable</term><description>Yes</description></item>
	/// <item><term>Data access</term><description>Yes (mandatory)</description></item>
	/// <item><term>Parenting</term><description>Slave</description></item>
	/// </list></para>
	/// <para>The parameters specific for this type (@ref SS_UnderstandingComplexDataTypesManagement_OverallManagementDiagram) are:
    /// <list type="table">
	/// <listheader><term>Parameters</term><description>value or possibles values</description></listheader>
	/// <item><term>Data type kind:</term><description><see cref="ArrayDataType.DataTypeKind">DataTypeKind</see></description></item>
	/// <item><term>Attached data type</term><description><see cref="AttachedType">AttachedType</see></description></item>
	/// <item><term>User visible type Name:</term><description>AttachedType.Name or <see cref="UserVisibleTypeName">UserVisibleTypeName</see></description></item>
	/// <item><term>String Length:</term><description><see cref="StringLength">StringLength</see></description></item>
	/// <item><term>BitsDefinition:</term><description><see cref="BitsDefinition">BitsDefinition</see></description></item>
	/// <item><term>Dimensions:</term><description><see cref="Dimensions">Dimensions</see></description></item>
    /// <item><term>BlockMode:</term><description><see cref="IsBlockMode">IsBlockMode</see></description></item>
	/// </list></para>
	/// </summary>
	public class ArrayDataType : DataTypeBase
	{
		private readonly ArrayDimensionList _Dimensions;
		private bool						_DiscardDimentionChangeEvent;
		private bool						_AutomaticNaming;
		private DataTypeKind				_DataTypeKind;
		private string						_UserVisibleTypeName;
		private string						_ElementUserVisibleTypeName;
		private DataTypeBase				_AttachedType;
		private BitsManagement				_BitsDefinition;
		private int							_StringLength;
		private bool						_IsBlockMode = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayDataType"/> class.
		/// </summary>
		/// <param name="AttachedToLink">The attached to link.</param>
		/// <param name="TheParentGroup">The parent group.</param>
		public ArrayDataType(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup)
			: base(ComplexDataTypeKind.Array, AttachedToLink, TheParentGroup)
		{
			_SupportsUnit = false;

			_AutomaticNaming = true;
			_Dimensions = new ArrayDimensionList(this);
			_Dimensions.OnListChanged += WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged += WhenADimensionChanged;

			ComputeAutomaticName();

			AddToParent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayDataType"/> class with a specified ID; the name is computed automatically.
		/// </summary>
		/// <param name="AttachedToLink">The attached to link.</param>
		/// <param name="TheParentGroup">The parent group.</param>
		/// <param name="WithID">The with ID.</param>
		public ArrayDataType(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, string WithID)
			: this(AttachedToLink, TheParentGroup, WithID, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayDataType"/> class.
		/// </summary>
		/// <param name="AttachedToLink">The attached to link.</param>
		/// <param name="TheParentGroup">The parent group.</param>
		/// <param name="WithID">The with ID.</param>
		/// <param name="WithName">Name of the with.</param>
		public ArrayDataType(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, string WithID, string WithName)
			: base(ComplexDataTypeKind.Array, AttachedToLink, TheParentGroup, WithID)
		{
			_SupportsUnit = false;

			// An explicit name switches automatic naming off; ComputeAutomaticName below then only
			// rebuilds the full name around it.
			if (string.IsNullOrEmpty(WithName))
				_AutomaticNaming = true;
			else
				_Name = WithName;

			_Dimensions = new ArrayDimensionList(this);
			_Dimensions.OnListChanged += WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged += WhenADimensionChanged;

			ComputeAutomaticName();

			AddToParent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayDataType"/> class.
		/// </summary>
		/// <param name="AttachedToLink">The attached to link.</param>
		/// <param name="TheParentGroup">The parent group.</param>
		/// <param name="WithDimentionType">The with dimention type.</param>
		/// <param name="WidthDimentionComplexType">Type of the width dimention complex.</param>
		public ArrayDataType(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, DataTypeKind WithDimentionType, DataTypeBase WidthDimentionComplexType = null)
			: base(ComplexDataTypeKind.Array, AttachedToLink, TheParentGroup)
		{
			_SupportsUnit = true;

			_AutomaticNaming = true;
			_DataTypeKind = WithDimentionType;
			_AttachedType = WidthDimentionComplexType;
			_Dimensions = new ArrayDimensionList(this);
			_Dimensions.OnListChanged += WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged += WhenADimensionChanged;

			// Constructing an ArrayDimension with this array as owner is presumably what adds the
			// first dimension; the local variable itself is not used afterward.
			ArrayDimension Test = new ArrayDimension(this);

			ComputeAutomaticName();

			AddToParent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayDataType"/> class.
		/// </summary>
		/// <param name="AttachedToLink">The attached to link.</param>
		/// <param name="TheParentGroup">The parent group.</param>
		/// <param name="WithDimensionType">The with dimention type.</param>
		/// <param name="WidthDimensionComplexType">Type of the width dimention complex.</param>
		/// <param name="WithDimensionStartIndex">Start index of the with dimension.</param>
		/// <param name="WithDimensionSize">Size of the with dimension.</param>
		public ArrayDataType(ISymbolsLink AttachedToLink, DataTypesGroup TheParentGroup, DataTypeKind WithDimensionType, DataTypeBase WidthDimensionComplexType, int WithDimensionStartIndex, int WithDimensionSize)
			: base(ComplexDataTypeKind.Array , AttachedToLink, TheParentGroup)
		{
			_SupportsUnit = true;

			_AutomaticNaming = true;
			_DataTypeKind = WithDimensionType;
			_AttachedType = WidthDimensionComplexType;
			_Dimensions = new ArrayDimensionList(this);
			_Dimensions.OnListChanged += WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged += WhenADimensionChanged;

			// Same as the simpler constructor, but the first dimension gets the given start index
			// and size.
			ArrayDimension Test = new ArrayDimension(this, WithDimensionStartIndex, WithDimensionSize);

			ComputeAutomaticName();

			AddToParent();
		}

		#region nternal code management
		internal ArrayDataType(DataTypeBase ReplacedDataTypeBase)
			: base(ComplexDataTypeKind.Array, ReplacedDataTypeBase)
		{
			// This constructor is used when the type replaces another one: it keeps the unit
			// support of the replaced type and does not compute a name or call AddToParent.
			_SupportsUnit = ReplacedDataTypeBase.SupportsUnit;

			_Dimensions = new ArrayDimensionList(this);
			_Dimensions.OnListChanged += WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged += WhenADimensionChanged;
		}
		#endregion

		/// <summary>
		/// <para>This parameter defines the name that the type associated with this data type will have for the user</para>
		/// <para>Setting a new value for this property will automatically set the flag <see cref="ArrayDataType.AutomaticNaming">AutomaticNaming</see> to <i>false</i></para>
		/// <para>In CoDeSys this parameter is known as "Name"</para>
		/// </summary>
		/// <example>
		/// <code source="..\SymbolSharingEngineExamples\Examples_DataTypes.cs" region="ST_ArrayDataTypeNameExample" language="CS"/>
		/// </example>
		public override string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				// Any real change of name switches automatic naming off, so later changes to kind
				// or dimensions no longer overwrite it.
				if (_Name != value)
				{
					_AutomaticNaming = false;
				}
				base.Name = value;
			}
		}

		/// <summary>
		/// <para>Returns the number of dimensions</para>
		/// <para>For accessing a specific dimension the <see cref="ArrayDataType.Dimensions">Dimensions</see> list must be used</para>
		/// </summary>
		/// <example>
		/// <code source="..\SymbolSharingEngineExamples\Examples_DataTypesUsage.cs" region="ST_ArrayDataTypeDimensionsListUseExample" language="CS"/>
		/// </example>
		public int NumberOfDimensions
		{
			get
			{
				return _Dimensions.Count;
			}
		}

		/// <summary>
		/// This parameter defines if the variable of this data type will be processed in Block mode (true) or in Draw mode (false)
		/// </summary>
		public bool IsBlockMode
		{
			get
			{
				return _IsBlockMode;
			}
			set
			{
				// Every setter first rejects changes on a read-only link, before any value or
				// event is touched.
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (_IsBlockMode != value)
				{
					_IsBlockMode = value;
					if (OnBlockModeChanged != null)
						OnBlockModeChanged(this);
					HasBeenModified();
				}
			}
		}

		/// <summary>
		/// <para>Specifies the kind of dimension that constitutes the array</para>
		/// <para>If this property is defined with one of the simple data type kind then the <see cref="ArrayDataType.AttachedType">AttachedType</see> must be set to null Otherwise the DataTypeKind will be automatically updated by Symbol Sharing Engine</para>
		/// <para>If this property is defined with one of the complex data type kind then the <see cref="ArrayDataType.AttachedType">AttachedType</see> must be set to none null (or it will raise an exception)</para>
		/// <para>Note that some DataTypeKind <b>can't</b> be set as a dimension</para>
		/// <para>Defined this parameter to NotDefined (default) if this data type is used as a PointerType for a pointer data type (or a subclass of it)</para>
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
					throw new LinkAccessException(_AttachedToLink);

				if (value == DataTypeKind.NotDefined)
					throw new SymbolsSharingException("Invalid Data Type Kind");

				// DataTypeKind values above Array are complex kinds, reached only through
				// AttachedType; NotDefined is rejected by the earlier check, so the second
				// condition never changes the result here.
				if ((value > DataTypeKind.Array) && (value != DataTypeKind.NotDefined))
					throw new SymbolsSharingException("Can't set DataTypeKind for ComplexDataTypeKind");

				if (_DataTypeKind != value)
				{
					_DataTypeKind = value;
					ValidateTypeFromDataTypeKind();

					if (OnDataTypeKindChanged != null)
						OnDataTypeKindChanged(this);
					if (OnDimensionTypeChanged != null)
						OnDimensionTypeChanged(this);

					HasBeenModified();
				}
			}
		}

		/// <summary>
		/// <para>If this parameter is not <b>null</b>, it means that the data type associated with this dimension is complex</para>
		/// <para>If this parameter is not <b>null</b>, then it means that the dimension type is the same as the one of the AttachedType <see cref="ArrayDataType.DataTypeKind">DataTypeKind</see> </para>
		/// <para>If this parameter is <b>null</b> it means that the data type associated with this dimension is one of the simple data type kind Boolean, Word, DWord, Byte, etc...</para>
		/// </summary>
		public DataTypeBase AttachedType
		{
			get
			{
				return _AttachedType;
			}
			set
			{
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (_AttachedType != value)
				{
					// The handlers of the old attached type must be removed before the field is
					// replaced, or the old type would keep calling into this array on modify,
					// replace or delete.
					if (_AttachedType != null)
						DetachFromDataType();

					_AttachedType = value;
					if (_AttachedType == null)
						_DataTypeKind = DataTypeKind.NotDefined;

					ValidateTypeFromAttachedType();

					if (OnAttachedTypeChanged != null)
						OnAttachedTypeChanged(this);
					if (OnDimensionTypeChanged != null)
						OnDimensionTypeChanged(this);

					HasBeenModified();
				}
				else if (value == null)
				{
					// Clearing AttachedType when it is already null, on an array whose kind is
					// still complex, goes through the DataTypeKind setter with NotDefined, which
					// always throws "Invalid Data Type Kind".
					if (_DataTypeKind > DataTypeKind.Array)
						DataTypeKind = DataTypeKind.NotDefined;	// This will raise exception
				}
			}
		}

		/// <summary>
		/// <para>This string define the default user visible type name for the dimension, in some case it can be used when element complex type is not available as an IEC type on the target, or when complex types are not supported and an alias is requested</para>
		/// <para>If this string is not define (empty string) then the <see cref="ArrayDataType.ElementUserVisibleTypeName">ElementUserVisibleTypeName</see> is returned</para>
		/// <para>When defined this string is used as the base for the <see cref="ArrayDataType.Name">Name</see> of the array data type</para>
		/// </summary>
		public string UserVisibleTypeName
		{
			get
			{
				if (!string.IsNullOrEmpty(_UserVisibleTypeName))
					return _UserVisibleTypeName;	// Overloaded name

				// For simple kinds the kind name is returned when no alias is set; NotDefined
				// sorts above Array, so it falls through to its own check below.
				if (_DataTypeKind <= DataTypeKind.Array)
					return string.IsNullOrEmpty(_UserVisibleTypeName) ? _DataTypeKind.PrimaryName() : _UserVisibleTypeName;

				if (_DataTypeKind == DataTypeKind.NotDefined)
					return string.IsNullOrEmpty(_UserVisibleTypeName) ? string.Empty : _UserVisibleTypeName;

				if (_AttachedType != null)
					return _AttachedType.Name;
				return "";
			}
			set
			{
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (_UserVisibleTypeName != value)
				{
					_UserVisibleTypeName = value;

					if (OnUserVisibleTypeNameChanged != null)
						OnUserVisibleTypeNameChanged(this);
					// The array name is recomputed here, whereas an ElementUserVisibleTypeName
					// change is reflected only on the next recomputation.
					if (_AutomaticNaming)
						ComputeAutomaticName();

					HasBeenModified();
				}
			}
		}

		/// <summary>
		/// This string define the default element user visible type name for the dimension (this will be use as an alias definition if supported by the target). When used with <see cref="ArrayDataType.DataTypeKind">DataTypeKind</see> define to <i>NotDefined</i> this type can be used to defined a user visible pointer type
		/// </summary>
		public string ElementUserVisibleTypeName
		{
			get
			{
				if (_DataTypeKind < DataTypeKind.Array)
				{
					return string.IsNullOrEmpty(_ElementUserVisibleTypeName) ? _DataTypeKind.PrimaryName() : _ElementUserVisibleTypeName;
				}

				if (DataTypeKind.NotDefined.Equals(_DataTypeKind))
				{
					return string.IsNullOrEmpty(_ElementUserVisibleTypeName) ? string.Empty : _ElementUserVisibleTypeName;
				}

				if (_AttachedType != null)
					return _AttachedType.Name;
				return "";
			}
			set
			{
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (_DataTypeKind > DataTypeKind.Array)
					throw new SymbolsSharingException("Cant set a ElementUserVisibleTypeName for array based on a Complex data type");

				if (_ElementUserVisibleTypeName != value)
				{
					_ElementUserVisibleTypeName = value;

					if (OnElementUserVisibleTypeNameChanged != null)
						OnElementUserVisibleTypeNameChanged(this);

					HasBeenModified();
				}
			}
		}

		/// <summary>
		/// Definition of the Bit Management for this array type (for Bitfield and Bitstring DataTypeKind)
		/// </summary>
		public BitsManagement BitsDefinition
		{
			get
			{
				return _BitsDefinition;
			}
		}

		/// <summary>
		/// This parameter is used when the DataTypeKind is String or UnicodeString
		/// </summary>
		public int StringLength
		{
			get
			{
				return _StringLength;
			}
			set
			{
				if (_AttachedToLink.ReadOnly)
					throw new LinkAccessException(_AttachedToLink);

				if (!DataTypeKind.String.Equals(_DataTypeKind))
				{
					if (!DataTypeKind.UnicodeString.Equals(_DataTypeKind))
					{
						// Setting 0 on a non-string kind is accepted silently so copying a default
						// value never throws.
						if (value != 0)	// Just applying default value is ignored
							throw new SymbolsSharingException("The DataTypeKind is not String or UnicodeString");
					}
				}

				if (_StringLength != value)
				{
					_StringLength = value;

					if (OnStringLengthChanged != null)
						OnStringLengthChanged(this);

					HasBeenModified();
				}
			}
		}

		#region Base abstract class implementation

		/// <summary>
		/// This array type support synchronous (See <see cref="Symbols.IsSynchronous">Synchronous support in symbols</see> for more details on sync and async management)
		/// </summary>
		public override bool SupportsSynchronous
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// List of the dimensions defined in this array type
		/// </summary>
		public ArrayDimensionList Dimensions
		{
			get
			{
				return _Dimensions;
			}
		}

		/// <summary>
		/// Always return <i>true</i> as array management is defined in Kernel for all platform and the content of the dimensions definition is always passed even if the attach type is a user complex type
		/// </summary>
		public sealed override bool ManageSubElements
		{
			get
			{
				return true;
			}
		}

		#endregion

		/// <summary>
		/// This parameter define the automatic naming feature for this data type, when set to <i>true</i> then the data type name is always update following changed applied to it
		/// </summary>
		public bool AutomaticNaming
		{
			get
			{
				return _AutomaticNaming;
			}
			set
			{
				if (_AutomaticNaming != value)
				{
					_AutomaticNaming = value;
					if (_AutomaticNaming)
						ComputeAutomaticName();
				}
			}
		}

		/// <summary>
		/// Return <i>true</i> if the user visible type name of this array has been overloaded
		/// </summary>
		public bool AsLocalUserVisibleTypeName
		{
			get
			{
				return !string.IsNullOrEmpty(_UserVisibleTypeName);
			}
		}

		/// <summary>
		/// Return <i>true</i> if the element visible type name of this array has been overloaded
		/// </summary>
		public bool AsLocalElementUserVisibleTypeName
		{
			get
			{
				return !string.IsNullOrEmpty(_ElementUserVisibleTypeName);
			}
		}

		/// <summary>
		/// This method release this object and all the sub elements (this object can't be use anymore after this method has been call)
		/// </summary>
		public override void Dispose()
		{
			_Dimensions.OnListChanged -= WhenDimensionsListChanged;
			_Dimensions.OnDimensionInternalChanged -= WhenADimensionChanged;
			_Dimensions.Dispose();

			if (_AttachedType != null)
				DetachFromDataType();

			if (_BitsDefinition != null)
			{
				_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
				_BitsDefinition = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="System.Object"/>
		/// </returns>
		public override int GetHashCode()
		{
			// Do not include _ID, AutomaticNaming, ElementUserVisibleTypeName
			int HashCode = (Convert.ToInt32(_IsBlockMode) << 4) + (_Access.GetHashCode()) << 8 + ((_StringLength.GetHashCode() << 4) ^ _Dimensions.Count) << 16;

			if (_UserVisibleTypeName != null)
				HashCode += _UserVisibleTypeName.GetHashCode();
			// The element kind value is placed in the high bits; the attached type is hashed by
			// ID, the same value Equals compares.
			HashCode += (int) _DataTypeKind << 26;

			if (_AttachedType != null)
				HashCode += _AttachedType.ID.GetHashCode();

			if (_BitsDefinition != null)
				HashCode ^= _BitsDefinition.GetHashCode();

			if (Unit != null)
				HashCode += Unit.GetHashCode();

			foreach (ArrayDimension Dim in Dimensions)
				HashCode += Dim.GetHashCode();

			// The base hash is combined with the array-specific part; the fields listed as
			// excluded do not take part in the hash.
			return base.GetHashCode() ^ HashCode;
		}

		/// <summary>
		/// Indicate if the given object is used by a sub element of this element
		/// </summary>
		/// <param name="TheObject">The object being checked</param>
		/// <returns><i>True</i> if the object is used by a sub element, <i>false</i> if the object is not used</returns>
		public sealed override bool SubElementContainsReferenceTo(object TheObject)
		{
			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to this instance
		/// </summary>
		/// <param name="With">The <see cref="System.Object"/> to compare with this instance</param>
		/// <returns><i>true</i> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <i>false</i></returns>
		public override bool Equals(object With)
		{
			if (With == null)
				return false;

			if (!(With is ArrayDataType))
				return false;

			ArrayDataType WithArrayDataType = With as ArrayDataType;
			bool EqualityCondition = (base.Equals(With) && (_IsBlockMode == WithArrayDataType._IsBlockMode)
													&& (_DataTypeKind == WithArrayDataType._DataTypeKind)
													&& (_StringLength == WithArrayDataType._StringLength)
													&& (_UserVisibleTypeName == WithArrayDataType._UserVisibleTypeName));
			// Dimension lists are compared as a whole through ArrayDimensionList.Equals, after the
			// scalar fields have been compared.
			EqualityCondition &= _Dimensions.Equals(WithArrayDataType._Dimensions);

			// The attached type is compared by ID, not by reference, so two arrays in different
			// links that point to types with the same ID compare equal.
			if (_AttachedType != null)
				EqualityCondition &= WithArrayDataType._AttachedType != null && _AttachedType.ID == WithArrayDataType._AttachedType.ID;

			// The attached type and bits definition are only compared when this instance has one,
			// so an instance lacking one can still match another that has one.
			if (_BitsDefinition != null)
				EqualityCondition &= _BitsDefinition.Equals(WithArrayDataType._BitsDefinition);

			return (EqualityCondition);
		}

		/// <summary>
		/// Raised when this array number of dimensions changed
		/// </summary>
		public event DataTypeEventHandler	OnNumberOfDimensionsChanged;

		/// <summary>
		/// Raised when the block mode property of this dimension changed
		/// </summary>
		public event DataTypeEventHandler	OnBlockModeChanged;

		/// <summary>
		/// Raised when the type or the size of a dimension (or number of) is changed
		/// </summary>
		public event DataTypeEventHandler	OnDimensionChanged;

		/// <summary>
		/// Raised when the data type kind of this dimension changed
		/// </summary>
		public event DataTypeEventHandler	OnDimensionTypeChanged;

		/// <summary>
		/// Raised when the internal data type of this array changed
		/// </summary>
		public event DataTypeEventHandler OnDataTypeKindChanged;

		/// <summary>
		/// Raised when the AttachedType of this array changed
		/// </summary>
		public event DataTypeEventHandler	OnAttachedTypeChanged;

		/// <summary>
		/// Raised when the user visible type name of the array or the element is changed
		/// </summary>
		public event DataTypeEventHandler 	OnUserVisibleTypeNameChanged;

		/// <summary>
		/// Raised when the element user visible type name of the array or the element is changed
		/// </summary>
		public event DataTypeEventHandler OnElementUserVisibleTypeNameChanged;

		/// <summary>
		/// Raised when the internal bits definition of this data type changed ( <see cref="BitsManagement.OnElementChanged">OnElementChanged</see> for more details )
		/// </summary>
		public event DataTypeEventHandler OnBitsDefinitionChanged;

		/// <summary>
		/// Raised when the string length of this data type changed
		/// </summary>
		public event DataTypeEventHandler OnStringLengthChanged;

		#region DataTypeBase abstract methods implementation (not reuse in complex data type)

		/// <summary>
		/// Do a simple clone of this element into the destination link (used by the cloning feature)
		/// </summary>
		/// <param name="DestinationLink">Destination link for the clone operation</param>
		internal override void InternalSimpleCloneTo(InternalSymbolsLink DestinationLink)
		{
			DataTypesGroup ParentGroup = null;
			if (GroupOwner != null)
			{
				// The parent group is looked up by ID in the destination link and cloned there
				// first if missing, so the new array can register under it.
				ParentGroup = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
				if (ParentGroup == null)
				{
					GroupOwner.InternalSimpleCloneTo(DestinationLink);
					ParentGroup = DestinationLink.IdGenerator.GetDataTypesGroupAssociatedToID(GroupOwner.ID);
				}
			}

			// The clone keeps the source ID and name, so references by ID still match in the
			// destination link.
			ArrayDataType NewArrayDataType = new ArrayDataType(DestinationLink, ParentGroup, _ID, _Name);
			NewArrayDataType.CopyPropertiesFrom(this, null, null);
		}

		/// <summary>
		/// Copy the elements of the source data type into this data type
		/// </summary>
		/// <param name="SourceDataType"></param>
		/// <param name="UsingDataTypeCopyResolver"></param>
		/// <param name="UsingAddressCopyResolver"></param>
		internal override void CopyPropertiesFrom(DataTypeBase SourceDataType, DataTypeCopyResolver UsingDataTypeCopyResolver, AddressCopyResolver UsingAddressCopyResolver)
		{
			base.CopyPropertiesFrom(SourceDataType);
			ArrayDataType WithSourceArrayType = SourceDataType as ArrayDataType;

			// Setting IsBlockMode first means a read-only destination link throws before any other
			// field is copied.
			IsBlockMode = WithSourceArrayType._IsBlockMode;

			// The naming flag is copied before the name-related properties, so their setters
			// recompute the name only when the source also used automatic naming.
			_AutomaticNaming = WithSourceArrayType._AutomaticNaming;
			UserVisibleTypeName = WithSourceArrayType._UserVisibleTypeName;
			ElementUserVisibleTypeName = WithSourceArrayType._ElementUserVisibleTypeName;

			// Copy the attach element first
			if (WithSourceArrayType._DataTypeKind <= DataTypeKind.Array && WithSourceArrayType._DataTypeKind != DataTypeKind.NotDefined)
				DataTypeKind = WithSourceArrayType._DataTypeKind;
			else if (WithSourceArrayType._AttachedType == null)
			{
				if (_AttachedType != null)
					AttachedType = null;
				else
					ValidateTypeFromAttachedType();
			}
			else
			{
				DataTypeBase ExistingTypeFound;
				if (UsingDataTypeCopyResolver != null)
					UsingDataTypeCopyResolver(WithSourceArrayType._AttachedType.ID, out ExistingTypeFound);
				else
					ExistingTypeFound = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(WithSourceArrayType.AttachedType.ID);
				if (ExistingTypeFound == null)
				{
					// A complex element type missing from the destination link is cloned there
					// first, then looked up again by ID.
					WithSourceArrayType._AttachedType.InternalSimpleCloneTo(_AttachedToLink as InternalSymbolsLink);
					ExistingTypeFound = _AttachedToLink.IdGenerator.GetDataTypeAssociatedToID(WithSourceArrayType.AttachedType.ID);
				}
				AttachedType = ExistingTypeFound;
			}

			StringLength = WithSourceArrayType._StringLength;

			if (WithSourceArrayType._BitsDefinition != null)
			{
				if (_BitsDefinition == null)
				{
					_BitsDefinition = new BitsManagement(_AttachedToLink);
					_BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;
				}
				_BitsDefinition.CloneFrom(WithSourceArrayType._BitsDefinition);
				if (OnBitsDefinitionChanged !=  null)
					OnBitsDefinitionChanged(this);
			}
			else if (_BitsDefinition != null)
			{
				_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
				_BitsDefinition = null;
				if (OnBitsDefinitionChanged != null)
					OnBitsDefinitionChanged(this);
			}

			// Copy the dimensions
			_Dimensions.CloneFrom(WithSourceArrayType.Dimensions);
		}

		/// <summary>
		/// Clear the modified flag of this array (clear also sub elements modifed flag)
		/// </summary>
		internal override void ResetModifiedFlag()
		{
			// Clear all dimensions changed flag
			_DiscardDimentionChangeEvent = true;
			if (_Dimensions != null)
			{
				foreach (ArrayDimension Dimen in _Dimensions)
					Dimen.ModifiedFlag = false;
			}
			_DiscardDimentionChangeEvent = false;

			base.ResetModifiedFlag();
		}

		/// <summary>
		/// Method executed when the element is disposed
		/// </summary>
		protected override void OnClearSpecificDataAndEvents()
		{
			if (_BitsDefinition != null)
			{
				_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
				_BitsDefinition = null;
				if (OnBitsDefinitionChanged != null)
					OnBitsDefinitionChanged(this);
			}
			OnBitsDefinitionChanged = null;
			OnStringLengthChanged = null;
			OnUserVisibleTypeNameChanged = null;

			if (_AttachedType != null)
			{
				_AttachedType = null;
				if (OnAttachedTypeChanged != null)
					OnAttachedTypeChanged(this);
			}
			OnAttachedTypeChanged = null;
			OnDataTypeKindChanged = null;
			OnDimensionTypeChanged = null;

			// The dimension list is disposed only when it holds dimensions; Dispose also calls
			// _Dimensions.Dispose, with no count check.
			if (_Dimensions.Count > 0)
				_Dimensions.Dispose();
			OnDimensionChanged = null;
			OnBlockModeChanged = null;
			OnNumberOfDimensionsChanged = null;
		}

		#endregion
		#region Private code management

		private void ValidateTypeFromDataTypeKind()
		{
			bool DisplayUnitSupported = true;

			// AvoidMultipleNotification stays raised while several fields are changed one after
			// the other, and is lowered only at the end of the method.
			AvoidMultipleNotification = true;
			if (_DataTypeKind < DataTypeKind.Array)
			{
				if (_AttachedType != null)
				{
					// Choosing a simple kind releases any attached complex type, so a simple kind
					// and an attached type never coexist after this method.
					DetachFromDataType();
					_AttachedType = null;
					if (OnAttachedTypeChanged != null)
						OnAttachedTypeChanged(this);
				}
			}
			else
				DisplayUnitSupported = false;

			if ((_DataTypeKind != DataTypeKind.String) && (_DataTypeKind != DataTypeKind.UnicodeString))
			{
				if (_StringLength != 0)
				{
					if (OnStringLengthChanged != null)
						OnStringLengthChanged(this);
					// Only String and UnicodeString keep a length; any other kind resets it to 0.
					// The StringLength setter accepts 0 for these kinds and throws for anything
					// else.
					_StringLength = 0;
				}
			}
			else
				DisplayUnitSupported = false;

			if ((_DataTypeKind == DataTypeKind.BitField) || (_DataTypeKind == DataTypeKind.BitString))
			{
				if (_BitsDefinition != null)
				{
					_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
					_BitsDefinition = null;
				}

				// Each switch to BitField or BitString builds a fresh BitsManagement, so a bit
				// layout already present is dropped rather than carried over.
				_BitsDefinition = new BitsManagement(_AttachedToLink);
				_BitsDefinition.OnElementChanged += WhenBitsDefinitionAsChanged;

				if (OnBitsDefinitionChanged != null)
					OnBitsDefinitionChanged(this);
			}
			else
			{
				if (_BitsDefinition != null)
				{
					_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
					_BitsDefinition = null;
					if (OnBitsDefinitionChanged != null)
						OnBitsDefinitionChanged(this);
				}
			}

			// Units are kept only for simple, non-string kinds. UnSupportUnit is called only when
			// support is lost; regaining support just sets the flag.
			if (DisplayUnitSupported != _SupportsUnit)
			{
				if (!DisplayUnitSupported)
					UnSupportUnit();
				else
					_SupportsUnit = true;
			}

			if (_AutomaticNaming)
				ComputeAutomaticName();

			AvoidMultipleNotification = false;
		}

		private void ValidateTypeFromAttachedType()
		{
			AvoidMultipleNotification = true;

			if ((_DataTypeKind == DataTypeKind.BitField) || (_DataTypeKind == DataTypeKind.BitString))
			{
				if (_BitsDefinition != null)
				{
					_BitsDefinition.OnElementChanged -= WhenBitsDefinitionAsChanged;
					_BitsDefinition = null;
					if (OnBitsDefinitionChanged != null)
						OnBitsDefinitionChanged(this);
				}
			}

			if ((_DataTypeKind == DataTypeKind.String) || (_DataTypeKind == DataTypeKind.UnicodeString))
			{
				if (_StringLength != 0)
				{
					_StringLength = 0;
					if (OnStringLengthChanged != null)
						OnStringLengthChanged(this);
				}
			}

			if (_AttachedType != null)
			{
				// With an attached type the element kind always follows the attached type's Kind,
				// so any DataTypeKind set earlier is overwritten here.
				if (_DataTypeKind != ConvertAsDataTypeKind(_AttachedType.Kind))
				{
					_DataTypeKind = ConvertAsDataTypeKind(_AttachedType.Kind);
					if (OnDataTypeKindChanged != null)
						OnDataTypeKindChanged(this);
				}

				// AttachToDataType runs only after _AttachedType holds the new value, so the
				// modify, replace and delete handlers are bound to that type.
				AttachToDataType();

				UnSupportUnit();

				// A complex element type cannot keep a local element alias; the
				// ElementUserVisibleTypeName setter refuses one while the kind is complex.
				if (_ElementUserVisibleTypeName != null)
				{
					_ElementUserVisibleTypeName = null;
					if (OnElementUserVisibleTypeNameChanged != null)
						OnElementUserVisibleTypeNameChanged(this);
				}
			}
			else
			{
				if (_DataTypeKind != DataTypeKind.NotDefined)
				{
					_DataTypeKind = DataTypeKind.NotDefined;
					if (OnDataTypeKindChanged != null)
						OnDataTypeKindChanged(this);

					UnSupportUnit();
				}
			}

			if (_AutomaticNaming)
				ComputeAutomaticName();

			AvoidMultipleNotification = false;
		}

		private void WhenBitsDefinitionAsChanged()
		{
			if (OnBitsDefinitionChanged != null)
				OnBitsDefinitionChanged(this);

			HasBeenModified();
		}

		private void AttachToDataType()
		{
			_AttachedType.OnItemModified += OnDimensionAttachedTypeModified;
			_AttachedType.OnDataTypeReplaced += OnDimensionDataTypeReplaced;
			_AttachedType.OnDataTypeDeleted += OnDimensionDataTypeDeleted;
		}

		private void DetachFromDataType()
		{
			_AttachedType.OnItemModified -= OnDimensionAttachedTypeModified;
			_AttachedType.OnDataTypeReplaced -= OnDimensionDataTypeReplaced;
			_AttachedType.OnDataTypeDeleted -= OnDimensionDataTypeDeleted;
		}

		private void OnDimensionDataTypeReplaced(DataTypeBase CurrentDataType, DataTypeBase ByNewDataType)
		{
			// A replaced attached type is followed through the AttachedType setter, which moves
			// the handlers and updates the kind and name.
			AttachedType = ByNewDataType;
		}

		private void OnDimensionAttachedTypeModified(IItemCommonProperties TheItem)
		{
			// Notifications from an attached type whose modified flag is clear are ignored; only
			// real modifications rename this array.
			if (!TheItem.ModifiedFlag)
				return;

			if (_AutomaticNaming)
			{
				ComputeAutomaticName();
				HasBeenModified();
			}
		}

		private void OnDimensionDataTypeDeleted(DataTypeBase TheDataType)
		{
			// A deleted attached type resets the element kind to NotDefined through the setter.
			AttachedType = null;
		}

		private void WhenDimensionsListChanged()
		{
			if (OnNumberOfDimensionsChanged != null)
				OnNumberOfDimensionsChanged(this);
			if (_AutomaticNaming)
				ComputeAutomaticName();

			HasBeenModified();
		}

		private void WhenADimensionChanged()
		{
			if (OnDimensionChanged != null)
				OnDimensionChanged(this);
			if (_AutomaticNaming)
				ComputeAutomaticName();

			// The when a dimension has been changed internally the Modified flag is forced by the Dimension so no need to apply it here
			if (_DiscardDimentionChangeEvent)
				return;

			HasBeenModified();
		}

		private void ComputeAutomaticName()
		{
			// When automatic naming is off, _Name stays as set and only the full name is rebuilt.
			if (!_AutomaticNaming)
			{
				BuildFullName();
				return;
			}

			string ElementName;
			if (string.IsNullOrEmpty(_ElementUserVisibleTypeName))
			{
				// NotDefined yields the fixed element part "None_", so the name reads
				// "ArrayOf_None_" plus the dimension parts.
				if (_DataTypeKind == DataTypeKind.NotDefined)
					ElementName = "None_";
				else if (_DataTypeKind < DataTypeKind.Array)
				{
					ElementName = _DataTypeKind.PrimaryName();
					if (_DataTypeKind == DataTypeKind.String || _DataTypeKind == DataTypeKind.UnicodeString)
						ElementName += _StringLength.ToString();
				}
				else
					ElementName = _AttachedType.Name;
			}
			else
				ElementName = Utilities.MakeItemNameIECCompatibleName(_ElementUserVisibleTypeName);

			string PreviousName = _Name;

			// Worked example: Int kind with dimensions (0,10) and (1,5) gives
			// "ArrayOf_Int_0_10_1_5". A String kind with StringLength 20 gives "ArrayOf_String20"
			// followed by the dimension parts.
			_Name = "ArrayOf_" + ElementName;
			foreach (ArrayDimension dim in _Dimensions)
				_Name += ("_" + dim.StartIndex + "_" + dim.Size);
			BuildFullName();

			// RaiseNameModified is raised only when the computed name differs, so repeated
			// recomputation does not flood listeners.
			if (PreviousName != _Name)
				RaiseNameModified();
		}

		#endregion
	}
}
