/*
 * Turns the module's symbol tree and data type tree into XML elements, each built from the owner
 * node's document and appended to its owner. List savers walk their items and send each to a group
 * writer or a leaf writer; groups recurse into their own lists, and symbols and sub-symbols
 * recurse through nested SubSymbols. Data types are split by kind into specific writers, which
 * share the static publishers for units, bits, addresses, rates, string lengths and extensions.
 * The instance flags SaveAsNonNativeContent, _PublishAsPureSUS, UseNativeSignature and
 * _PublishSignatureOverride decide which optional attributes are written. A failing symbol is
 * logged and still appended with what it holds, while an invalid data type kind throws to the
 * caller.
 */
namespace JaldeMex.SymbolSharing.SUS
{
    using System;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    
    using JaldeMex.SymbolSharing.Logging;
    using JaldeMex.SymbolSharing.Utility;


    ///<summary> The module component is the base managment of a SUS file. It manages all the exported information and their tree structure.
    /// </summary>
    public partial class Module : IModuleExtension, IDisposable, IModuleExecutionContext
    {
        #region --- Private properties ---


        #region -- Publish --
        /// <summary>
        /// Writes the length as a child StringInfo element. Callers use it only when the kind is
        /// StringPrintable or StringCharacters.
        /// </summary>
        public static void PublishStringInfo(XmlNode Owner, int TheLength)
        {
            // <StringInfo Length />
            XmlNode NewLength = Owner.OwnerDocument.CreateElement("StringInfo");
            // The length is written as decimal text, so a length of 32 gives Length="32".
            AddAttribute(NewLength, "Length", TheLength.ToString());
            Owner.AppendChild(NewLength);
        }

        /// <summary>
        /// Writes nothing unless the item carries an extension. The extension element records its
        /// type name first, then lets the extension write its own content inside it. InstanceInUse
        /// receives any error report, so Module callers pass this.
        /// </summary>
        public static void PublishItemExtension(XmlNode Owner, IItemCommonProperties TheItem, JaldeMex.SymbolSharing.SUS.IModuleExecutionContext InstanceInUse)
        {
            if (TheItem.ItemExtension != null)
            {
                XmlNode Extension= Owner.OwnerDocument.CreateElement("Extension");
                AddAttribute(Extension, "Type", TheItem.ItemExtension.SupportedExtension.PrimaryName());
                // A serializer failure is logged and reported as a module error instead of thrown.
                // The Extension element is appended anyway, holding whatever was written
                // before the failure.
                try
                {
                    TheItem.ItemExtension.ToSerializer(Extension, TheItem.ItemExtension.SupportedExtension);
                }
                catch (Exception E)
                {
                    LogHelper.Error("Sus Module, PublishItemExtension, Impossible to Serialize Extension", E);
                    InstanceInUse.RaiseModuleError(ErrorCodes.UnsupportedOperation, "Some Extension were not saved correctly");
                }
                Owner.AppendChild(Extension);
            }
        }

        #endregion
        #region -- Module --
        /// <summary>
        /// Writes each item in the list's enumeration order, so sibling elements keep the in-memory
        /// order.
        /// </summary>
        private void SaveSymbolList(XmlNode Owner, SymbolList TheSymbolList)
        {
            foreach (SymbolsListItem Item in TheSymbolList)
            {
                this.SaveSymbolsListItem(Owner, Item);
            }
        }

        /// <summary>
        /// Anything that is not a SymbolsGroup is cast to Symbol, so the list is expected to hold
        /// only these two kinds.
        /// </summary>
        private void SaveSymbolsListItem(XmlNode Owner, SymbolsListItem TheItem)
        {
            if (TheItem is SymbolsGroup)
            {
                this.SaveSymbolsGroup(Owner, ((SymbolsGroup)TheItem));
            }
            else
            {
                this.SaveSymbol(Owner, ((Symbol)TheItem));
            }
        }

        /// <summary>
        /// Writes a SymbolGroup element with its attributes, comment, nested symbols and extension,
        /// in that order. The group is appended to its owner only after its whole subtree has been
        /// built.
        /// </summary>
        private void SaveSymbolsGroup(XmlNode Owner, SymbolsGroup TheGroup)
        {
            XmlNode XGroup = Owner.OwnerDocument.CreateElement("SymbolGroup");
            AddAttribute(XGroup, "ID", TheGroup.ID);
            AddAttribute(XGroup, "Name", TheGroup.Name);
            // Origin is left out when Undefined, which keeps the default out of the output.
            if (TheGroup.Origin != OriginType.Undefined)
            {
                AddAttribute(XGroup, "Origin", TheGroup.Origin.PrimaryName());
            }
            PublishMultiLanguageStringComment(XGroup, TheGroup.Comment);
            // Recursion happens here: nested groups and symbols become children of this group
            // element, not of the owner.
            this.SaveSymbolList(XGroup, TheGroup.Symbols);
            PublishItemExtension(XGroup, TheGroup, this);
            // End
            Owner.AppendChild(XGroup);
        }

        /// <summary>
        /// Writes one Symbol element. The body after the common attributes is wrapped in a try, so
        /// a failure at any step ends the remaining steps, the error is logged, and the element is
        /// still appended with whatever was written before the failure.
        /// </summary>
        private void SaveSymbol(XmlNode Owner, Symbol TheSymbol)
        {
            XmlNode xSymbol = Owner.OwnerDocument.CreateElement("Symbol");
            AddAttribute(xSymbol, "ID", TheSymbol.ID);
            AddAttribute(xSymbol, "Name", TheSymbol.Name);
            if (TheSymbol.Origin != OriginType.Undefined)
            {
                AddAttribute(xSymbol, "Origin", TheSymbol.Origin.PrimaryName());
            }
            try
            {
                // An Undefined kind has no name to publish, so it aborts this symbol through the
                // catch below.
                if (TheSymbol.DataTypeKind == DataTypeKind.Undefined)
                    throw new InvalidOperationException("Can't publish Symbol " + TheSymbol.ID + " with Invalid TypeKind");

                // Mandatory YES
                AddAttribute(xSymbol, "DataTypeKind", TheSymbol.DataTypeKind.PrimaryName());
               
                // Kinds ordered after String in the enum are treated as references to a complex
                // type, and AttachedType is dereferenced for its ID. A null attached type
                // therefore ends up in the catch.
                if (TheSymbol.DataTypeKind > DataTypeKind.String)
                {
                    AddAttribute(xSymbol, "ComplexDataTypeId", TheSymbol.AttachedType.ID);
                }
                // The user-visible type name is only considered when saving non-native content or
                // when not publishing as pure SUS.
                if ((this.SaveAsNonNativeContent) || (!this._PublishAsPureSUS))
                {
                    // Basic kinds always carry their name. Complex kinds carry it only when the
                    // symbol holds its own name, not one taken from the attached type.
                    if ((TheSymbol.DataTypeKind <= DataTypeKind.String) || (TheSymbol.AsLocalUserVisibleTypeName))
                    {
                        // Mandatory NO - Mandatory only if Module.SaveAsNonNativeContent or not(Module.PublishAsPureSUS)
                        // AND TheSymbol's type is not a ComplexDataType
                        // OR TheSymbol's usertype is not identical to its type's usertype
                        AddAttribute(xSymbol, "UserVisibleType", TheSymbol.UserVisibleTypeName);
                    }
                }
                // Mandatory NO - Only if TheSymbol.AttachedType.Access != TheSymbol.Access
                if (TheSymbol.DataTypeKind > DataTypeKind.String)
                {
                    // For complex kinds, access and unit are written only where they override the
                    // attached type. The unit is written when the != check against
                    // AttachedType.Unit is true.
                    if ((TheSymbol.AsLocalAccess))
                    {
                        AddAttribute(xSymbol, "Access", TheSymbol.Access.PrimaryName());
                    }
                    if (TheSymbol.Unit != TheSymbol.AttachedType.Unit)
                    {
                        PublishUnit(xSymbol, TheSymbol.Unit);
                    }
                }
                else
                {
                    // For basic kinds there is no type to inherit from, so any defined access is
                    // written. The unit is always offered, and PublishUnit skips a null unit.
                    if (TheSymbol.Access != AccessMode.Undefined)
                    {
                        AddAttribute(xSymbol, "Access", TheSymbol.Access.PrimaryName());
                    }
                    PublishUnit(xSymbol, TheSymbol.Unit);
                }
                // Mandatory YES
                AddAttribute(xSymbol, "Synchronous", TheSymbol.Synchronous.ToString().ToLower());
                // When either flag is set, the runtime hash code of the object is written as the
                // signature in place of any stored Signature. Without the flags, the stored
                // Signature is written only if present.
                if ((this.UseNativeSignature) || (this._PublishSignatureOverride))
                {
                    AddAttribute(xSymbol, "Signature", TheSymbol.GetHashCode().ToString());
                }
                else if (TheSymbol.Signature != null)
                {
                    AddAttribute(xSymbol, "Signature", TheSymbol.Signature.ToString());
                }
                // Mandatory NO
                PublishMultiLanguageStringComment(xSymbol, TheSymbol.Comment);
                // PublishSymbolAddress dereferences the address immediately, so the null check
                // must come before the call.
                if (TheSymbol.Address != null)
                {
                    PublishSymbolAddress(xSymbol, TheSymbol.Address);
                }
                if (TheSymbol.RangeDefinition != null)
                {
                    PublishRangeDefinition(xSymbol, TheSymbol.RangeDefinition);
                }
                // Bit definitions apply only to Bit and Byte kinds. For example, StartBit 3 and
                // Length 2 give a BitsManagement element with StartBitNumber="3" and
                // BitLength="2".
                if (((TheSymbol.DataTypeKind == DataTypeKind.Bit) || (TheSymbol.DataTypeKind == DataTypeKind.Byte)))
                {
                    PublishBitsManagement(xSymbol, TheSymbol.BitsDefinition);
                }
                if ((TheSymbol.DataTypeKind == DataTypeKind.StringPrintable) || (TheSymbol.DataTypeKind == DataTypeKind.StringCharacters))
                {
                    // Mandatory YES
                    PublishStringInfo(xSymbol, TheSymbol.StringLength);
                }
                // The rate and extension publishers return without writing anything when given
                // null, so no guard is needed here.
                PublishValueModificationRate(xSymbol, TheSymbol.ValueModificationRate);
                PublishItemExtension(xSymbol, TheSymbol, this);
                // Mandatory No
                if (TheSymbol.SubSymbols != null && TheSymbol.SubSymbols.Count > 0)
                {
                    // The SubSymbols container is appended before it is filled. This only happens
                    // when the list holds at least one entry, so a symbol with no sub-symbols has
                    // no empty container.
                    XmlNode NewSubSymbols = Owner.OwnerDocument.CreateElement("SubSymbols");
                    xSymbol.AppendChild(NewSubSymbols);
                    foreach (SubSymbol SSymbol in TheSymbol.SubSymbols)
                    {
                        this.SaveSubSymbol(NewSubSymbols, SSymbol);
                    }
                }
            }
            catch(Exception)
            {
                // The exception is not rethrown, so saving carries on with the next symbol. Only
                // the ID is logged.
                LogHelper.Error("Can't Write Symbol; ID=" + TheSymbol.ID);
            }
            // This runs whether or not the try succeeded, so a partly written symbol still appears
            // in the output.
            Owner.AppendChild(xSymbol);
        }

        /// <summary>
        /// Writes a SubSymbol element. Most parts are written only when the sub-symbol holds its
        /// own local value rather than one it inherits. Unlike SaveSymbol, nothing here is wrapped
        /// in a try, so exceptions go up to the caller.
        /// </summary>
        private void SaveSubSymbol(XmlNode Owner, SubSymbol TheSubSymbol)
        {

            XmlNode NewSubSymbol = Owner.OwnerDocument.CreateElement("SubSymbol");

            AddAttribute(NewSubSymbol, "ID", TheSubSymbol.ID);
            AddAttribute(NewSubSymbol, "Name", TheSubSymbol.Name);

            // Both branches write access only when it is local. The unit is written only for basic
            // kinds, and complex kinds never get a Unit element here.
            if (TheSubSymbol.DataTypeKind > DataTypeKind.String)
            {
                if ((TheSubSymbol.AsLocalAccess))
                {
                    AddAttribute(NewSubSymbol, "Access", TheSubSymbol.Access.PrimaryName());
                }
            }
            else
            {
                if ((TheSubSymbol.AsLocalAccess))
                {
                    AddAttribute(NewSubSymbol, "Access", TheSubSymbol.Access.PrimaryName());
                }
                PublishUnit(NewSubSymbol, TheSubSymbol.Unit);
            }

            // Comment and range definition are written only when flagged as local, so inherited
            // values are not repeated in the output.
            if (TheSubSymbol.AsLocalComment)
            {
                PublishMultiLanguageStringComment(NewSubSymbol, TheSubSymbol.Comment);
            }
            if (TheSubSymbol.Address != null)
            {
                PublishSymbolAddress(NewSubSymbol, TheSubSymbol.Address);
            }
            if (TheSubSymbol.AsLocalRangeDefinition)
            {
                PublishRangeDefinition(NewSubSymbol, TheSubSymbol.RangeDefinition);
            }

            if ((TheSubSymbol.DataTypeKind == DataTypeKind.StringPrintable) || (TheSubSymbol.DataTypeKind == DataTypeKind.StringCharacters))
            {
                // Mandatory YES
                PublishStringInfo(NewSubSymbol, TheSubSymbol.StringLength);
            }
            PublishValueModificationRate(NewSubSymbol, TheSubSymbol.ValueModificationRate);
            PublishItemExtension(NewSubSymbol, TheSubSymbol, this);

            // Any non-null list yields a SubSymbols element, so an empty list gives an empty
            // container, unlike SaveSymbol which needs a count above zero. Each child recurses to
            // any depth.
            if (TheSubSymbol.SubSymbols != null)
            {
                XmlNode NewSubSymbols = NewSubSymbol.OwnerDocument.CreateElement("SubSymbols");
                NewSubSymbol.AppendChild(NewSubSymbols);
                foreach (SubSymbol TheChildSubSymbol in TheSubSymbol.SubSymbols)
                {
                    this.SaveSubSymbol(NewSubSymbols, TheChildSubSymbol);
                }
            }
            // End
            Owner.AppendChild(NewSubSymbol);
        }
        #endregion
        #region -- Datatype --
        /// <summary>
        /// Saves each data type list item in enumeration order, sending groups and single types to
        /// their writers.
        /// </summary>
        private void SaveDataTypeList(XmlNode Owner, JaldeMex.SymbolSharing.DataTypeList TheList)
        {
            foreach (DataTypeListItem Item in TheList)
            {
                this.SaveDataTypeListItem(Owner, Item);
            }
        }

        /// <summary>
        /// Writes either a group or a single DataType element. For a single type, the kind-specific
        /// child element is written first, then the common attributes and the extension. Any item
        /// that is not a group is expected to be a DataTypeBase, since TheType is dereferenced
        /// right away.
        /// </summary>
        private void SaveDataTypeListItem(XmlNode Owner, DataTypeListItem TheItem)
        {
            if (TheItem is DataTypesGroup)
            {
                this.SaveDataTypeGroup(Owner, ((DataTypesGroup)TheItem));
            }
            else
            {
                XmlNode NewType = Owner.OwnerDocument.CreateElement("DataType");
                AddAttribute(NewType, "ID", TheItem.ID);
                AddAttribute(NewType, "Name", TheItem.Name);
                // Mandatory NO
                PublishMultiLanguageStringComment(NewType, TheItem.Comment);
                // Specific process
                DataTypeBase TheType = TheItem as DataTypeBase;
                AddAttribute(NewType, "DataTypeKind", TheType.Kind.PrimaryName()); // Always Mandatory
                // Each case adds one child element named after the kind. The specific writers may
                // throw on an invalid kind, and nothing here catches it.
                switch (TheType.Kind)
                {
                    case ComplexDataTypeKind.ArrayDatatype:
                        SaveArrayDataType(NewType, TheItem as ArrayDataType);
                        break;
                    case ComplexDataTypeKind.EnumerationDatatype:
                        SaveEnumerationDataType(NewType, TheItem as EnumerationDataType);
                        break;
                    case ComplexDataTypeKind.FunctionblockDatatype:
                        SaveFunctionBlockDataType(NewType, TheItem as FunctionBlockDataType);
                        break;
                    case ComplexDataTypeKind.NamedbasicDatatype:
                        SaveNamedBasicDataType(NewType, TheItem as NamedBasicDataType);
                        break;
                    case ComplexDataTypeKind.StructureDatatype:
                        SaveStructureDataType(NewType, TheItem as StructureDataType);
                        break;
                    default:
                        LogHelper.Error("Cannot determine TheType (" + TheItem.GetType() + ") for TheItem " + TheItem.ID);
                        // An unknown kind only logs and returns before the append, so the partly
                        // built DataType element is dropped and nothing for this item appears in
                        // the output.
                        return;
                }
                // When it make sens, common to all XTypes
                // Mandatory NO - Only if !=AccessMode.Undefined
                if (TheType.Access != AccessMode.Undefined)
                {
                    AddAttribute(NewType, "Access", TheType.Access.PrimaryName());
                }
                if (TheType.Origin != OriginType.Undefined)
                {
                    AddAttribute(NewType, "Origin", TheType.Origin.PrimaryName());
                }
                // A value of -1 marks no extern size, so the attribute is only written for other
                // values.
                if (TheType.ExternDataSize != -1)
                {
                    AddAttribute(NewType, "ExternDataSize", TheType.ExternDataSize.ToString());
                }
                // Same signature rule as symbols: with either flag set, the hash code of the
                // object replaces any stored Signature.
                if ((this.UseNativeSignature) || (this._PublishSignatureOverride))
                {
                    AddAttribute(NewType, "Signature", TheType.GetHashCode().ToString());
                }
                else if (TheType.Signature != null)
                {
                    AddAttribute(NewType, "Signature", TheType.Signature.ToString());
                }
                PublishItemExtension(NewType, TheType, this);
                // End
                Owner.AppendChild(NewType);
            }
        }

        /// <summary>
        /// Data type groups carry ID, Name and optional Origin but, unlike symbol groups, no
        /// comment. Child types are written before the extension.
        /// </summary>
        private void SaveDataTypeGroup(XmlNode Owner, DataTypesGroup TheGroup)
        {
            XmlNode XGroup = Owner.OwnerDocument.CreateElement("DataTypeGroup");
            AddAttribute(XGroup, "ID", TheGroup.ID);
            AddAttribute(XGroup, "Name", TheGroup.Name);
            // Mandatory NO - Only if !=OriginType.Undefined
            if (TheGroup.Origin != OriginType.Undefined)
            {
                AddAttribute(XGroup, "Origin", TheGroup.Origin.PrimaryName());
            }
            // Recursion point: nested groups and types become children of this group element.
            this.SaveDataTypeList(XGroup, TheGroup.DataTypes);
            PublishItemExtension(XGroup, TheGroup, this);
            // End
            Owner.AppendChild(XGroup);
        }

        /// <summary>
        /// Writes the ArrayDataType child of a DataType element. IsBlock and Synchronous are
        /// written before the kind is checked, but a throw leaves the element unappended, so they
        /// are lost with it.
        /// </summary>
        private void SaveArrayDataType(XmlNode Owner, ArrayDataType TheType)
        {
            // Begin
            XmlNode NewArray = Owner.OwnerDocument.CreateElement("ArrayDataType");
            // Mandatory YES 
            AddAttribute(NewArray, "IsBlock", TheType.IsBlockMode.ToString().ToLower());
            // Mandatory YES
            AddAttribute(NewArray, "Synchronous", TheType.Synchronous.ToString().ToLower());

            // The exception is not caught in SaveDataTypeListItem, so it goes on to whatever
            // started the save.
            if (TheType.DataTypeKind == DataTypeKind.Undefined)
                throw new InvalidOperationException("Can't publish ArrayDataType " + TheType.ID + " with Invalid TypeKind");

            // Mandatory YES
            AddAttribute(NewArray, "DataTypeKind", TheType.DataTypeKind.PrimaryName());
            // As with symbols, an element kind after String refers to a complex type by its ID.
            if (TheType.DataTypeKind > DataTypeKind.String)
            {
                AddAttribute(NewArray, "ComplexDataTypeId", TheType.AttachedType.ID);
            }
            // Mandatory YES
            AddAttribute(NewArray, "AutomaticNaming", TheType.AutomaticNaming.ToString().ToLower());
            // The array's own type name and its element type name are each written only when held
            // locally, and only in non-native or non-pure-SUS mode.
            if ((this.SaveAsNonNativeContent) || (!this._PublishAsPureSUS))
            {
                // Mandatory NO - Mandatory only if Module.SaveAsNonNativeContent or not(Module.PublishAsPureSUS)
                if ((TheType.AsLocalUserVisibleTypeName))
                {
                    AddAttribute(NewArray, "UserVisibleType", TheType.UserVisibleTypeName);
                }
                if ((TheType.AsLocalElementUserVisibleTypeName))
                {
                    AddAttribute(NewArray, "ElementUserVisibleType", TheType.ElementUserVisibleTypeName);
                }
            }
            // Mandatory NO
            PublishUnit(NewArray, TheType.Unit);
            // Mandatory NO
            if (((TheType.DataTypeKind == DataTypeKind.Bit) || (TheType.DataTypeKind == DataTypeKind.Byte)))
            {
                PublishBitsManagement(NewArray, TheType.BitsDefinition);
            }
            // Mandatory NO - Only if DataTypeKind == DataTypeKind.StringPrintable || DataTypeKind == DataTypeKind.StringCharacters
            if (TheType.DataTypeKind == DataTypeKind.StringPrintable || TheType.DataTypeKind == DataTypeKind.StringCharacters)
            {
                PublishStringInfo(NewArray, TheType.StringLength);
            }

            // Dimensions are appended after every other child, so they always come last inside
            // ArrayDataType.
            SaveArrayDimensions(NewArray, TheType.Dimensions);
            // End
            Owner.AppendChild(NewArray);
        }

        /// <summary>
        /// Writes one Dimension element per entry in list order. A dimension with Order 0, Size 10
        /// and StartIndex 1 gives those three numbers as decimal text beside its ID.
        /// </summary>
        public static void SaveArrayDimensions(XmlNode TheArrayDataTypeNode, ArrayDimensionList TheDimensionList)
        {
            foreach (ArrayDimension Dimension in TheDimensionList)
            {
                XmlNode NewDimensionNode = TheArrayDataTypeNode.OwnerDocument.CreateElement("Dimension");
                Module.AddAttribute(NewDimensionNode, "ID", Dimension.ID);
                // Mandatory YES
                Module.AddAttribute(NewDimensionNode, "Order", Dimension.Order.ToString());
                // Size carries no mandatory marker here, but like Order and StartIndex it is
                // always written.
                Module.AddAttribute(NewDimensionNode, "Size", Dimension.Size.ToString());
                // Mandatory YES  
                Module.AddAttribute(NewDimensionNode, "StartIndex", Dimension.StartIndex.ToString());
                // Mandatory NO 
                Module.PublishMultiLanguageStringComment(NewDimensionNode, Dimension.Comment);
                // End
                TheArrayDataTypeNode.AppendChild(NewDimensionNode);
            }
        }

        /// <summary>
        /// Writes the EnumerationDataType child, with the base kind first, then an optional size,
        /// bits and the values.
        /// </summary>
        private void SaveEnumerationDataType(XmlNode Owner, EnumerationDataType TheType)
        {
            // Begin
            XmlNode NewEnumeration = Owner.OwnerDocument.CreateElement("EnumerationDataType");
            // An Undefined base kind throws before anything is appended, which drops the whole
            // DataType element on the way up.
            if (TheType.BaseOfType == DataTypeKind.Undefined)
                throw new InvalidOperationException("Can't publish EnumerationDataType " + TheType.ID + " with Invalid BaseOfType");

            // Mandatory YES
            AddAttribute(NewEnumeration, "BaseOfType", TheType.BaseOfType.PrimaryName());
            // Size is written only when it differs from the bit size of the base kind. If
            // Utilities.BitSize gives 16 for the base and Size is 16, it is left out; a Size of 8
            // writes Size="8".
            if (TheType.Size != Utilities.BitSize(TheType.BaseOfType))
            {
                // Mandatory NO
                AddAttribute(NewEnumeration, "Size", TheType.Size.ToString());
            }
            // Bits management applies only when the base kind is Bit or Byte.
            // PublishBitsManagement skips a null definition.
            if (TheType.BaseOfType == DataTypeKind.Bit || TheType.BaseOfType == DataTypeKind.Byte)
            {
                PublishBitsManagement(NewEnumeration, TheType.BitsDefinition);
            }
            SaveEnumerationValues(NewEnumeration, TheType.Values);
            // End
            Owner.AppendChild(NewEnumeration);
        }
        /// <summary>
        /// Writes one ValueOfEnumeration element per entry in list order, with the name and the
        /// value as decimal text. The description becomes the element's comment.
        /// </summary>
        public static void SaveEnumerationValues(XmlNode Owner, EnumerationValueList TheListOfValues)
        {
            foreach (ValueOfEnumerationDataType TheValue in TheListOfValues)
            {
                XmlNode TheNewValue = Owner.OwnerDocument.CreateElement("ValueOfEnumeration");
                Module.AddAttribute(TheNewValue, "Name", TheValue.Name);
                // Mandatory YES  
                Module.AddAttribute(TheNewValue, "Value", TheValue.Value.ToString());
                // Mandatory NO
                Module.PublishMultiLanguageStringComment(TheNewValue, TheValue.Description);
                // End
                Owner.AppendChild(TheNewValue);
            }
        }
        #endregion
        #region -- Datatype Group Datatype Types --
        /// <summary>
        /// Writes one Field element for structure and function block types. InstanceInUse may be
        /// null, in which case mode flags are ignored and any local user-visible type name is
        /// written.
        /// </summary>
        public static void SaveField(XmlNode Owner, Field TheField, Module InstanceInUse)
        {
            //Begin
            XmlNode NewField = Owner.OwnerDocument.CreateElement("Field");
            Module.AddAttribute(NewField, "ID", TheField.ID);
            Module.AddAttribute(NewField, "Name", TheField.Name);
            // Unlike SaveSymbol, nothing here catches the exception, so it ends the save of the
            // enclosing type.
            if (TheField.DataTypeKind == DataTypeKind.Undefined)
            {
                throw new InvalidOperationException("Can't publish field " + TheField.ID + " with Invalid TypeKind");
            }
            // Mandatory YES
            Module.AddAttribute(NewField, "DataTypeKind", TheField.DataTypeKind.PrimaryName());

            // Complex field kinds name their attached type by ID, and a null attached type throws
            // here.
            if (TheField.DataTypeKind > DataTypeKind.String)
            {
                Module.AddAttribute(NewField, "ComplexDataTypeId", TheField.AttachedType.ID);
            }
            // With an instance, the same mode rule as symbols applies. Without one, the local type
            // name is always written.
            if (InstanceInUse != null)
            {
                if ((InstanceInUse.SaveAsNonNativeContent) || (!InstanceInUse._PublishAsPureSUS))
                {
                    if (TheField.AsLocalUserVisibleTypeName)
                    {
                        AddAttribute(NewField, "UserVisibleType", TheField.UserVisibleTypeName);
                        // Mandatory No
                    }
                }
            }
            else
            {
                if (TheField.AsLocalUserVisibleTypeName)
                {
                    AddAttribute(NewField, "UserVisibleType", TheField.UserVisibleTypeName);
                    // Mandatory No
                }
            }
            // Mandatory YES
            AddAttribute(NewField, "FieldOrder", TheField.FieldOrder.ToString());
            // Access is only written when defined, so Undefined keeps the attribute out.
            if (TheField.Access != AccessMode.Undefined)
            {
                AddAttribute(NewField, "Access", TheField.Access.PrimaryName());
                // Mandatory No (= false)
            }
            if (TheField.DataTypeKind == DataTypeKind.StringPrintable || TheField.DataTypeKind == DataTypeKind.StringCharacters)
            {
                PublishStringInfo(NewField, TheField.StringLength);
            }
            PublishMultiLanguageStringComment(NewField, TheField.Comment);
            // Range, address and unit are passed without null checks. PublishUnit skips null
            // itself, and PublishSymbolAddress dereferences its argument, so a field's address
            // must be set.
            PublishRangeDefinition(NewField, TheField.RangeDefinition);
            PublishSymbolAddress(NewField, TheField.Address);
            PublishUnit(NewField, TheField.Unit);
            if (TheField.DataTypeKind == DataTypeKind.Bit || TheField.DataTypeKind == DataTypeKind.Byte)
            {
                PublishBitsManagement(NewField, TheField.BitsDefinition);
            }
            // The instance passed in also receives any extension error report.
            PublishItemExtension(NewField, TheField, InstanceInUse);
            //End
            Owner.AppendChild(NewField);
        }

        /// <summary>
        /// Writes four container elements in a fixed order: InputFields, InOutFields, OutputFields,
        /// Parameters. Each is appended even when its list is empty.
        /// </summary>
        private void SaveFunctionBlockDataType(XmlNode Owner, FunctionBlockDataType TheType)
        {
            XmlNode XType = Owner.OwnerDocument.CreateElement("FunctionBlockDatatype");

            // Mandatory YES
            AddAttribute(XType, "Synchronous", TheType.Synchronous.ToString().ToLower());

            // XMemList is reused for each container. Each one is appended to XType before the
            // variable is pointed at the next new element.
            XmlNode XMemList = Owner.OwnerDocument.CreateElement("InputFields");
            foreach (Field TheVar in TheType.InputFields)
            {
                SaveField(XMemList, TheVar, this);
            }
            XType.AppendChild(XMemList);
            XMemList = Owner.OwnerDocument.CreateElement("InOutFields");
            foreach (Field TheVar in TheType.InOutFields)
            {
                SaveField(XMemList, TheVar, this);
            }
            XType.AppendChild(XMemList);
            XMemList = Owner.OwnerDocument.CreateElement("OutputFields");
            foreach (Field TheVar in TheType.OutputFields)
            {
                SaveField(XMemList, TheVar, this);
            }
            XType.AppendChild(XMemList);
            XMemList = Owner.OwnerDocument.CreateElement("Parameters");
            foreach (Field TheVar in TheType.Parameters)
            {
                SaveField(XMemList, TheVar, this);
            }

            XType.AppendChild(XMemList);
            // End
            Owner.AppendChild(XType);
        }

        /// <summary>
        /// Writes the NamedBasicDataType child. This method is static and uses no instance flags,
        /// so its output does not depend on the save mode.
        /// </summary>
        private static void SaveNamedBasicDataType(XmlNode Owner, NamedBasicDataType TheType)
        {
            // Begin
            XmlNode NewNamedBasicDataType = Owner.OwnerDocument.CreateElement("NamedBasicDataType");
            // An Undefined overridden kind throws and drops the enclosing DataType element.
            if (TheType.OverridenType == DataTypeKind.Undefined)
                throw new InvalidOperationException("Can't publish NamedBasicDataType " + TheType.ID + " with Invalid OverridenType");

            // Mandatory YES
            AddAttribute(NewNamedBasicDataType, "OveriddenDataType", TheType.OverridenType.PrimaryName());
            // Mandatory YES
            AddAttribute(NewNamedBasicDataType, "Synchronous", TheType.Synchronous.ToString().ToLower());
            if (TheType.OverridenType == DataTypeKind.StringPrintable || TheType.OverridenType == DataTypeKind.StringCharacters)
            {
                PublishStringInfo(NewNamedBasicDataType, TheType.StringLength);
            }

            // The name is only considered for basic overridden kinds and when it is not null or
            // empty.
            if (!string.IsNullOrEmpty(TheType.UserVisibleTypeName) && TheType.OverridenType <= DataTypeKind.String)
            {
                // The name is compared with the enum member's own name, so a user name that only
                // repeats the kind name is left out.
                if (TheType.UserVisibleTypeName != TheType.OverridenType.ToString())
                {
                    AddAttribute(NewNamedBasicDataType, "UserVisibleTypeName", TheType.UserVisibleTypeName);
                    //Mandatory NO (to be written only if UserVisbleTypeName != TheType.OveriddenType.ToString())
                }
            }

            PublishRangeDefinition(NewNamedBasicDataType, TheType.RangeDefinition);
            PublishUnit(NewNamedBasicDataType, TheType.Unit);
            if (TheType.OverridenType == DataTypeKind.Bit || TheType.OverridenType == DataTypeKind.Byte)
            {
                PublishBitsManagement(NewNamedBasicDataType, TheType.BitsDefinition);
            }
            // End
            Owner.AppendChild(NewNamedBasicDataType);
        }

        /// <summary>
        /// Writes the StructureDatatype child: block mode and synchronous flags as lowercase
        /// booleans, then one Field per entry in list order.
        /// </summary>
        private void SaveStructureDataType(XmlNode Owner, StructureDataType TheType)
        {
            // Begin
            XmlNode NewStruct = Owner.OwnerDocument.CreateElement("StructureDatatype");
            // Mandatory YES
            AddAttribute(NewStruct, "IsBlock", TheType.IsBlockMode.ToString().ToLower());
            // Mandatory YES
            AddAttribute(NewStruct, "Synchronous", TheType.Synchronous.ToString().ToLower());
            // Begin
            foreach (Field TheVar in TheType.Fields)
            {
                // The module is passed so each field follows the current save-mode flags.
                SaveField(NewStruct, TheVar, this);
            }
            // End
            Owner.AppendChild(NewStruct);
        }
        #endregion
        #region -- Secondary types --
        /// <summary>
        /// Returns the new BitsManagement element after appending it, or null when there is nothing
        /// to write, so callers can ignore the result.
        /// </summary>
        public static XmlNode PublishBitsManagement(XmlNode Owner, BitsManagement TheBitsManagement)
        {
            // Published only if not null
            if (TheBitsManagement == null)
            {
                return null; // no publish and return null
            }
            // Begin
            XmlNode XBits = Owner.OwnerDocument.CreateElement("BitsManagement");

            // Mandatory YES
            AddAttribute(XBits, "StartBitNumber", TheBitsManagement.StartBit.ToString());
            // Mandatory YES
            AddAttribute(XBits, "BitLength", TheBitsManagement.Length.ToString());

            // Both values are written as decimal text before the element is attached to its owner.
            Owner.AppendChild(XBits);
            return XBits;
        }

        /// <summary>
        /// Returns the appended ValueModificationRate element, or null for a null rate. TimeBase is
        /// written with its ToString form.
        /// </summary>
        public static XmlNode PublishValueModificationRate(XmlNode Owner, ValueModificationRate Rate)
        {
            // Published only if not null
            if (Rate == null)
            {
                return null; // no publish and return null
            }
            // Begin
            XmlNode XRate = Owner.OwnerDocument.CreateElement("ValueModificationRate");

            // Mandatory YES
            AddAttribute(XRate, "RateType", Rate.RateType.PrimaryName());
            // Mandatory YES
            AddAttribute(XRate, "TimeBase", Rate.TimeBase.ToString());
            // End
            Owner.AppendChild(XRate);
            return XRate;
        }

        /// <summary>
        /// A null unit writes nothing and returns nothing, so callers may pass inherited or missing
        /// units without checks.
        /// </summary>
        public static void PublishUnit(XmlNode Owner, Unit TheUnit)
        {

            // The unit's Value is written as given, and its scaling is written using ToString.
            if (TheUnit != null)
            {
                // Begin
                XmlNode XUnit = Owner.OwnerDocument.CreateElement("Unit");
                // Mandatory YES
                AddAttribute(XUnit, "Value", TheUnit.Value);
                // Mandatory YES
                AddAttribute(XUnit, "Scaling", TheUnit.UnitScaling.ToString());
                Owner.AppendChild(XUnit);
            }
        }

        /// <summary>
        /// Writes an Address element and returns it. The located type decides which parts appear: a
        /// network address for the networked variants, and an UnlocatedAddress child for the
        /// located variants.
        /// </summary>
        public static XmlNode PublishSymbolAddress(System.Xml.XmlNode Owner, SymbolAddress TheAddress)
        {
            // Begin
            XmlNode XAddress = Owner.OwnerDocument.CreateElement("Address");

            // Mandatory YES
            AddAttribute(XAddress, "LocatedType", TheAddress.LocatedType.PrimaryName());
            // LocatedAndNetworked matches both this test and the one below, so it gets both the
            // network address and the UnlocatedAddress child.
            if ((TheAddress.LocatedType == LocatingType.LocatedAndNetworked) || (TheAddress.LocatedType == LocatingType.NetworkedOnly))
            {
                // Mandatory YES without enumeration
                Module.AddAttribute(XAddress, "NetworkAddress", TheAddress.NetworkAddress);
            }
            // Mandatory NO default = False
            AddAttribute(XAddress, "IndirectAccessMode", TheAddress.Indirect.PrimaryName());

            // For located variants, UnlocatedAddress must be non-null, since its fields are read
            // without checks.
            if ((TheAddress.LocatedType == LocatingType.LocatedAndNetworked) || (TheAddress.LocatedType == LocatingType.LocatedOnly))
            {
                XmlNode UnlocatedAddress = XAddress.OwnerDocument.CreateElement("UnlocatedAddress");
                // Internal addressing writes Base and Offset, otherwise a Name. For example, Base
                // 2, Offset 10 and IndirectOffset 0 give Base="2" Offset="10" IndirectOffset="0".
                if (TheAddress.UnlocatedAddress.InternalAddressing)
                {
                    AddAttribute(UnlocatedAddress, "Base", TheAddress.UnlocatedAddress.Base.ToString());
                    AddAttribute(UnlocatedAddress, "Offset", TheAddress.UnlocatedAddress.Offset.ToString());
                }
                else
                {
                    AddAttribute(UnlocatedAddress, "Name", TheAddress.UnlocatedAddress.Name);
                }
                // IndirectOffset is written in both cases, after the Base/Offset or Name
                // attributes.
                AddAttribute(UnlocatedAddress, "IndirectOffset", TheAddress.UnlocatedAddress.IndirectOffset.ToString());
                // End
                XAddress.AppendChild(UnlocatedAddress);
            }
            // NetworkedOnly addresses are appended with attributes only and no child element.
            Owner.AppendChild(XAddress);
            return XAddress;
        }
        #endregion
        #endregion
    }
}
