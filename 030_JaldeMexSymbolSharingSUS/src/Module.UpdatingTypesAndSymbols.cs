/*
 * Updates an in-memory model of data types and symbols from XML definition nodes, reusing objects
 * that already exist under the same ID instead of recreating them. Each data type updater reads
 * one definition child element. When a definition or kind is missing or cannot be parsed, it falls
 * back to DataTypeKind.UserDUT and records a data error through _AssociatedLink.
 * UpdateArrayDimensions and UpdateFieldList reconcile ordered child lists the same way: collect
 * settings, drop items whose ID disappeared, sort and check, then update or create the rest.
 * Complex type references go through ResolveAssociatedDataTypeForDataTypeElement, which builds a
 * pending entry of _FuturDataTypeToProcess on demand. Symbols are walked recursively from a root
 * through nested groups, and each existing entry in _ExistingSymbols is flagged as updated;
 * CleanRemainingDataTypes disposes data types left unflagged in _ExistingDataTypes, so it belongs
 * after all updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.IO.Packaging;

using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.SUS
{
  public partial class Module:IModuleExtension,IDisposable,IModuleExecutionContext
  {
    /// <summary>
    /// Refreshes a named basic type from the NamedBasicDataType child of its source node.
    /// UpdateDataTypeBase runs first, so its changes stay applied even when this method later stops
    /// with OverridenType forced to UserDUT.
    /// </summary>
    private void UpdateNamedBasicDataType(NamedBasicDataType TheDataType, FuturDataType FromDataTypeInfo)
    {
      UpdateDataTypeBase(TheDataType, FromDataTypeInfo, false);
      // The XmlNode indexer returns the first child element with this exact, case-sensitive name,
      // or null when there is none.
      XmlNode DataTypeNode = FromDataTypeInfo.SourceLocation["NamedBasicDataType"];
      if (DataTypeNode==null)
      {
        TheDataType.OverridenType = DataTypeKind.UserDUT;
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", NamedBasicDataType Definition missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }
      XmlAttribute TheAttribute = DataTypeNode.Attributes["OveriddenDataType"];
      if (TheAttribute!=null)
      {
        DataTypeKind OverridenDataType;
        // Enum.TryParse is case-sensitive here and also accepts numeric text, so a number parses
        // even when no member has that value.
        if (!(Enum.TryParse<DataTypeKind>(TheAttribute.Value,out OverridenDataType)))
        {
          TheDataType.OverridenType = DataTypeKind.UserDUT;
          string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", NamedBasicDataType OveriddenDataType error";
          _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
          return;         
        }
        TheDataType.OverridenType = OverridenDataType;
        TheAttribute = DataTypeNode.Attributes["Synchronous"];
        if (TheAttribute!=null)
        {
          // Only the exact lowercase text "true" sets the flag; "True" or "1" clears it, and a
          // missing attribute leaves the current value.
          TheDataType.Synchronous = TheAttribute.Value == "true";
        }

        // LoadXmlUnit fills the current Unit object and returns a flag. When the flag is true, an
        // existing Unit is dropped; when the type had no Unit, a new one is created and the load
        // is repeated into it.
        bool UnitWasInexistant=LoadXmlUnit(DataTypeNode["Unit"], TheDataType.Unit, this);
        if (UnitWasInexistant)
        {
          if (TheDataType.Unit != null)
          {
            TheDataType.Unit = null;
          }
          else
          {
            TheDataType.Unit = new Unit();
            LoadXmlUnit(DataTypeNode["Unit"], TheDataType.Unit, this);
          }
        }
        UpdateBitsManagement(DataTypeNode, TheDataType.BitsDefinition, this);
        TheDataType.StringLength = LoadXmlStringInfo(DataTypeNode, 0, this);
        
      }
      else
      {
        // Without the OveriddenDataType attribute the type cannot be classified, so it degrades to
        // UserDUT and unit, bits and string length are left as they were.
        TheDataType.OverridenType = DataTypeKind.UserDUT;
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", NamedBasicDataType OveriddenDataType missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }
    }

    /// <summary>
    /// Refreshes an enumeration type. BaseOfType must be set before the values are rebuilt, because
    /// UpdateEnumerationValuesList converts each Value text according to BaseOfType.
    /// </summary>
    private void UpdateEnumerationDataType(EnumerationDataType TheDataType, FuturDataType FromDataTypeInfo)
    {
      UpdateDataTypeBase(TheDataType, FromDataTypeInfo, false);
      XmlNode DataTypeNode = FromDataTypeInfo.SourceLocation["EnumerationDataType"];
      if (DataTypeNode == null)
      {
        TheDataType.BaseOfType = DataTypeKind.UserDUT;
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", EnumerationDataType Definition missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }
      XmlAttribute TheAttribute = DataTypeNode.Attributes["BaseOfType"];
      if (TheAttribute!=null)
      {
        DataTypeKind BaseOfType;
        if (!(Enum.TryParse<DataTypeKind>(TheAttribute.Value,out BaseOfType)))
        {
          TheDataType.BaseOfType = DataTypeKind.UserDUT;
          string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", EnumerationDataType BaseOfType error";
          _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
          return;         
        }
        TheDataType.BaseOfType = BaseOfType;
        UpdateBitsManagement(DataTypeNode, TheDataType.BitsDefinition, this);
      }
      else
      {
        TheDataType.BaseOfType = DataTypeKind.UserDUT;
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", NamedBasicDataType OveriddenDataType missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }

      // Exceptions accepted by IsInternalException or IsEngineException leave the enumeration with
      // no values and a logged data error. Any other exception is rethrown by the bare throw with
      // its original stack trace.
      try
      {
        UpdateEnumerationValuesList(DataTypeNode, TheDataType);
      } 
      catch (Exception e)
      {
        if (!(IsInternalException(e) || IsEngineException(e)))
        {
          throw;
        }
        TheDataType.Values.Clear();
        string AdditionnalInfo = "Failed to load Enumeration " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", Enumeration Elemnt Definition error";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
      }
    }

    /// <summary>
    /// Replaces the value list of an enumeration from its ValueOfEnumeration children; being
    /// static, it depends only on its arguments and on the type's current BaseOfType.
    /// </summary>
    public static void UpdateEnumerationValuesList(XmlNode EnnumerationDataTypeDefinitionNode, EnumerationDataType TheDataType)
    {
      // The relative XPath selects only direct children with this name, so value elements nested
      // deeper are ignored.
      XmlNodeList DefinitionNodes = EnnumerationDataTypeDefinitionNode.SelectNodes("ValueOfEnumeration");
      // No value elements means an empty enumeration, not an unchanged one.
      if (DefinitionNodes.Count == 0)
      {
        TheDataType.Values.Clear();
        return;
      }
      ArrayList NewList = new ArrayList(DefinitionNodes.Count);
      foreach (XmlNode TheNode in DefinitionNodes)
      {
        // Name and Value attributes are required: if either is absent, the indexer yields null and
        // the .Value access throws, ending the list update before UpdateFrom runs.
        string EnumName = TheNode.Attributes["Name"].Value;
        dynamic  EnumValue=Utilities.MakeValueForType(TheNode.Attributes["Value"].Value, TheDataType.BaseOfType);
        ValueOfEnumerationDataType TheEnumeratedValue = new ValueOfEnumerationDataType(EnumName, EnumValue);
        UpdateComment(TheNode, TheEnumeratedValue.Description, true);
        NewList.Add(TheEnumeratedValue);
      }
      // ArrayList.Sort orders the entries through their own IComparable implementation, so the
      // final order follows ValueOfEnumerationDataType's comparison rather than document order.
      NewList.Sort();
      TheDataType.Values.UpdateFrom(NewList);
    }

    /// <summary>
    /// Refreshes an array type. Unlike the other updaters, it reads the definition element before
    /// calling UpdateDataTypeBase, because the AutomaticNaming flag must be passed to it; if the
    /// element is missing, dimensions are cleared and UpdateDataTypeBase never runs.
    /// </summary>
    private void UpdateArrayDataType(ArrayDataType TheDataType, FuturDataType FromDataTypeInfo)
    {
      XmlAttribute TheAttribute;
      XmlNode DataTypeNode = FromDataTypeInfo.SourceLocation["ArrayDataType"];
      if (DataTypeNode == null)
      {
        TheDataType.Dimensions.Clear();
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", ArrayDataType Definition missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }

      bool AutoNaming = false;
      TheAttribute = DataTypeNode.Attributes["AutomaticNaming"];
      if (TheAttribute != null)
      {
        AutoNaming = TheAttribute.Value == "true";
      }
      // AutomaticNaming is only ever switched on here; a false or missing attribute leaves a
      // previously set true value in place.
      if (AutoNaming)
      {
        TheDataType.AutomaticNaming = true;
      }
      UpdateDataTypeBase(TheDataType, FromDataTypeInfo, AutoNaming);


      TheAttribute = DataTypeNode.Attributes["DataTypeKind"];
      if (TheAttribute != null)
      {
        // The local shares its name and type with the enum, so DataTypeKind.UserDUT below still
        // resolves to the enum member, while comparisons such as DataTypeKind <=
        // DataTypeKind.UserDUT test the parsed value.
        DataTypeKind DataTypeKind;
        if (!(Enum.TryParse<DataTypeKind>(TheAttribute.Value, out DataTypeKind)))
        {
          TheDataType.DataTypeKind = DataTypeKind.UserDUT;
          string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", ArrayDataType DataTypeKind error";
          _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
          return;
        }
        // With automatic naming, the visible type name is not taken from the XML, so
        // UserVisibleType is ignored.
        if (!TheDataType.AutomaticNaming)
        {
          TheAttribute = DataTypeNode.Attributes["UserVisibleType"];
          if (TheAttribute != null)
          {
            TheDataType.UserVisibleTypeName = TheAttribute.Value;
          }
        }
        TheAttribute = DataTypeNode.Attributes["ElementUserVisibleType"];
        if (TheAttribute != null)
        {
          TheDataType.ElementUserVisibleTypeName = TheAttribute.Value;
        }
        else
        { 
          // The split relies on the numeric order of DataTypeKind: members at or below UserDUT are
          // stored directly as the element kind, while higher members denote complex types
          // resolved by ID. For complex kinds a missing ElementUserVisibleType keeps the old name;
          // for direct kinds it clears it.
          if (DataTypeKind <= DataTypeKind.UserDUT)
          {
            TheDataType.ElementUserVisibleTypeName = null;
          }
        }
        if (DataTypeKind <= DataTypeKind.UserDUT)
        {

          TheDataType.DataTypeKind = DataTypeKind;
        }
        else
        {        
          // For complex kinds only AttachedType is assigned; an empty or unknown ComplexDataTypeId
          // makes the resolver return null, and that null is stored.
          TheAttribute = DataTypeNode.Attributes["ComplexDataTypeId"];
          if (TheAttribute != null)
          {
            string ComplexDataTypeId=TheAttribute.Value;
            TheDataType.AttachedType=ResolveAssociatedDataTypeForDataTypeElement(ComplexDataTypeId);
          }
          else
          {
            TheDataType.DataTypeKind = DataTypeKind.UserDUT;
            string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", ArrayDataType ComplexDataTypeId Missing";
            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
            return;
          }
        }

      }
      else
      {
        TheDataType.DataTypeKind = DataTypeKind.UserDUT;
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + DataTypeNode.GetXPathOfNode() + ", ArrayDataType DataTypeKind missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }


      TheAttribute = DataTypeNode.Attributes["IsBlock"];
      if (TheAttribute != null)
      {
        TheDataType.IsBlockMode = TheAttribute.Value == "true";
      }

      TheAttribute = DataTypeNode.Attributes["Synchronous"];
      if (TheAttribute != null)
      {
        TheDataType.Synchronous = TheAttribute.Value == "true";
      }

      TheAttribute = DataTypeNode.Attributes["Access"];
      AccessMode Access;
      // An absent or unparsable Access attribute keeps the current access mode.
      if ((TheAttribute != null) && Enum.TryParse<AccessMode>(TheAttribute.Value, out Access))
      {
        TheDataType.Access = Access;
      }

      bool UnitWasInexistant = LoadXmlUnit(DataTypeNode["Unit"], TheDataType.Unit, this);
      if (UnitWasInexistant)
      {
        if (TheDataType.Unit != null)
        {
          TheDataType.Unit = null;
        }
        else
        {
          TheDataType.Unit = new Unit();
          LoadXmlUnit(DataTypeNode["Unit"], TheDataType.Unit, this);
        }
      }
      UpdateBitsManagement(DataTypeNode, TheDataType.BitsDefinition, this);
      TheDataType.StringLength = LoadXmlStringInfo(DataTypeNode, 0, this);

      // Dimensions are reconciled last, after the array's own attributes have been applied.
      UpdateArrayDimensions(DataTypeNode, TheDataType);
    }

    /// <summary>
    /// Reconciles the dimension list with the Dimension children, matching by ID so existing
    /// ArrayDimension objects survive and only their settings change.
    /// </summary>
    public static void UpdateArrayDimensions(XmlNode ArrayDefinitionNode, ArrayDataType TheDataType)
    {
      DimensionSettingList TempDataList = new DimensionSettingList();
      int DefaultIndex = 0;
      XmlAttribute TheAttribute;

      foreach (XmlNode DimensionNode in ArrayDefinitionNode.SelectNodes("Dimension"))
      {
        DimensionSetting TheSetting = new DimensionSetting();
        TheSetting.FutureDimensionInfo = DimensionNode;
        // ID is mandatory; a Dimension without it throws on the .Value access.
        TheSetting.ID = DimensionNode.Attributes["ID"].Value;

        // A missing or non-numeric Order falls back to the element's zero-based position. For
        // example, three dimensions where only the second has Order="5" get orders 0, 5 and 2,
        // because DefaultIndex advances for every element.
        TheAttribute = DimensionNode.Attributes["Order"];
        if (TheAttribute != null)
        {
          int Order;
          if (int.TryParse(TheAttribute.Value, out Order))
          {
            TheSetting.Order = Order;
          }
          else
          {
            TheSetting.Order = DefaultIndex;
          }
        }
        else
        {
          TheSetting.Order = DefaultIndex;
        }
        DefaultIndex++;
        TheSetting.ExistingDimension = TheDataType.Dimensions.GetByID(TheSetting.ID);
        TempDataList.Add(TheSetting);
      }
      //we remove dimension which are not mentionned anymore
      ArrayList ItemToRemove = new ArrayList();
      // Dimensions no longer mentioned are collected first and removed in a second loop, so the
      // list is not modified while it is being enumerated.
      foreach (ArrayDimension TheExistingDimension in TheDataType.Dimensions)
      {
        if (!TempDataList.ADimensionExistWithID(TheExistingDimension.ID))
        {
          //we remove it
          ItemToRemove.Add(TheExistingDimension);
        }
      }
      foreach (ArrayDimension TheExistingDimension in ItemToRemove)
      {
        TheDataType.Dimensions.Remove(TheExistingDimension);
      }

      // If SortAndCheck rejects the settings, the array ends up with no dimensions at all rather
      // than a partial set.
      if (!TempDataList.SortAndCheck())
      {//we can't resolve 
        TheDataType.Dimensions.Clear();
        return;
      }
      //now we update the existing field
      foreach (DimensionSetting TheSettings in TempDataList)
      {
        ArrayDimension TheDimension = TheSettings.ExistingDimension;
        // StartIndex and Size default to 0, and int.TryParse also writes 0 when the text is not a
        // number, so bad values become 0 rather than keeping the old ones.
        int StartIndex = 0;
        int Size = 0;
        TheAttribute = TheSettings.FutureDimensionInfo.Attributes["StartIndex"];
        if (TheAttribute != null)
        {
          int.TryParse(TheAttribute.Value, out StartIndex);
        }
        TheAttribute = TheSettings.FutureDimensionInfo.Attributes["Size"];
        if (TheAttribute != null)
        {
          int.TryParse(TheAttribute.Value, out Size);
        }

        if (TheDimension == null)
        {
          TheDimension = new ArrayDimension(TheDataType, TheSettings.ID, TheSettings.Order, StartIndex, Size);
        }
        else
        {
          TheDimension.StartIndex = StartIndex;
          TheDimension.Size = Size;
          // Existing dimensions get their start and size directly and are moved to their new order
          // through the owning array's dimension list.
          TheDimension.BelongsTo.Dimensions.ChangeDimensionOrderTo(TheSettings.Order, TheDimension);
        }
        UpdateComment(TheSettings.FutureDimensionInfo, TheDimension.Comment, true);
      }
      ItemToRemove.Clear();
    }

    /// <summary>
    /// Refreshes a structure type. XML names are case-sensitive, so the definition must be a child
    /// element spelled StructureDatatype; fields are reconciled with AccessMode.Undefined, so each
    /// field takes the Access given in its own XML.
    /// </summary>
    private void UpdateStructureDataType(StructureDataType TheDataType, FuturDataType FromDataTypeInfo)
    {
      UpdateDataTypeBase(TheDataType, FromDataTypeInfo, false);
      XmlNode DataTypeNode = FromDataTypeInfo.SourceLocation["StructureDatatype"];
      if (DataTypeNode == null)
      {
        TheDataType.Fields.Clear();
        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", StructureDatatype Definition missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }
      XmlAttribute TheAttribute;
      TheAttribute = DataTypeNode.Attributes["IsBlock"];
      if (TheAttribute != null)
      {
        TheDataType.IsBlockMode = TheAttribute.Value == "true";
      }
      TheAttribute = DataTypeNode.Attributes["Synchronous"];
      if (TheAttribute != null)
      {
        TheDataType.Synchronous = TheAttribute.Value == "true";
      }
      UpdateFieldList(DataTypeNode.SelectNodes("Field"),TheDataType.Fields,TheDataType.ID,AccessMode.Undefined,this);       
    }

    /// <summary>
    /// Refreshes a function block from four field groups. The targeted access modes force input and
    /// in-out fields to ReadOnly and outputs to WriteOnly regardless of their XML, while parameters
    /// take their own Access attribute.
    /// </summary>
    private void UpdateFunctionBlockDataType(FunctionBlockDataType TheDataType, FuturDataType FromDataTypeInfo)
    {
      UpdateDataTypeBase(TheDataType, FromDataTypeInfo, false);
      XmlNode DataTypeNode = FromDataTypeInfo.SourceLocation["FunctionBlockDatatype"];
      if (DataTypeNode == null)
      {
        TheDataType.InputFields.Clear();
        TheDataType.OutputFields.Clear();
        TheDataType.InOutFields.Clear();

        string AdditionnalInfo = "Failed to load DataType " + TheDataType.ID + " At " + FromDataTypeInfo.SourceLocation.GetXPathOfNode() + ", FunctionBlockDatatype Definition missing";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        return;
      }
      XmlAttribute TheAttribute;
      TheAttribute = DataTypeNode.Attributes["Synchronous"];
      if (TheAttribute != null)
      {
        TheDataType.Synchronous = TheAttribute.Value == "true";
      }
      UpdateFieldList(DataTypeNode.SelectNodes("InputFields/Field"), TheDataType.InputFields, TheDataType.ID, AccessMode.ReadOnly, this);
      UpdateFieldList(DataTypeNode.SelectNodes("InOutFields/Field"), TheDataType.InOutFields, TheDataType.ID, AccessMode.ReadOnly, this);
      UpdateFieldList(DataTypeNode.SelectNodes("OutputFields/Field"), TheDataType.OutputFields, TheDataType.ID, AccessMode.WriteOnly, this);
      UpdateFieldList(DataTypeNode.SelectNodes("Parameters/Field"), TheDataType.Parameters, TheDataType.ID, AccessMode.Undefined, this);
    }


    /// <summary>
    /// Reconciles a FieldList with Field elements using the same collect, prune, sort and update
    /// steps as UpdateArrayDimensions. It is static and reports and resolves types only through the
    /// IModuleExecutionContext argument.
    /// </summary>
    public static void UpdateFieldList(XmlNodeList FieldListNodes, FieldList Fields, string DataTypeID, AccessMode TargetedAccessMode, IModuleExecutionContext ModuleExecutionContext)
    {
      XmlAttribute TheAttribute;
      FieldSettingList TempDataList = new FieldSettingList();
      uint DefaultIndex = 0;

      foreach (XmlNode FieldNode in FieldListNodes)
      {
        FieldSetting TheSetting = new FieldSetting();
        TheSetting.FutureFieldInfo = FieldNode;
        TheAttribute=FieldNode.Attributes["ID"];
        if (TheAttribute!=null)
        {
          TheSetting.ID = FieldNode.Attributes["ID"].Value;
        }
        else
        {
          // A field without ID cannot be matched to an existing one, so this is fatal. The error
          // is logged and raised as a module error, and an InvalidDataException stops the list
          // update before anything has been removed.
          string AdditionnalInfo = "Field ID missing in Data Type definition for ID=" + DataTypeID;
          ModuleExecutionContext.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
          ModuleExecutionContext.RaiseModuleError(ErrorCodes.SerialisationError, AdditionnalInfo);
          throw new InvalidDataException("Bad Field Definition");        
        }

        // Order comes from FieldOrder, else from the zero-based position; the uint.MaxValue
        // initializer never survives, because uint.TryParse writes 0 on failure.
        TheAttribute = FieldNode.Attributes["FieldOrder"];
        if (TheAttribute != null)
        {
          uint Order = uint.MaxValue;
          if (uint.TryParse(TheAttribute.Value, out Order))
          {
            TheSetting.Order = Order;
          }
          else
          {
            TheSetting.Order = DefaultIndex;
          }
        }
        else
        {
          TheSetting.Order = DefaultIndex;
        }
        DefaultIndex++;
        TheSetting.ExistingField = Fields.GetByID(TheSetting.ID);
        TempDataList.Add(TheSetting);
      }
      //we remove field which are not mentionned anymore
      ArrayList ItemToRemove = new ArrayList();
      foreach (Field TheExistingField in Fields)
      {
        if (!TempDataList.AFieldExistWithID(TheExistingField.ID))
        {
          //we remove it
          ItemToRemove.Add(TheExistingField);
        }
      }
      foreach (Field TheExistingField in ItemToRemove)
      {
        Fields.Remove(TheExistingField);
      }

      if (!TempDataList.SortAndCheck())
      {//we can't resolve 
        Fields.Clear();
        return;
      }
      //now we update the existing field
      foreach (FieldSetting TheSettings in TempDataList)
      {
        Field TheField = TheSettings.ExistingField;
        
        TheAttribute = TheSettings.FutureFieldInfo.Attributes["Name"];
        string Name;
        if (TheAttribute != null)
        {
          Name = TheAttribute.Value;
        }
        else
        {
          // A field without Name gets a synthetic one: for example, ID "F7" becomes "Renamed_F7".
          Name = "Renamed_" + TheSettings.ID;
        }
        if(TheField == null)
        {
          TheField = new Field(Fields, TheSettings.Order, TheSettings.ID, Name);
        }
        else
        {
          TheField.Name = Name;
          TheField.FieldOrder = TheSettings.Order;
        }

        TheAttribute = TheSettings.FutureFieldInfo.Attributes["DataTypeKind"];
        if (TheAttribute != null)
        {
          DataTypeKind DataTypeKind;
          // A bad or missing DataTypeKind returns from the whole method, so fields later in the
          // sorted list keep their previous settings in this pass, while fields already processed
          // stay updated.
          if (!(Enum.TryParse<DataTypeKind>(TheAttribute.Value,out DataTypeKind)))
          {
            TheField.DataTypeKind = DataTypeKind.UserDUT;
            string AdditionnalInfo = "Failed to load Field " + TheField.ID + " At " + TheSettings.FutureFieldInfo.GetXPathOfNode() + ", Field DataTypeKind error";
            ModuleExecutionContext.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
            return;         
          }
          // Undefined leaves the kind and attached type as they were; only the remaining
          // attributes below are applied.
          if (DataTypeKind != DataTypeKind.Undefined)
          {
            if (DataTypeKind <= DataTypeKind.UserDUT)
            {
              TheField.DataTypeKind = DataTypeKind;
              TheAttribute = TheSettings.FutureFieldInfo.Attributes["UserVisibleType"];
              if (TheAttribute != null)
              {
                TheField.UserVisibleTypeName = TheAttribute.Value;
              }
            }
            else
            {
              // Resolution may build the referenced type immediately, so a field can point to a
              // type defined later in the document.
              TheAttribute = TheSettings.FutureFieldInfo.Attributes["ComplexDataTypeId"];
              if (TheAttribute != null)
              {
                string ComplexDataTypeId = TheAttribute.Value;
                TheField.AttachedType = ModuleExecutionContext.ResolveAssociatedDataTypeForDataTypeElement(ComplexDataTypeId);
              }
              else
              {
                TheField.DataTypeKind = DataTypeKind.UserDUT;
                string AdditionnalInfo = "Failed to load DataType " + DataTypeID + " At " + TheSettings.FutureFieldInfo.GetXPathOfNode() + ", Field ComplexDataTypeId Missing";
                ModuleExecutionContext.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
                return;
              }
            }
          }
        }
        else
        {
          TheField.DataTypeKind = DataTypeKind.UserDUT;
          string AdditionnalInfo = "Failed to load DataType " + DataTypeID + " At " + TheSettings.FutureFieldInfo.GetXPathOfNode() + ", Field DataTypeKind missing";
          ModuleExecutionContext.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
          return;
        }

        // A caller-supplied access mode overrides the XML. Only Undefined lets the field's own
        // Access attribute apply, and an unparsable value keeps the current one.
        if (TargetedAccessMode == AccessMode.Undefined)
        {
          TheAttribute = TheSettings.FutureFieldInfo.Attributes["Access"];
          AccessMode TheAccess;
          if ((TheAttribute != null) && Enum.TryParse<AccessMode>(TheAttribute.Value, out TheAccess))
          {
            TheField.Access = TheAccess;
          }
        }
        else
        {
          TheField.Access = TargetedAccessMode;
        }

        UpdateComment(TheSettings.FutureFieldInfo, TheField.Comment, true);
        UpdateRangeDefinition(TheSettings.FutureFieldInfo,TheField.RangeDefinition);
        LoadXmlAddress(TheSettings.FutureFieldInfo, TheField.Address);

        // Same unit handling as for named basic and array types: a true result drops an existing
        // Unit, or creates one and loads again.
        bool UnitWasInexistant = LoadXmlUnit(TheSettings.FutureFieldInfo["Unit"], TheField.Unit, ModuleExecutionContext);
        if (UnitWasInexistant)
        {
          if (TheField.Unit != null)
          {
            TheField.Unit = null;
          }
          else
          {
            TheField.Unit = new Unit();
            LoadXmlUnit(TheSettings.FutureFieldInfo["Unit"], TheField.Unit, ModuleExecutionContext);
          }
        }
        UpdateBitsManagement(TheSettings.FutureFieldInfo, TheField.BitsDefinition, ModuleExecutionContext);
        TheField.StringLength = LoadXmlStringInfo(TheSettings.FutureFieldInfo, 0, ModuleExecutionContext);
      }
    
    }
    
    /// <summary>
    /// Disposes the list item of each tracked data type whose HasBeenUpdated flag is still false.
    /// It must run only after the updates have set those flags, or types still present in the XML
    /// would be removed.
    /// </summary>
    private void CleanRemainingDataTypes()
    {
      foreach (ExistingDataType TheExistingType in _ExistingDataTypes.Values)
      {
        if (!TheExistingType.HasBeenUpdated)
        {
          TheExistingType.TheDataTypeListItem.Dispose();
        }
      }
    }

    /// <summary>
    /// Returns the data type for an ID, building it first if it is still pending, so references
    /// work regardless of the order in which types appear. A null, empty or unknown ID yields null.
    /// For example, a field referencing type B triggers UpdateADataType for B if B is not Done,
    /// then B's TheDataType is returned.
    /// </summary>
    public DataTypeBase ResolveAssociatedDataTypeForDataTypeElement(string DataTypeID)
    {
      DataTypeBase ResultType = null;
      FuturDataType ReferencedTypeInfos;
      if ((!string.IsNullOrEmpty(DataTypeID)) && (_FuturDataTypeToProcess.TryGetValue(DataTypeID, out ReferencedTypeInfos)))
      {
        if (!ReferencedTypeInfos.Done)
        {
          UpdateADataType(ReferencedTypeInfos);
        }
        ResultType = ReferencedTypeInfos.TheDataType;
      }
      return ResultType;
    }

    /// <summary>
    /// Groups are handled before loose symbols; symbols directly under the root are passed a null
    /// owner and so belong to no group.
    /// </summary>
    private void UpdateSymbolsFromRoot(XmlNode TheNode,SymbolsGroup Owner)
    {
      foreach (XmlNode TheChildNode in TheNode.SelectNodes("SymbolGroup"))
      {
        UpdateSymbolsGroup(TheChildNode, Owner);
      }
      foreach (XmlNode TheChildNode in TheNode.SelectNodes("Symbol"))
      {
        UpdateASymbol(TheChildNode,null);
      }
    }

    /// <summary>
    /// Creates or refreshes a symbol group, then recurses into its nested groups and symbols inside
    /// the same try. An exception accepted by IsInternalException or IsEngineException is logged
    /// and swallowed, which skips the rest of this group's subtree; other exceptions are rethrown.
    /// </summary>
    private void UpdateSymbolsGroup(XmlNode TheNode, SymbolsGroup Owner)
    {
      bool DoIt = true;
      try
      {
        string ID = TheNode.Attributes["ID"].Value.ToString();
        string Name = TheNode.Attributes["Name"].Value.ToString();
        // This throw is inside the try, so the invalid name is handled by this method's own catch
        // like any other failure.
        if (!Utilities.IsItemNameIECCompatible(Name))
        {
          string AdditionnalInfo = "SymbolsGroup " + ID + " has an invalid name, that doesn't comply with IEC61131 at " + TheNode.GetXPathOfNode();
          _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SetDataIncompatibilityWarning, AdditionnalInfo);
          OnError(this, ErrorCodes.SymbolNameError, AdditionnalInfo);
          throw new InvalidOperationException(AdditionnalInfo);
        }
        SymbolsGroup TheGroup = null;

        ExistingSymbolListItem TheExistingObject;
        _ExistingSymbols.TryGetValue(ID, out TheExistingObject);
        if(TheExistingObject!=null){
            TheExistingObject.HasBeenUpdated = true;
            TheGroup = TheExistingObject.TheSymbol as SymbolsGroup;
            XmlAttribute TheAttribute = TheNode.Attributes["Signature"];
            if (TheAttribute != null)
            {
                string Signature = TheAttribute.Value.ToString();
                // A nonblank signature equal to the stored one marks the group as unchanged: name,
                // origin and comment are left alone, but its children are still visited. Any other
                // signature, including a blank one, is stored and the name is refreshed.
                if (!string.IsNullOrWhiteSpace(Signature) && (TheGroup.Signature != null) && (TheGroup.Signature.ToString() == Signature))
                {
                    //the signatures matches, we don't update my symbol
                    DoIt = false;
                }
                else
                {
                  TheGroup.Name = Name;
                  TheGroup.Signature = Signature;
                }
            }
            else
            {
              TheGroup.Name = Name;
            }
        }
        if (DoIt)
        {
            // A group is created only when no existing entry supplied one; it is attached to the
            // link's symbol list and to Owner.
            if (TheGroup == null)
            {
                TheGroup = new SymbolsGroup(_ListOfSymbols.AttachedToLink, Owner, ID, Name);
            }
            TheGroup.Origin = LoadXmlOrigin(TheNode, this);
            UpdateComment(TheNode, TheGroup.Comment, true);
        }

        foreach (XmlNode TheChildNode in TheNode.SelectNodes("SymbolGroup"))
        {
          UpdateSymbolsGroup(TheChildNode, TheGroup);
        }
        foreach (XmlNode TheChildNode in TheNode.SelectNodes("Symbol"))
        {
          UpdateASymbol(TheChildNode, TheGroup);
        }
      }
      catch (Exception e)
      {
        if (!(IsInternalException(e) || IsEngineException(e)))
        {
          throw;
        }
        string AdditionnalInfo = "Failed to load SymbolS Group At " + TheNode.GetXPathOfNode() + ", error in definition";
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        OnError(this, ErrorCodes.SerialisationError, AdditionnalInfo);

      }
    }

    /// <summary>
    /// Creates or refreshes one symbol and, for types that manage sub-elements, its sub-symbols.
    /// Reading ID and Name and checking the name happen outside the try, so those failures
    /// propagate to the caller instead of being logged here.
    /// </summary>
    private void UpdateASymbol(XmlNode TheNode, SymbolsGroup Owner)
    {
      string ID = TheNode.Attributes["ID"].Value.ToString();
      string Name = TheNode.Attributes["Name"].Value.ToString();
        if (!Utilities.IsItemNameIECCompatible(Name))
        {
          string AdditionnalInfo = "Symbol " + ID + " has an invalid name, that doesn't comply with IEC61131 at " + TheNode.GetXPathOfNode();
          _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.SetDataIncompatibilityWarning, AdditionnalInfo);
          OnError(this, ErrorCodes.SymbolNameError, AdditionnalInfo);
          throw new InvalidOperationException(AdditionnalInfo);
        }
        bool DoIt = true;
      try
      {
        // The lookup uses the live symbol list, while _ExistingSymbols only supplies the
        // HasBeenUpdated bookkeeping, so a symbol missing from that dictionary is still updated.
        Symbol TheSymbol = _ListOfSymbols.GetByID(ID);
        if (TheSymbol == null)
        {
          TheSymbol = new Symbol(_ListOfSymbols.AttachedToLink, Owner, ID, Name);
          XmlAttribute TheAttribute=TheNode.Attributes["Signature"];
          if (TheAttribute != null)
          {
            // A new symbol takes the XML signature unconditionally, so a later pass with the same
            // signature takes the skip path below.
            TheSymbol.Signature = TheAttribute.Value.ToString();
          }
        }
        else
        {
          ExistingSymbolListItem TheExistingObject;
          _ExistingSymbols.TryGetValue(ID, out TheExistingObject);
          if (TheExistingObject != null)
          {
            TheExistingObject.HasBeenUpdated = true;
          }
          XmlAttribute TheAttribute = TheNode.Attributes["Signature"];
          if (TheAttribute != null)
          {
            string Signature = TheAttribute.Value.ToString();
            // Same rule as for groups: a matching nonblank signature skips every update below,
            // including owner, origin and sub-symbols.
            if (!string.IsNullOrWhiteSpace(Signature) && (TheSymbol.Signature != null) && (TheSymbol.Signature.ToString() == Signature))
            {
              //the signatures matches, we don't update my symbol
              DoIt = false;
            }
            else
            {
              TheSymbol.Name = Name;
              TheSymbol.Signature = Signature;
            }
          }
          else
          {
            TheSymbol.Name = Name;
          }
        }

        if (DoIt)
        {
          // The owner is reassigned on each update, so an existing symbol takes the group it now
          // appears under in the XML.
          TheSymbol.GroupOwner = Owner;          
          TheSymbol.Origin = LoadXmlOrigin(TheNode, this);
          UpdateASymbolBase(TheNode, TheSymbol,false);

          XmlAttribute TheAttribute=TheNode.Attributes["Synchronous"];
          if (TheAttribute!=null)
          {
            TheSymbol.Synchronous=TheAttribute.Value=="true";
          }
          // Sub-symbols are processed only for a non-null attached type that manages sub-elements.
          // Every child node of SubSymbols is passed on, not only elements of a particular name.
          if ((TheSymbol.AttachedType != null) && (TheSymbol.AttachedType.ManageSubElements ))
          {
            XmlNode TheSubSymbolsNodeList = TheNode.SelectSingleNode("SubSymbols");
            if (TheSubSymbolsNodeList != null)
            {
              foreach (XmlNode TheChildNode in TheSubSymbolsNodeList)
              {
                UpdateASubSymbol(TheChildNode, TheSymbol);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        if (!(IsInternalException(e) || IsEngineException(e)))
        {
          throw ;
        }
        string AdditionnalInfo = "Failed to load Symbol" + ID + " for " + Name + " at " + TheNode.GetXPathOfNode();
        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.GetDataError, AdditionnalInfo);
        OnError(this, ErrorCodes.SerialisationError, AdditionnalInfo);
      }
    }
  }
}
