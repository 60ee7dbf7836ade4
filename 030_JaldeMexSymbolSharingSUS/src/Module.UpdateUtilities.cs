using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using JaldeMex.SymbolSharing.Utility;
using System.Diagnostics;
using System.Linq;

namespace JaldeMex.SymbolSharing.SUS
{
    /// <summary>
    /// Extension used to exchange symbols (built-in module)
    /// </summary>
    public partial class Module : IModuleExtension, IDisposable, IModuleExecutionContext
    {
        /// <summary>
        /// Key used to check XML signatures (to be provided)
        /// </summary>
        private static byte[] _ExpectedXmlSignatureKey = new byte[32];
        private static readonly string _Version = "2.1";

        #region Utilities
        private void UpdateASymbolBase(XmlNode TheSymbolBaseNode,SymbolBase TheSymbolBase, bool ForSubSymbol = false)
        {
            DataTypeKind ExpectedDataType;
            // Sub-symbols carry no DataTypeKind attribute of their own, so their kind is taken
            // from the existing object. Only top-level symbols have their kind read from the file.
            if (!ForSubSymbol)
            {
                string DataKindAsString = TheSymbolBaseNode.Attributes["DataTypeKind"].Value;
                switch (DataKindAsString)
                {
                    case "NamedBasicType":
                        ExpectedDataType = DataTypeKind.AliasType;
                        break;
                    case "Enumeration":
                        ExpectedDataType = DataTypeKind.EnumeratedType;
                        break;
                    case "Array":
                        ExpectedDataType = DataTypeKind.ArrayType;
                        break;
                    case "Structure":
                        ExpectedDataType = DataTypeKind.StructType;
                        break;
                    case "FunctionBlock":
                        ExpectedDataType = DataTypeKind.FunctionBlockType;
                        break;
                    default:
                        DataTypeKind ForCode;
                        // Names not matched above are parsed case-insensitively against the enum
                        // itself. The five cases above map exchange-file names that differ from
                        // the enum member names.
                        if (Enum.TryParse(DataKindAsString, true, out ForCode))
                        {
                            ExpectedDataType = ForCode;
                        }
                        else
                        {
                            var Msg = "Symbol Type not supported for Symbol: " + TheSymbolBase.ID + " in " + TheSymbolBaseNode.GetXPathOfNode();
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DataNotAccreditedForThisOperation, Msg);
                            OnError(this, ErrorCodes.SUS_BadSymbolsDataKind, Msg);
                            // An unsupported kind stops the whole update for this symbol. Comment,
                            // address, access and rate stay as they were, and the error goes both
                            // to the link and to OnError.
                            return;
                        }
                        break;
                }
            }
            else
            {
                ExpectedDataType = TheSymbolBase.DataTypeKind;
            }

            if (ForSubSymbol)
            {
                // A sub-symbol keeps its own LocalComment, so its shared Comment is left
                // untouched.
                UpdateComment(TheSymbolBaseNode, (TheSymbolBase as SubSymbol).LocalComment); ;
            }
            else
            {
                UpdateComment(TheSymbolBaseNode, TheSymbolBase.Comment);
            }

            LoadXmlAddress(TheSymbolBaseNode, TheSymbolBase.Address);

            XmlAttribute AccessInfo = TheSymbolBaseNode.Attributes["Access"];
            if (AccessInfo != null)
            {
                AccessMode mode;
                if (Enum.TryParse(AccessInfo.Value, out mode))
                {
                    TheSymbolBase.Access = mode;
                }
                else
                {
                    var Msg = "Access value not supported for Symbol: " + TheSymbolBase.ID + " in " + TheSymbolBaseNode.GetXPathOfNode();
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DataNotAccreditedForThisOperation, Msg);
                }
            }
            
            XmlAttribute VisibleInfo = TheSymbolBaseNode.Attributes["UserVisibleType"];
            if (VisibleInfo != null)
            {
                var valueAsString = VisibleInfo.Value;
                // Assigning only when the name differs avoids setting the property to the value it
                // already has.
                if (valueAsString != TheSymbolBase.UserVisibleTypeName)
                {
                    TheSymbolBase.UserVisibleTypeName = valueAsString;
                }
            }

            // Range definition, bit managment, string length
            if (ExpectedDataType <= DataTypeKind.StringType)
            {
                if (!ForSubSymbol)
                {
                    // The kind is stored only after it parsed successfully and only for simple
                    // types. For complex kinds, DataTypeKind keeps its previous value here.
                    TheSymbolBase.DataTypeKind = ExpectedDataType;
                    LoadXmlRangeDefinition(TheSymbolBaseNode, TheSymbolBase.RangeDefinition, this);
                    LoadXmlBitsManagement(TheSymbolBaseNode, TheSymbolBase.BitsDefinition, this);
                    // The 0 passed in is the string length used when the node carries no string
                    // information.
                    TheSymbolBase.StringLength = LoadXmlStringInfo(TheSymbolBaseNode, 0, this);
                }
            }
            else
            {
                if (!ForSubSymbol)
                {
                    XmlAttribute InfoID = TheSymbolBaseNode.Attributes["ComplexDataTypeId"];
                    if (InfoID != null)
                    {
                        // GetByID may return null for an unknown ID, and that result is assigned
                        // as is.
                        TheSymbolBase.AttachedType = _ListOfDataTypes.GetByID( InfoID.Value );
                    }
                }
            }

            // This always runs, even for sub-symbols. A missing ValueModificationRate node resets
            // the rate type to NotSpecified.
            UpdateXmlValueModificationRate(TheSymbolBaseNode, TheSymbolBase.ValueModificationRate, this);

        }
        
        /// <summary>
        /// Matches the XML sub-symbol to an existing member, first by ID and then by Name. No new
        /// sub-symbol is ever created here: with no match the node is reported and skipped, along
        /// with its children.
        /// </summary>
        private void UpdateASubSymbol( XmlNode TheSubSymbolNode, SymbolBase TheOwnerSymbol)
        {
            var ID = TheSubSymbolNode.Attributes["ID"].Value;
            var TheSub = TheOwnerSymbol.SubSymbols.GetByID(ID);
            if (TheSub == null)
            {
                var Name = TheSubSymbolNode.Attributes["Name"].Value;
                TheSub = TheOwnerSymbol.SubSymbols.GetByName(Name);             
                if (TheSub == null)
                {
                    var Msg = "SubSymbol error: " + ID + " in " + TheSubSymbolNode.GetXPathOfNode() + " no associated datatype member";
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DataNotAccreditedForThisOperation, Msg);
                    return;     // Corresponding Datatype element does NOT Exist
                }
            }

            XmlAttribute AccessInfo = TheSubSymbolNode.Attributes["Access"];
            if (AccessInfo != null)
            {
                AccessMode mode;
                if (Enum.TryParse(AccessInfo.Value, out mode))
                {
                    TheSub.Access = mode;
                }
                else
                {
                    var Msg = "Access value not supported for Sub-Symbol: " + ID + " in " + TheSubSymbolNode.GetXPathOfNode();
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DataNotAccreditedForThisOperation, Msg);
                }
            }

            LoadXmlAddress(TheSubSymbolNode, TheSub.Address);
            UpdateComment(TheSubSymbolNode, TheSub.LocalComment);
            UpdateRangeDefinition(TheSubSymbolNode, TheSub.RangeDefinition);

            // Recursion happens only when the attached type manages its sub-elements and the
            // SubSymbols child node is present.
            if ((TheSub.AttachedType != null) && (TheSub.AttachedType.ManageSubElements))
            {
                var SubASub = TheSubSymbolNode.SelectSingleNode("SubSymbols");
                if (SubASub != null)
                {
                    foreach (XmlNode SubASubNode in SubASub)
                    {
                        UpdateASubSymbol(SubASubNode, TheSub);
                    }
                }
            }

        }

        /// <summary>
        /// Every symbol not flagged HasBeenUpdated during this exchange is disposed. Flags must
        /// therefore be set for all kept symbols before this runs.
        /// </summary>
        private void CleanRemainingSymbols()
        {
            foreach (var Item in _ExistingSymbols.Values)
            {
                if (!Item.HasBeenUpdated)
                {
                    Item.TheSymbol.Dispose();
                }
            }       
        }

        /// <summary>
        /// Makes the comment match the file exactly. Languages in the file are set, and languages
        /// absent from it are removed. With no Comment node, the comment is cleared only when
        /// ClearOnNull is true. A Comment node with no Text children always clears it.
        /// </summary>
        public static void UpdateComment(XmlNode TheNode, MultiLanguageString TheComment, bool ClearOnNull=true)
        {
            var CommentSection = TheNode["Comment"];
            if (CommentSection != null)
            {
                var LanguagesInFile = new ArrayList();
                var CommentList = CommentSection.SelectNodes("Text");
                if (CommentList.Count == 0)
                {
                    if (TheComment.Count > 0)
                    {
                        TheComment.DeleteAll();
                    }
                    return;
                }
                foreach (XmlNode item in CommentList)
                {
                    // A Text element without a Language attribute throws here. A language listed
                    // twice keeps the last text, because SetString overwrites.
                    string Language = item.Attributes["Language"].Value;
                    TheComment.SetString(item.InnerText, Language);
                    LanguagesInFile.Add(Language);
                }
                // May be some languages have been removed
                String[] Languages = new String[TheComment.Count];
                TheComment.Languages.CopyTo(Languages, 0);
                foreach (string lan in Languages)
                {
                    if (!LanguagesInFile.Contains(lan))
                    {
                        TheComment.RemoveLanguage(lan);
                    }
                }
                Languages = null;
            }
            else
            {
                if (ClearOnNull && TheComment.Count > 0)
                {
                    TheComment.DeleteAll();
                }
            }
        }

        /// <devdoc>
        /// Loads bits management informations from xml node (if exists)
        /// </devdoc>
        public static void UpdateBitsManagement(XmlNode TheNode, BitsManagement BitsDefinition, IModuleExecutionContext InstanceInUse)
        {
            XmlNode SubNode = TheNode["BitsManagement"];
            if (SubNode == null)
            {
                return;
            }
            if (BitsDefinition == null)
            {
                return;
            }
            ushort TempBit;
            XmlAttribute OneInfo = SubNode.Attributes["StartBitNumber"];
            if (OneInfo != null)
            {
                if (!ushort.TryParse(OneInfo.Value, out TempBit))
                {
                    var Msg = "StartBitNumber error in " + SubNode.GetXPathOfNode();
                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.FieldValueTypeDoesNotMatchDefinition, Msg);
                }
                // When parsing fails, TryParse leaves TempBit at 0. That 0 is assigned after the
                // error is recorded, so a value of "abc" gives StartBit 0.
                BitsDefinition.StartBit = TempBit;
            }
            OneInfo = SubNode.Attributes["BitLength"];
            if (OneInfo != null)
            {
                if (!ushort.TryParse(OneInfo.Value, out TempBit))
                {
                    var Msg = "BitLength error in " + SubNode.GetXPathOfNode();
                    InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.FieldValueTypeDoesNotMatchDefinition, Msg);
                }
                // Same rule as StartBit: a value such as "-1" or "70000" does not fit a ushort and
                // results in Length 0.
                BitsDefinition.Length = TempBit;
            }
        }

        /// <devdoc>
        /// Retrieve a SymbolsListItem.ValueModificationRate definition from an XML node (if exists)
        /// </devdoc>
        public static void UpdateXmlValueModificationRate(XmlNode TheNode, ValueModificationRate Rate, IModuleExecutionContext InstanceInUse)
        {
            var RateNode = TheNode["ValueModificationRate"];
            if ((RateNode== null) || (Rate == null))
            {
                if (Rate != null)
                {
                    Rate.RateType = ValueModificationRateType.NotSpecified;
                }
                return;
            }
            ValueModificationRateType ParsingOutput;
            var Attr = RateNode.Attributes["RateType"];
            if (Attr != null)
            {
                if (!Enum.TryParse(Attr.Value, out ParsingOutput))
                {
                    if (InstanceInUse != null)
                    {
                        var Msg = "RateType not supported " + RateNode.GetXPathOfNode();
                        InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.FieldValueTypeDoesNotMatchDefinition, Msg);
                    }
                }
                // On a parse failure ParsingOutput holds the default enum value, which is the
                // member equal to 0.
                Rate.RateType = ParsingOutput;
            }
            else
            {
                // Without RateType the rate is NotSpecified, but TimeBase is still read below.
                Rate.RateType = ValueModificationRateType.NotSpecified;
            }
            uint SaveValue = 0;
            Attr = RateNode.Attributes["TimeBase"];
            if (Attr != null)
            {
                if (!uint.TryParse(Attr.Value, out SaveValue))
                {
                    if (InstanceInUse != null)
                    {
                        var Msg = "TimeValue error in " + RateNode.GetXPathOfNode();
                        InstanceInUse.AddDataErrorInfo(DataExchangeErrorCode.FieldValueTypeDoesNotMatchDefinition, Msg);
                    }
                }
                // On a parse failure, or for a negative or too-large value, TimeBase becomes 0.
                Rate.TimeBase  = SaveValue;
            }
            else
            {
                // A missing TimeBase resets RateType to NotSpecified, even if a valid RateType was
                // just read. Both attributes are needed for the rate to count as specified.
                Rate.RateType = ValueModificationRateType.NotSpecified;
            }

        }

        /// <devdoc>
        /// Loads range definitions from xml node (if exists)
        /// </devdoc>
        public static void UpdateRangeDefinition(XmlNode TheNode, RangeDefinition TheRange)
        {
            if (TheNode == null)
            {
                return;
            }

            var RangeSection = TheNode["RangeDefinition"];
            if (RangeSection == null)
            {
                return;
            }
            if (TheRange == null)
            {
                return;
            }

            // Values are converted using the data type already set on the range. That type must be
            // correct before this call.
            var ExpectedDataType = TheRange.RangeValueDataType;

            //Retreive data from XML node
            TheRange.Clear();
          
            var RangeList = RangeSection.SelectNodes("SimpleRange");
            foreach (XmlNode Line in RangeList)
            {
                var NewRange = new SimpleRange(TheRange);
                // Enum.Parse is case-sensitive and throws on an unknown LimitsType. LowerValue,
                // UpperValue and Step elements are all required.
                NewRange.RangeType = (RangeSetType)Enum.Parse(typeof(RangeSetType), Line.Attributes["LimitsType"].Value);
                NewRange.LowerValue = Utilities.MakeValueForType(Line["LowerValue"].Attributes["Value"].Value, ExpectedDataType);
                LoadMultiLanguageStringComment(Line["LowerValue"]["Comment"], NewRange.LowerValueDescription);

                NewRange.UpperValue = Utilities.MakeValueForType(Line["UpperValue"].Attributes["Value"].Value, ExpectedDataType);
                LoadMultiLanguageStringComment(Line["UpperValue"]["Comment"], NewRange.UpperValueDescription);

                NewRange.Step = Utilities.MakeValueForType(Line["Step"].Attributes["Value"].Value, ExpectedDataType);
                LoadMultiLanguageStringComment(Line["Step"]["Comment"], NewRange.StepDescription);

                TheRange.Add(NewRange);
            }
            var ValueList = RangeSection.SelectNodes("SimpleValue");
            foreach (XmlNode Line in ValueList)
            {
                var NewValue = new SimpleValue(TheRange);
                NewValue.Value = Utilities.MakeValueForType(Line.Attributes["Value"].Value, ExpectedDataType);
                LoadMultiLanguageStringComment(Line["Comment"], NewValue.ValueDescription);
                TheRange.Add(NewValue);
            }
        }

        #endregion
    }

    /// <summary>
    /// Used during datatypes updates
    /// </summary>
    internal class SourceDataTypeElement
    {
        /// <summary>
        /// XPath location in source data
        /// </summary>
        public XmlNode  SourceLocation;
        /// <summary>
        /// Indicates this element as been updated/created
        /// </summary>
        public bool Done;
        /// <summary>
        /// Indicates this element is brand new.
        /// </summary>
        public bool IsNew;
        /// <summary>
        /// Corresponding type (new or updated data type)
        /// </summary>
        public DataTypeBase CreatedType;
        /// <summary>
        /// Parent data type group
        /// </summary>
        public DataTypesGroup Owner;
    }

    /// <summary>
    /// Used during datatypes updates
    /// </summary>
    public class ExistingDataType
    {
        /// <summary>
        /// Current Datatype
        /// </summary>
        public DataTypeListItem TheDataTypeListItem;
        /// <summary>
        /// Indicate if this datatype has been used in new data
        /// </summary>
        public bool HasBeenUpdated;
    }

    /// <summary>
    /// Used during datatypes updates
    /// </summary>
    public class FuturDataTypesGroup
    {
        /// <summary>
        /// ID of the group
        /// </summary>
        public string ID;
        /// <summary>
        /// Parent ID if any
        /// </summary>
        public string ParentID;
        /// <summary>
        /// XPath node in source data
        /// </summary>
        public XmlNode SourceLocation;
        /// <summary>
        /// Indicates if this group has been proceed
        /// </summary>
        public bool Done;
    }

    /// <summary>
    /// Used during datatypes updates
    /// </summary>
    public class FuturDataType
    {
        /// <summary>
        /// Datatype ID
        /// </summary>
        public string ID;
        /// <summary>
        /// Parent group ID
        /// </summary>
        public string ParentID;
        /// <summary>
        /// XPath node in source data
        /// </summary>
        public XmlNode SourceLocation;
        /// <summary>
        /// Group Instance that owns the datatype (or its new version)
        /// </summary>
        public DataTypesGroup ParentGroup;
        /// <summary>
        /// Datatype Instance
        /// </summary>
        public DataTypeBase TheDataType;
        /// <summary>
        /// Indicates if this datatype has been proceed
        /// </summary>
        public bool Done;
    }

    /// <summary>
    /// Used to store future dimension infos (datatype update)
    /// </summary>
    public class DimensionSetting : IComparable<DimensionSetting>, IComparer
    {
        /// <summary>
        /// ID of the dimension
        /// </summary>
        public string ID;
        /// <summary>
        /// Future order
        /// </summary>
        public Int32 Order;
        /// <summary>
        /// Existing dimension instance if exists
        /// </summary>
        public ArrayDimension ExistingDimension;
        /// <summary>
        /// Future settings in XML Node
        /// </summary>
        public XmlNode FutureDimensionInfo;

        #region Compare utility (IComparable<DimensionSetting>,IComparer)
        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((DimensionSetting)x).Order < ((DimensionSetting)y).Order)
            {
                return -1;
            }
            if (((DimensionSetting)x).Order > ((DimensionSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int CompareTo(DimensionSetting other)
        {
            if (Order < other.Order)
            {
                return -1;
            }
            if (Order > other.Order)
            {
                return 1;
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Used to compare two DimensionSetting (index comparer)
    /// </summary>
    public class DimensionSettingComparer : IComparer
    {
        /// <summary>
        /// Default comparer
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((DimensionSetting)x).Order < ((DimensionSetting)y).Order)
            {
                return -1;
            }
            if (((DimensionSetting)x).Order > ((DimensionSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Used as a typed collection
    /// </summary>
    public class DimensionSettingList : ArrayList
    {
        /// <summary>
        /// Find a DimensionSetting instance having this ID
        /// </summary>
        public DimensionSetting Find(string WithID)
        {
            foreach (DimensionSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return Item;
                }
            }
            return null;
        }

        /// <summary>
        /// Indicates if there is a specialized type with this ID in the list (if not this dimension should be discarded)
        /// </summary>
        public bool ADimensionExistWithID(string WithID)
        {
            foreach (DimensionSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sort items following their new Order attribute, and ensure the result is correct.
        /// </summary>
        public bool SortAndCheck()
        {
            Sort(new DimensionSettingComparer());
            Int32 SavePos = 0;
            foreach (DimensionSetting Item in this)
            {
                if (Item.Order != SavePos)
                {
                    return false;       // Due to bad settings
                }
                SavePos++;
            }
            return true;
        }
    }

    /// <summary>
    /// Used to store future field infos (datatype update)
    /// </summary>
    [DebuggerDisplay("{ID}:{Order}|{ExistingField.ID}")]
    public class FieldSetting : IComparable<FieldSetting>, IComparer
    {
        /// <summary>
        /// ID of the field
        /// </summary>
        public string ID;
        /// <summary>
        /// Future order within its parent complex types (cannot be negative)
        /// </summary>
        public UInt32 Order;
        /// <summary>
        /// Existing field instance if exists
        /// </summary>
        public Field ExistingField;
        /// <summary>
        /// Future settings in XML Node
        /// </summary>
        public XmlNode FutureFieldInfo;

        #region Compare utility (IComparable<FieldSetting>,IComparer)

        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int CompareTo(FieldSetting other)
        {
            if (Order < other.Order)
            {
                return -1;
            }
            if (Order > other.Order)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Used as a typed collection
    /// </summary>
    public class FieldSettingList : ArrayList
    {
        /// <summary>
        /// Find a FieldSetting instance having this ID. None found, return null.
        /// </summary>
        public FieldSetting Find(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return Item;
                }
            }
            return null;
        }

        /// <summary>
        /// Indicates if there is a specialized type with this ID in the list (if not this field should be discarded)
        /// </summary>
        public bool AFieldExistWithID(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sort items following their new Order attribute, and ensure the result is correct.
        /// </summary>
        public bool SortAndCheck()
        {
            Sort(new FieldSettingComparer());
            uint SavePos = 0;
            foreach (FieldSetting Item in this)
            {
                if (Item.Order != SavePos)
                {
                    return false;       // Due to bad settings
                }
                SavePos++;
            }
            return true;
        }
    }

    /// <summary>
    /// Used to compare two FieldSetting (index comparer)
    /// </summary>
    public class FieldSettingComparer : IComparer
    {
        /// <summary>
        /// Default comparer
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Used to store which existing symbol has been updated with new data (to cleanup unused symbols)
    /// </summary>
    public class ExistingSymbolListItem
    {
        /// <summary>
        /// Current symbol
        /// </summary>
        public SymbolsListItem TheSymbol;

        /// <summary>
        /// Indicate if this symbol has been updated with new data
        /// </summary>
        public bool HasBeenUpdated;
    }
}
