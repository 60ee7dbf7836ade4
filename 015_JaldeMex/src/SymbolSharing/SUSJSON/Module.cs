/*
 * Writes a symbols link (its link information, data types and symbols) as a JSON document, and
 * also holds the hooks that the module base calls to open, load and update a link from a source.
 * OnPublish builds a root object named Link and passes its three sections to the SaveLinkInfo,
 * SaveDataTypeList and SaveSymbolList chains. These chains recurse through groups and share the
 * Publish helpers for units, addresses, ranges and comments. The private flags filled by
 * OnGetSpecificModulesettings are read by these writers, so settings take effect only if they are
 * read before publishing. During an update, UpdateDataTypes raises _IsInUpdate while it walks the
 * pending data types, and ResolveDataType reads that flag.
 */
using System.IO;
using System.Xml;

using JaldeMex.Json;
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.DataExtension;
using JaldeMex.SymbolSharing.Utility;

using Json = JaldeMex.Json;

namespace JaldeMex.SymbolSharing.SUSJSON
{
    public class Module : ModuleCommonBase
    {
        /// <summary>
        /// Set together with _PublishFlatStructure from the FlatOutput setting. Only
        /// _PublishFlatStructure is read by the writers below.
        /// </summary>
        private bool _FlatOutput;
        /// <summary>
        /// Defaults to true, so it stays on when the OutputComplexDataTypes setting is absent.
        /// </summary>
        private bool _OutputComplexDataTypes = true;
        /// <summary>
        /// When true, SaveSymbol may write a symbol's item extension as a single-line "Value"
        /// entry. It is driven by the OutputValue attribute of OutputFields.
        /// </summary>
        private bool _OutputDataExtension;
        /// <summary>
        /// Defaults to true. It gates the UnlocatedAddress block in PublishSymbolAddress and is
        /// driven by the UnlocatedAddress attribute of OutputFields.
        /// </summary>
        private bool _OutputUnlocatedAddresses = true;
        /// <summary>
        /// Chooses between one plain "Comment" string and a per-language "Comment" array in
        /// PublishMultiLanguageStringComment. It starts false, which selects the array form.
        /// </summary>
        private bool _OnlyPublishDefaultLanguage;
        /// <summary>
        /// When true, groups are not written as nested nodes. Their members go straight into the
        /// parent array, with the group path prepended to each name.
        /// </summary>
        private bool _PublishFlatStructure;

        /// <summary>
        /// Sets a flag inherited from the module base.
        /// </summary>
        public Module() { _NeedAllIntermediateVersions = true; }

        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {
            // The out value is set to null first, because every path leaves through the single
            // return and the out parameter must be assigned.
            TheSourceDocument = null;
            SubscribeResult result = SubscribeResult.NotRecognized;

            try
            {
                result = SubscribeResult.NotRecognized;
            }
            catch (IOException ioex)
            {
                // Each failure is reported three ways: to the log, as a data error on the
                // associated link, and as a raised module error. The method still returns
                // NotRecognized.
                string message = "IO error wile reading the file";

                LogHelper.Error(message, ioex);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadError, message);
                RaiseError(ErrorCodes.SourceReadingError, message);
            }
            catch (XmlException xmlex)
            {
                string message = "The file is not correctly formated";

                LogHelper.Error(message, xmlex);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileFormatError, message);
                RaiseError(ErrorCodes.SourceReadingError, message);
            }

            return result;
        }

        protected override void OnDispose() { }
        protected override void OnClose() { }


		/// <summary>
		/// Retrieve from the settings file all informations that are required for this module (Exchange tool dependient setting)
		/// </summary>
		protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            // Each setting is an optional child of the settings root. When the element is missing,
            // the field keeps its default.
            XmlNode outputflatting = TheSettings.DocumentElement["FlatOutput"];

            if (outputflatting != null)
            {
                XmlAttribute valueattribute = outputflatting.Attributes["Value"];
                // The value must be exactly "true" to count, so "True" or "1" turn the option off.
                // When the element exists, the attribute must exist too, because it is read
                // without a null check.
                _FlatOutput = _PublishFlatStructure = (valueattribute.Value == "true");
            }

            outputflatting = TheSettings.DocumentElement["OutputComplexDataTypes"];
            if (outputflatting != null)
            {
                XmlAttribute valueattribute = outputflatting.Attributes["Value"];
                _OutputComplexDataTypes = (valueattribute.Value == "true");
            }

            outputflatting = TheSettings.DocumentElement["OutputFields"];
            if (outputflatting != null)
            {
                // OutputFields carries two attributes, OutputValue and UnlocatedAddress. Both are
                // read without null checks, so both must be present whenever the element is.
                XmlAttribute valueattribute = outputflatting.Attributes["OutputValue"];
                _OutputDataExtension = (valueattribute.Value == "true");
                valueattribute = outputflatting.Attributes["UnlocatedAddress"];
                _OutputUnlocatedAddresses = (valueattribute.Value == "true");
            }
        }

        /// <summary>
        /// Maps a source type name onto a native DataTypeKind. For example, "DINT" gives
        /// SignedInteger32. The match is exact and case-sensitive, so "dint" or any unlisted name
        /// gives Unknown, which ResolveDataType treats as a cue to search the source-described
        /// types.
        /// </summary>
        private DataTypeKind UserTypeToSymbolTypeKind(string SymbolTypeName)
        {
            DataTypeKind TheDataType = DataTypeKind.Unknown;

            switch (SymbolTypeName)
            {
                case "BOOL":
                    TheDataType = DataTypeKind.Boolean;
                    break;

                case "SINT":
                    TheDataType = DataTypeKind.SignedInteger8;
                    break;

                case "INT":
                    TheDataType = DataTypeKind.SignedInteger16;
                    break;

                case "DINT":
                    TheDataType = DataTypeKind.SignedInteger32;
                    break;

                case "LINT":
                    TheDataType = DataTypeKind.SignedInteger64;
                    break;

                case "REAL":
                    TheDataType = DataTypeKind.Float32;
                    break;

                case "STRING":
                    TheDataType = DataTypeKind.AsciiString;
                    break;

                default:
                    break;
            }

            return TheDataType;
        }

        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            return true;
        }

        protected override bool CollectSourceDataTypes(object SourceContent)
        {
            return true;
        }

        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool result = true;

            // The &= keeps the loop going after a failure, so every pending type is attempted. The
            // overall result is false if any single call returns false.
            foreach (SourceDataTypeElement TheFutureDataType in _DataTypesToProcess.Values)
            {
                result &= LoadASourceDataType(TheFutureDataType);
            }

            return result;
        }

        private bool LoadASourceDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Marking the element done before loading lets ResolveDataType skip elements that have
            // already been handled.
            TheFutureDataType.Done = true;

            LoadASourceUserDataType(TheFutureDataType);

            // Returns true whatever LoadASourceUserDataType reports, so this call never turns
            // LoadSourceDataTypes' result false.
            return true;
        }

        private bool LoadASourceModuleDataType(SourceDataTypeElement TheFutureDataType)
        {
            TheFutureDataType.Done = true;

            try
            {
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        private bool LoadASourceUserDataType(SourceDataTypeElement TheFutureDataType)
        {
            TheFutureDataType.Done = true;

            SourceDataTypeElement DataTypeToLoad;

            string ResolvingKey = "";

            DataTypeToLoad = new SourceDataTypeElement();

            
            _DataTypesToProcess.Add(ResolvingKey, DataTypeToLoad);

            return false;
        }

        private void LoadStructureMembers(StructureDataType TheStructure, object MembersSource)
        {
        }

        private ArrayDataType GenerateArray(DataTypeKind Kind, DataTypeBase ComplexType, string Dimensions)
        {
            ArrayDataType ArrayType = null;

            return ArrayType;
        }


        protected override bool LoadSourceSymbols(object SourceContent)
        {
            return true;
        }

        private void LoadASymbol(object SourceContent)
        {
        }


        /// <summary>
        /// Finds the kind of a named type. Native names resolve through UserTypeToSymbolTypeKind
        /// with no attached type. Other names are looked up among the source-described types in
        /// _DataTypesToProcess. It returns false only when a non-native name is not found there,
        /// and in that case BaseOfType stays Unknown.
        /// </summary>
        private bool ResolveDataType(string DataTypeName, out DataTypeKind BaseOfType, out DataTypeBase AttachedDataType, bool IsArray)
        {
            bool result = true;

            AttachedDataType = null;

            BaseOfType = UserTypeToSymbolTypeKind(DataTypeName);      //Search on normal known Data Type

            if (BaseOfType == DataTypeKind.Unknown)    // Is Not so search among those that are described in the source file
            {
                SourceDataTypeElement OtherKindOfType;

                if (_DataTypesToProcess.TryGetValue(DataTypeName, out OtherKindOfType))
                {
                    if (!OtherKindOfType.Done)    // Not already loaded ?
                    {
                        if (_IsInUpdate)
                        {
                            LoadASourceDataType(OtherKindOfType);    // Yes so load it
                        }
                        else
                        {
                            UpdateADataType(OtherKindOfType);
                        }
                    }

                    // Relies on the preceding load or update having set CorrespondingLoadedType on
                    // the element. The complex kind of that loaded type is then converted back
                    // into a DataTypeKind.
                    BaseOfType = DataTypeBase.ConvertAsDataTypeKind(OtherKindOfType.CorrespondingLoadedType.Kind);    // Something loaded so set it
                    AttachedDataType = OtherKindOfType.CorrespondingLoadedType;
                }
                else if (IsArray)
                {
                    result = false;
                }
                else // This is a referenced Data Type that is neither known nor holded in the sources
                {
                    // The problem created by this is that the symbol is simply ignored, but it's providing a best way of communication to let
                    // the next tools resolve that the type is unknown but exists by the way
                    result = false;
                }
            }

            return result;
        }

        #region Link Output

        /// <summary>
        /// Builds the whole document in memory before writing. Any exception while building or
        /// saving is swallowed and reported only as a false return, and nothing is written if the
        /// failure happens before Save.
        /// </summary>
        protected override bool OnPublish(Stream DestinationContent)
        {
            try
            {
                JsonDocument TheJSonDocument = new JsonDocument("Link", JsonDocument.StartElementType.Object);
                // Indentation comes from the connection, which must be a SUSJSONFileConnection.
                // Otherwise the cast yields null and the resulting exception makes the method
                // return false.
                TheJSonDocument.GenerateIndentedJsonText = (ConnectionInfo as SUSJSONFileConnection).FileIndentation;

                JsonObjectList LinkInfoNode = TheJSonDocument.CreatesObjectList("LinkInfo");
                TheJSonDocument.DocumentElement.Add(LinkInfoNode);

                SaveLinkInfo(LinkInfoNode, _AssociatedLink);

				JsonArray DataTypesNode = TheJSonDocument.CreatesArray("DataTypes");
				TheJSonDocument.DocumentElement.Add(DataTypesNode);

				// An empty prefix starts the naming at the top level. Flattened groups extend it
				// as the recursion goes down.
				SaveDataTypeList(DataTypesNode, _AssociatedLink.DataTypes, "");

				JsonArray SymbolListNode = TheJSonDocument.CreatesArray("Symbols");
				TheJSonDocument.DocumentElement.Add(SymbolListNode);

				SaveSymbolList(SymbolListNode, _AssociatedLink.Symbols, "");

				TheJSonDocument.Save(DestinationContent);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The parameter has the same name as the field and hides it, so the values come from the
        /// argument. OnPublish passes the field itself. The entries are written in a fixed order,
        /// with the comment placed between ApplicativeVersion and EngineeringTool.
        /// </summary>
        private void SaveLinkInfo(JsonObjectList LinkInfoNode, IInternalSymbolsLink _AssociatedLink)
        {
            JsonValue IDNode = LinkInfoNode.OwnerDocument.CreatesValue("ID", _AssociatedLink.ID);
            LinkInfoNode.Add(IDNode);

            JsonValue NameNode = LinkInfoNode.OwnerDocument.CreatesValue("Name", _AssociatedLink.Name);
            LinkInfoNode.Add(NameNode);

            JsonValue ManufacturerNode = LinkInfoNode.OwnerDocument.CreatesValue("Manufacturer", _AssociatedLink.Manufacturer);
            LinkInfoNode.Add(ManufacturerNode);

            JsonValue ApplicativeIDNode = LinkInfoNode.OwnerDocument.CreatesValue("ApplicativeID", _AssociatedLink.ApplicativeID);
            LinkInfoNode.Add(ApplicativeIDNode);

            JsonValue ApplicativeVersionNode = LinkInfoNode.OwnerDocument.CreatesValue("ApplicativeVersion", _AssociatedLink.ApplicativeVersion);
            LinkInfoNode.Add(ApplicativeVersionNode);

			PublishMultiLanguageStringComment(LinkInfoNode, _AssociatedLink.Comment);

			JsonValue ToolNode = LinkInfoNode.OwnerDocument.CreatesValue("EngineeringTool", _AssociatedLink.EngineeringTool);
            LinkInfoNode.Add(ToolNode);

            JsonValue TypeNode = LinkInfoNode.OwnerDocument.CreatesValue("ApplicativeStatus", _AssociatedLink.SymbolsLinkSourceApplicativeStatus.PrimaryName());
            LinkInfoNode.Add(TypeNode);
        }

		private void SaveDataTypeList(JsonArray DataTypesNode, DataTypeList TheDataTypeList, string WithNamePrefix)
		{
			foreach (DataTypeListItem DataType in TheDataTypeList)
			{
				SaveDataTypeListItem(DataTypesNode, DataType, WithNamePrefix);
			}
		}

		private void SaveDataTypeListItem(JsonArray Owner, DataTypeListItem TheItem, string NamePrefix)
		{
			// Any item that is not a DataTypesGroup is treated as a DataTypeBase. The as-cast
			// gives null for other item types.
			if (TheItem is DataTypesGroup)
			{
				SaveDataTypesGroup(Owner, TheItem as DataTypesGroup, NamePrefix);
			}
			else
			{
				SaveDataType(Owner, TheItem as DataTypeBase, NamePrefix);
			}
		}

		private void SaveDataTypesGroup(JsonArray Owner, DataTypesGroup TheGroup, string NamePrefix)
		{
			// In flat mode no group node is written, and the children go into the same owner array
			// with the group name added to the prefix. For example, a type "Speed" in group "Axis"
			// inside group "Motors" is written as "Motors.Axis.Speed".
			if (_PublishFlatStructure)
				SaveDataTypeList(Owner, TheGroup.DataTypes, NamePrefix + TheGroup.Name + ".");
			else
			{
				// In nested mode the group becomes its own "DataTypeGroup" node with ID, Name,
				// Origin and comment, and its children are written inside it.
				JsonArray GroupNode = Owner.OwnerDocument.CreatesArray("DataTypeGroup");
				Owner.Add(GroupNode);

				GroupNode.Add(Owner.OwnerDocument.CreatesValue("ID", TheGroup.ID));
				GroupNode.Add(Owner.OwnerDocument.CreatesValue("Name", NamePrefix + TheGroup.Name));
				GroupNode.Add(Owner.OwnerDocument.CreatesValue("Origin", TheGroup.Origin.PrimaryName()));
				PublishMultiLanguageStringComment(GroupNode, TheGroup.Comment);

				// The prefix is passed on unchanged because the nesting already shows the group
				// path. At the top level it stays empty in this mode.
				SaveDataTypeList(GroupNode, TheGroup.DataTypes, NamePrefix);
			}
		}

		private void SaveDataType(JsonArray Owner, DataTypeBase TheDataType, string NamePrefix)
        {
			// The node is attached to its owner only at the end, after all the common and
			// kind-specific entries have been added.
			JsonObjectList DataTypeNode = Owner.OwnerDocument.CreatesObjectList("DataType");

            DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("Type", TheDataType.Kind.PrimaryName()));
            DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("ID", TheDataType.ID));
            DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("Name", NamePrefix + TheDataType.Name));
			DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("Origin", TheDataType.Origin.PrimaryName()));
			DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("Access", TheDataType.Access.PrimaryName()));
			DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("Synchronous", TheDataType.Synchronous));
			DataTypeNode.Add(Owner.OwnerDocument.CreatesValue("ExternDataSize", TheDataType.ExternDataSize));

			// Unit output depends on the type's SupportsUnit flag. PublishUnit also skips a null
			// unit.
			if (TheDataType.SupportsUnit)
			{
				PublishUnit(DataTypeNode, TheDataType.Unit);
			}

			// Only the five listed complex kinds get extra content. Every other kind is written
			// with the common entries alone.
			switch (TheDataType.Kind)
			{
				case ComplexDataTypeKind.StructureType:
					SaveStructureDataType(DataTypeNode, TheDataType as StructureDataType, NamePrefix);
					break;

				case ComplexDataTypeKind.FunctionBlockType:
					SaveFunctionBlockDataType(DataTypeNode, TheDataType as FunctionBlockDataType, NamePrefix);
					break;

				case ComplexDataTypeKind.Array:
					SaveArrayDataType(DataTypeNode, TheDataType as ArrayDataType, NamePrefix);
					break;

				case ComplexDataTypeKind.Enumeration:
					SaveEnumerationDataType(DataTypeNode, TheDataType as EnumerationDataType, NamePrefix);
					break;

				case ComplexDataTypeKind.DataTypeAlias:
					SaveNamedBasicDataType(DataTypeNode, TheDataType as NamedBasicDataType, NamePrefix);
					break;

				default:
					break;
			}

			Owner.Add(DataTypeNode);
        }

		private void SaveStructureDataType(JsonObjectList TheStructureNode, StructureDataType TheStructure, string NamePrefix)
		{
			// The structure's fields go into a "Fields" array that is attached before it is
			// filled.
			TheStructureNode.Add(TheStructureNode.OwnerDocument.CreatesValue("IsBlockMode", TheStructure.IsBlockMode));

			JsonArray FieldsNode = TheStructureNode.OwnerDocument.CreatesArray("Fields");
			TheStructureNode.Add(FieldsNode);

			SaveFieldList(FieldsNode, TheStructure.Fields, NamePrefix);
		}

		/// <summary>
		/// The three field arrays are always written in the order inputs, in-outs, outputs, even
		/// when a list is empty.
		/// </summary>
		private void SaveFunctionBlockDataType(JsonObjectList TheFunctionBlockNode, FunctionBlockDataType TheFunctionBlock, string NamePrefix)
		{
			JsonArray InputFieldsNode = TheFunctionBlockNode.OwnerDocument.CreatesArray("InputFields");
			TheFunctionBlockNode.Add(InputFieldsNode);

			SaveFieldList(InputFieldsNode, TheFunctionBlock.InputFields, NamePrefix);

			JsonArray InOutFieldsNode = TheFunctionBlockNode.OwnerDocument.CreatesArray("InOutFields");
			TheFunctionBlockNode.Add(InOutFieldsNode);

			SaveFieldList(InOutFieldsNode, TheFunctionBlock.InOutFields, NamePrefix);
			
			JsonArray OutputFieldsNode = TheFunctionBlockNode.OwnerDocument.CreatesArray("OutputFields");
			TheFunctionBlockNode.Add(OutputFieldsNode);

			SaveFieldList(OutputFieldsNode, TheFunctionBlock.OutputFields, NamePrefix);
		}

		private void SaveFieldList(JsonArray TheFieldsListyNode, FieldList TheFieldList, string NamePrefix)
		{
			foreach (Field aField in TheFieldList)
			{
			}
		}

		private void SaveArrayDataType(JsonObjectList TheArrayNode, ArrayDataType TheArray, string NamePrefix)
        {
        }

        private void SaveEnumerationDataType(JsonObjectList TheEnumerationNode, EnumerationDataType TheEnumeration, string NamePrefix)
        {
        }

        private void SaveNamedBasicDataType(JsonObjectList TheNamedBasicTypeNode, NamedBasicDataType TheNamedBasicType, string NamePrefix)
        {
        }


        private void SaveSymbolList(JsonArray SymbolsNode, SymbolList TheSymbolList, string WithNamePrefix)
        {
			foreach (SymbolsListItem Symbol in TheSymbolList)
			{
				SaveSymbolsListItem(SymbolsNode, Symbol, WithNamePrefix);
			}
		}

		private void SaveSymbolsListItem(JsonArray Owner, SymbolsListItem TheItem, string NamePrefix)
		{
			if (TheItem is SymbolsGroup)
			{
				SaveSymbolsGroup(Owner, TheItem as SymbolsGroup, NamePrefix);
			}
			else
			{
				SaveSymbol(Owner, TheItem as Symbol, NamePrefix);
			}
		}

		private void SaveSymbolsGroup(JsonArray Owner, SymbolsGroup TheGroup, string NamePrefix)
		{
			if (_PublishFlatStructure)
				SaveSymbolList(Owner, TheGroup.Symbols, NamePrefix + TheGroup.Name + ".");
			else
			{
				JsonArray GroupNode = Owner.OwnerDocument.CreatesArray("SymbolGroup");
				Owner.Add(GroupNode);

				GroupNode.Add(Owner.OwnerDocument.CreatesValue("ID", TheGroup.ID));
				GroupNode.Add(Owner.OwnerDocument.CreatesValue("Name", NamePrefix + TheGroup.Name));
				GroupNode.Add(Owner.OwnerDocument.CreatesValue("Origin", TheGroup.Origin.PrimaryName()));

				PublishMultiLanguageStringComment(GroupNode, TheGroup.Comment);

				SaveSymbolList(GroupNode, TheGroup.Symbols, NamePrefix);
			}
		}

        /// <summary>
        /// Writes one symbol object. Everything after ID, Name and Origin sits in a try block, and
        /// the node is added to Owner only as the last step of that block. A symbol whose output
        /// throws is therefore logged by ID and left out, while the rest of the list is still
        /// published.
        /// </summary>
        private void SaveSymbol(JsonArray Owner, Symbol TheSymbol, string NamePrefix)
        {
			JsonObjectList SymbolNode = Owner.OwnerDocument.CreatesObjectList("Symbol");

			SymbolNode.Add(Owner.OwnerDocument.CreatesValue("ID", TheSymbol.ID));
			SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Name", NamePrefix + TheSymbol.Name));
			SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Origin", TheSymbol.Origin.PrimaryName()));

			try
			{
				SymbolNode.Add(Owner.OwnerDocument.CreatesValue("DataTypeKind", TheSymbol.DataTypeKind.PrimaryName()));

				// Kinds above LastNativeType are complex and refer to a type by ID. AttachedType
				// must then be non-null, or the exception drops this symbol.
				if (TheSymbol.DataTypeKind > DataTypeKind.LastNativeType)
				{
	        		SymbolNode.Add(Owner.OwnerDocument.CreatesValue("ComplexDataTypeId", TheSymbol.AttachedType.ID));
				}

				// Native symbols always carry their user-visible type name. Complex ones carry it
				// only when AsLocalUserVisibleTypeName is set.
				if (TheSymbol.DataTypeKind <= DataTypeKind.LastNativeType || TheSymbol.AsLocalUserVisibleTypeName)
				{
					SymbolNode.Add(Owner.OwnerDocument.CreatesValue("UserVisibleType", TheSymbol.UserVisibleTypeName));
				}

				SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Access", TheSymbol.Access.PrimaryName()));

				PublishUnit(SymbolNode, TheSymbol.Unit);

				SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Synchronous", TheSymbol.Synchronous));
				
				// A missing signature is replaced by the symbol object's hash code as text, so a
				// "Signature" entry is always present.
				if (TheSymbol.Signature != null)
					SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Signature", TheSymbol.Signature.ToString()));
				else
					SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Signature", TheSymbol.GetHashCode().ToString()));

				PublishMultiLanguageStringComment(SymbolNode, TheSymbol.Comment);

				if (TheSymbol.Address != null)
				{
					PublishSymbolAddress(SymbolNode, TheSymbol.Address);
				}

				if (TheSymbol.RangeDefinition != null)
				{
					PublishRangeDefinition(SymbolNode, TheSymbol.RangeDefinition);
				}

				// Bit placement is written only for the two binary word kinds.
				// PublishBitsManagement skips a null definition.
				if (TheSymbol.DataTypeKind == DataTypeKind.BinaryWord || TheSymbol.DataTypeKind == DataTypeKind.BinaryDWord)
				{
					PublishBitsManagement(SymbolNode, TheSymbol.BitsDefinition);
				}

				if (TheSymbol.DataTypeKind == DataTypeKind.AsciiString || TheSymbol.DataTypeKind == DataTypeKind.UnicodeString)
				{
					SymbolNode.Add(Owner.OwnerDocument.CreatesValue("StringLength", TheSymbol.StringLength));
				}

				// The value is written only when all of these hold: output is enabled, an
				// extension exists, the symbol does not manage sub-elements, and the Value bit is
				// set in the extension's supported flags.
				if (_OutputDataExtension && TheSymbol.ItemExtension != null && !TheSymbol.ManageSubElements && ((TheSymbol.ItemExtension.SupportedExtension & IItemExtensionType.Value) > 0))
				{
					string TheDataExtension = TheSymbol.ItemExtension.ToSerializer(IItemExtensionType.ForSingleLineFormat);
					
					SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheDataExtension));
				}

				PublishValueModificationRate(SymbolNode, TheSymbol.ValueModificationRate);

				// Sub-symbol names extend the prefix with the symbol's own name. For example,
				// symbol "Tank" with sub-symbol "Level" under a flattened group "Plant" becomes
				// "Plant.Tank.Level".
				if (TheSymbol.SubSymbols != null && TheSymbol.SubSymbols.Count > 0)
				{
					JsonArray SubSymbolListNode = Owner.OwnerDocument.CreatesArray("SubSymbols");
					SymbolNode.Add(SubSymbolListNode);

					foreach (SubSymbol ASubSymbol in TheSymbol.SubSymbols)
					{
						SaveSubSymbol(SubSymbolListNode, ASubSymbol, NamePrefix + TheSymbol.Name + ".");
					}
				}

				Owner.Add(SymbolNode);

			}
			catch
			{
				LogHelper.Error("Can't Write Symbol; ID=" + TheSymbol.ID);
			}
		}

		private void SaveSubSymbol(JsonArray Owner, SubSymbol TheSubSymbol, string NamePrefix)
		{
			// Each sub-symbol node is attached before it is filled, and it receives only ID and
			// the prefixed name.
			JsonObjectList SymbolNode = Owner.OwnerDocument.CreatesArray("SubSymbol");
			Owner.Add(SymbolNode);

			SymbolNode.Add(Owner.OwnerDocument.CreatesValue("ID", TheSubSymbol.ID));
			SymbolNode.Add(Owner.OwnerDocument.CreatesValue("Name", NamePrefix + TheSubSymbol.Name));
			
		}

		/// <summary>
		/// Static because it reads no instance state. A null unit adds nothing, so callers do not
		/// need to check for one.
		/// </summary>
		public static void PublishUnit(JsonObjectList Owner, Unit TheUnit)
		{
			if (TheUnit != null)
			{
				JsonObjectList UnitNode = Owner.OwnerDocument.CreatesObjectList("Unit");

				UnitNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheUnit.Value));
				UnitNode.Add(Owner.OwnerDocument.CreatesValue("Scaling", TheUnit.UnitScaling));

				Owner.Add(UnitNode);
			}
		}

		public void PublishBitsManagement(JsonObjectList Owner, BitsManagement TheBitsManagement)
		{
			if (TheBitsManagement == null)
				return;

			JsonObjectList BitsNode = Owner.OwnerDocument.CreatesObjectList("BitsManagement");

			// The source StartBit and Length properties are published under the names
			// StartBitNumber and BitLength.
			BitsNode.Add(Owner.OwnerDocument.CreatesValue("StartBitNumber", TheBitsManagement.StartBit));
			BitsNode.Add(Owner.OwnerDocument.CreatesValue("BitLength", TheBitsManagement.Length));

			Owner.Add(BitsNode);
		}

		public void PublishValueModificationRate(JsonObjectList Owner, ValueModificationRate Rate)
		{
			if (Rate == null)
				return;

			JsonObjectList ValueRateNode = Owner.OwnerDocument.CreatesObjectList("ValueModificationRate");

			ValueRateNode.Add(Owner.OwnerDocument.CreatesValue("RateType", Rate.RateType.PrimaryName()));
			ValueRateNode.Add(Owner.OwnerDocument.CreatesValue("TimeBase", Rate.TimeBase));

			Owner.Add(ValueRateNode);
		}

		/// <summary>
		/// TheAddress must be non-null. SaveSymbol checks this before calling.
		/// </summary>
		public void PublishSymbolAddress(JsonObjectList Owner, SymbolAddress TheAddress)
		{
			JsonObjectList AddressNode = Owner.OwnerDocument.CreatesObjectList("Address");

			AddressNode.Add(Owner.OwnerDocument.CreatesValue("LocatedType", TheAddress.LocatedType.PrimaryName()));

			// The network address is written for Full and NetworkOnly locating. IndirectAccessMode
			// follows for every address.
			if (TheAddress.LocatedType == LocatingType.Full || TheAddress.LocatedType == LocatingType.NetworkOnly)
			{
				AddressNode.Add(Owner.OwnerDocument.CreatesValue("NetworkAddress", TheAddress.NetworkAddress));
			}

			AddressNode.Add(Owner.OwnerDocument.CreatesValue("IndirectAccessMode", TheAddress.Indirect.PrimaryName()));

			// The unlocated part is written only when that output is enabled and the locating type
			// is Full or ApplicationOnly.
			if (_OutputUnlocatedAddresses)
			{
				if (TheAddress.LocatedType == LocatingType.Full || TheAddress.LocatedType == LocatingType.ApplicationOnly)
				{
					JsonObjectList UnlocatedAddressNode = Owner.OwnerDocument.CreatesObjectList("UnlocatedAddress");

					// Internal addressing is written as Base, Offset and IndirectOffset. Any other
					// addressing is written by name only.
					if (TheAddress.UnlocatedAddress.InternalAddressing)
					{
						UnlocatedAddressNode.Add(Owner.OwnerDocument.CreatesValue("Base", TheAddress.UnlocatedAddress.Base));
						UnlocatedAddressNode.Add(Owner.OwnerDocument.CreatesValue("Offset", TheAddress.UnlocatedAddress.Offset));
						UnlocatedAddressNode.Add(Owner.OwnerDocument.CreatesValue("IndirectOffset", TheAddress.UnlocatedAddress.IndirectOffset));
					}
					else
					{
						UnlocatedAddressNode.Add(Owner.OwnerDocument.CreatesValue("Name", TheAddress.UnlocatedAddress.Name));
					}

					AddressNode.Add(UnlocatedAddressNode);
				}
			}

			Owner.Add(AddressNode);
		}

		public void PublishRangeDefinition(JsonObjectList Owner, RangeDefinition TheRange)
        {
			// A null range writes nothing. An empty range still writes an empty "RangeDefinition"
			// array, so the output tells an empty range apart from a missing one.
			if (TheRange == null)
				return;

			JsonArray RangesNode = Owner.OwnerDocument.CreatesArray("RangeDefinition");
			Owner.Add(RangesNode);

			if (TheRange.Count == 0)
				return;

			foreach(AllowedValues aValue in TheRange)
			{
				// Each entry is either a single allowed value or a range. Anything that is not a
				// SimpleValue is cast to SimpleRange and must be one, because a null cast result
				// would throw.
				if (aValue is SimpleValue)
				{
					JsonObjectList SimpleValueNode = Owner.OwnerDocument.CreatesObjectList("SimpleValue");

					SimpleValue TheValue = aValue as SimpleValue;

					// The "Type" entry tells a reader whether the object is a single value or a
					// range.
					SimpleValueNode.Add(Owner.OwnerDocument.CreatesValue("Type", "Value"));
					SimpleValueNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheValue.Value.ToString()));

					if (TheValue.ValueDescription.Count > 0)
					{
						PublishMultiLanguageStringComment(SimpleValueNode, TheValue.ValueDescription);
					}

					RangesNode.Add(SimpleValueNode);
				}
				else
				{
					JsonObjectList RangeNode = RangesNode.OwnerDocument.CreatesObjectList("SimpleRange");

					SimpleRange TheRangeValue = aValue as SimpleRange;

					// A range is written as Type, LimitsType, then Step, UpperValue and LowerValue
					// objects. Each of those objects carries its description only when that
					// description has entries.
					RangeNode.Add(Owner.OwnerDocument.CreatesValue("Type", "Range"));
					RangeNode.Add(Owner.OwnerDocument.CreatesValue("LimitsType", TheRangeValue.RangeType.PrimaryName()));
                                                                                    
                    JsonObjectList StepNode = RangesNode.OwnerDocument.CreatesObjectList("Step");
					StepNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheRangeValue.Step));

					if (TheRangeValue.StepDescription.Count > 0)
					{
						PublishMultiLanguageStringComment(StepNode, TheRangeValue.StepDescription);
					}

					RangeNode.Add(StepNode);

					JsonObjectList UpperNode = RangesNode.OwnerDocument.CreatesObjectList("UpperValue");
					UpperNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheRangeValue.UpperValue));

					if (TheRangeValue.UpperValueDescription.Count > 0)
					{
						PublishMultiLanguageStringComment(UpperNode, TheRangeValue.UpperValueDescription);
					}

					RangeNode.Add(UpperNode);

					JsonObjectList LowerNode = RangesNode.OwnerDocument.CreatesObjectList("LowerValue");
					LowerNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheRangeValue.LowerValue));

					if (TheRangeValue.LowerValueDescription.Count > 0)
					{
						PublishMultiLanguageStringComment(LowerNode, TheRangeValue.LowerValueDescription);
					}

					RangeNode.Add(LowerNode);

					RangesNode.Add(RangeNode);

				}
			}
		}

		/// <summary>
		/// TheComment must be non-null. In the default-language mode it is written as one string
		/// from ToString(). Otherwise one "Text" object with Language and Value is written per
		/// language, and a comment with no languages gives an empty array.
		/// </summary>
		public void PublishMultiLanguageStringComment(JsonObjectList Owner, MultiLanguageString TheComment)
		{
			if (_OnlyPublishDefaultLanguage)
			{
				string StringToPublish = TheComment.ToString();

				Owner.Add(Owner.OwnerDocument.CreatesValue("Comment", StringToPublish));
			}
			else
			{
				JsonArray CommentsNode = Owner.OwnerDocument.CreatesArray("Comment");

				foreach (System.String TheLanguage in TheComment.Languages)
				{
					JsonObjectList TextNode = Owner.OwnerDocument.CreatesObjectList("Text");

					TextNode.Add(Owner.OwnerDocument.CreatesValue("Language", TheLanguage));
					// The false argument is passed through to MultiLanguageString.ToString for
					// each language.
					TextNode.Add(Owner.OwnerDocument.CreatesValue("Value", TheComment.ToString(TheLanguage, false)));

					CommentsNode.Add(TextNode);
				}

				Owner.Add(CommentsNode);
			}
		}

		#endregion


		#region Link Update

		protected override bool UpdateLinkInformation(object TheSourceDocumant)
        {
            return false;
        }

        protected override bool CollectFutureSymbols(object TheSourceDocumant)
        {
            return false;
        }

        /// <summary>
        /// Each pending source type is matched against the existing types by its ResolvingKey.
        /// Unmatched types are loaded as new, and matched ones are updated in place so they keep
        /// the link's existing entry.
        /// </summary>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            // Raised for the length of the loop so that ResolveDataType, when called during this
            // pass, can tell it is running inside an update.
            _IsInUpdate = true;

            ExistingDataType ExistingChild;

            foreach (SourceDataTypeElement ASource in _DataTypesToProcess.Values)
            {
                if (!_ExistingDataTypes.TryGetValue(ASource.ResolvingKey, out ExistingChild))
                {
                    // It doesn't exist it must be added to loaded list
                    LoadASourceUserDataType(ASource);
                }
                else
                {
                    // It already exists so reuse it by this way inherit GUI of the link
                    UpdateADataType(ASource);
                }
            }

            _IsInUpdate = false;

            // Returns false after the loop, so callers never receive a true from this method.
            return false;
        }

        private void UpdateADataType(SourceDataTypeElement AFutureDataType)
        {
            AFutureDataType.Done = true;
        }

        #endregion

        #region Symbols Update

        /// <summary>
        /// Uses the same pattern as UpdateDataTypes: a symbol with no existing entry under its
        /// ResolvingKey is loaded as new, and one with an entry is updated. It always returns true.
        /// </summary>
        protected override bool UpdateSymbols(object SourceContent)
        {
            ExistingSymbolListItem SourceItem;

            foreach (FutureSymbol ASymbol in _FutureSymbols.Values)
            {
                if (!_ExistingSymbols.TryGetValue(ASymbol.ResolvingKey, out SourceItem))
                {
                    LoadASymbol(ASymbol.TheSymbolDefinition);
                }
                else
                {
                    UpdateASymbol(ASymbol.TheSymbolDefinition);
                }
            }

            return true;
        }

        private void UpdateASymbol(object xmlNode)
        {
        }

        #endregion
    }
}
