/*
 * Reads data type definitions from a CSV symbol export and turns them into structure and array
 * types, either built from scratch (load) or reconciled with types that already exist (update). In
 * the file, a header row names a type, and the rows just after it that start with "S" describe its
 * fields or array elements. CollectSourceDataTypes finds these blocks and records each one in
 * _DataTypesToProcess with its start row, its row count and, for arrays, its bounds.
 * LoadSourceDataTypes or UpdateDataTypes then builds each entry once, using the InProgress and
 * Done flags. The rest of the module maps type names to kinds and sizes, and gives sub-symbols
 * network addresses by adding field offsets to the owner's address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.CsvBasicFormat;

namespace JaldeMex.SymbolSharing.ConceptCCN
{
    /// <summary>
    /// Concept-style CSV reader built on the basic CSV module; it overrides that module's data type
    /// collection, loading, update and address hooks.
    /// </summary>
    public class Module : CsvBasicFormat.Module
    {
        /// <summary>
        /// Module identification
        /// </summary>
        public Module()
            : base()
        {
        }

        #region Data types loading

        /// <summary>
        /// Walks every CSV row and handles each block of "S" rows once, marking them Disable so
        /// they are not read again as plain symbol rows; always returns true.
        /// </summary>
        protected override bool CollectSourceDataTypes(dynamic SourceContent)
        {
            CSVFile File = (CSVFile)SourceContent;
            _StopReadOnError = false;

            // The index is advanced inside each branch, so one pass can consume a whole block of
            // rows at once.
            for (int ElementIndex = 0; ElementIndex < File.ElementList.Count; )
            {
                // The row just above the first "S" row is taken as the type's header and supplies
                // the type name.
                if (File.ElementList[ElementIndex].Items[0] == "S") // Data type subs element ?
                {
                    // Retrieve data type name
                    string DataTypeName = File.ElementList[ElementIndex - 1].Items[(int)_ReadStrategy.GlobalTypeColumn];

                    // Possibly ignore data type loading if it has already been read
                    SourceDataTypeElement AlreadyReadDataTypeDescription;
                    // A type name seen before reuses the stored row count rather than being parsed
                    // again; the first registration of a name wins.
                    if (_DataTypesToProcess.TryGetValue(DataTypeName, out AlreadyReadDataTypeDescription))
                    {   // And skip data type subfields definition
                        // Disables at most NbLines - 1 following rows, which is the
                        // header-inclusive count less the header, and stops early at the first row
                        // that is not "S".
                        for (int l = 0; l < AlreadyReadDataTypeDescription.NbLines - 1; l++)
                        {
                            if (File.ElementList[ElementIndex + l].Items[0] != "S")
                            {
                                break;
                            }
                            File.ElementList[ElementIndex + l].Disable = true;
                        }
                        // Skips the full stored count even when fewer "S" rows were found. For
                        // example, with NbLines 4, it moves past three rows.
                        ElementIndex += AlreadyReadDataTypeDescription.NbLines - 1;
                    }
                    else
                    {
                        // Parsing returns the index of the first row after the block, which
                        // becomes the next row to examine.
                        ElementIndex = ParseDataTypeSubDefinition(File, ElementIndex);
                    }
                }
                else
                {
                    ElementIndex++;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one type block starting at its first "S" row and returns the index just past the
        /// block. A name that begins with '[' makes the whole type an array. Otherwise every "S"
        /// row becomes a structure field, and a field whose name holds '[' is an inline array that
        /// consumes its own element rows.
        /// </summary>
        private int ParseDataTypeSubDefinition(CSVFile TheFile, int StartDataTypeSubElementIndex)
        {
            int LastValidElement = StartDataTypeSubElementIndex;
            bool LineIsStillAStructureElement = true;
            bool AStructureHasBeenFound = false;
            bool IsDirectArrayDataType = false;
            int DataTypeDefIndex = StartDataTypeSubElementIndex - 1;
            string DataTypeName = TheFile.ElementList[DataTypeDefIndex].Items[(int)_ReadStrategy.GlobalTypeColumn];
            CsvElement ElementLine = TheFile.ElementList[LastValidElement];
            int SquareIndex = ElementLine.Items[(int)_ReadStrategy.NameColumn].IndexOf('[');
            // The bracket sits at position 0, so the row is an element line such as "[0]" rather
            // than a named field: the header type is itself an array.
            if (SquareIndex > -1 && SquareIndex == 0)
            {
                IsDirectArrayDataType = true;
                string ArrayTypeName = TheFile.ElementList[DataTypeDefIndex].Items[(int)_ReadStrategy.GlobalTypeColumn];
                LastValidElement = ParsePureArrayDataType(TheFile, StartDataTypeSubElementIndex, ArrayTypeName);
            }

            if (!IsDirectArrayDataType)
            {
                // Find all sub element of this data type
                do
                {
                    // The loop reads the current row, and a row not starting with "S" ends it; the
                    // row index is advanced by one, or past a whole inline array.
                    ElementLine = TheFile.ElementList[LastValidElement];
                    // Is still on a data type subs element ? 'S' at start of the line
                    LineIsStillAStructureElement = (ElementLine.Items[0] == "S");
                    if (LineIsStillAStructureElement)
                    {
                        // Line is resolved as a data type subs element
                        ElementLine.Disable = true;

                        // goal of data type overloaded tem of source csv file is to map back to first structure description ==> susbstitute or fil in field Other
                        ElementLine.Items[19] = DataTypeName;// Remember this line carry on a sub element of the data type

                        AStructureHasBeenFound = true;
                        //Need to handle that element may be a arry declaration (no internal fields declaration ==> just dimensions information ...
                        SquareIndex = ElementLine.Items[(int)_ReadStrategy.NameColumn].IndexOf('[');
                        // A bracketed field name starts an inline array. Its element rows are
                        // consumed, and the field's type column is rewritten to the generated
                        // array type name, so later loading finds that array type by name.
                        if (SquareIndex > -1) // We detected the presence of a array
                        {
                            string NewArrayTypeName;
                            // The field row keeps the structure name in column 19, set above. Its
                            // later element rows get the element type name there instead, so
                            // CollectPotentialStructureSettings sees one field per array.
                            LastValidElement = ParseOnlineArrayDataType(TheFile, LastValidElement, out NewArrayTypeName);
                            ElementLine.Items[(int)_ReadStrategy.GlobalTypeColumn] = NewArrayTypeName; // Substitute the original type by the new auto generated one
                        }
                        else
                        {
                            LastValidElement++;
                        }
                    }
                } while ((LastValidElement < TheFile.ElementList.Count) & LineIsStillAStructureElement);

                // Create an item in the list of data type to import
                if (AStructureHasBeenFound)
                {
                    SourceDataTypeElement NewDataType = new SourceDataTypeElement();
                    NewDataType.SourceLocation = DataTypeDefIndex;
                    NewDataType.ID = DataTypeName;
                    NewDataType.TypeName = DataTypeName;

                    // The count includes the header. For example, a header at row 10 with "S" rows
                    // 11 to 13 gives LastValidElement 14 and NbLines 4.
                    NewDataType.NbLines = LastValidElement - DataTypeDefIndex;
                    if (!_DataTypesToProcess.ContainsKey(NewDataType.ID))
                    {
                        this._DataTypesToProcess.Add(NewDataType.ID, NewDataType);
                    }
                }
            }
            return LastValidElement;
        }

        /// <summary>
        /// Records a type whose body is a list of element rows such as "[1]" to "[5]". The bounds
        /// come from the first and last consecutive bracketed "S" rows, and the element type comes
        /// from the first row.
        /// </summary>
        private int ParsePureArrayDataType(CSVFile TheFile, int StartDataTypeSubElementIndex, string ResolutionRootName)
        {
            int LastValidElement = StartDataTypeSubElementIndex;
            int InitialIndex = 0;
            int MaxIndex = 0;
            bool LineIsAValidSubElement = true;

            CsvElement ElementLine = TheFile.ElementList[LastValidElement];
            string ElementName = ElementLine.Items[(int)_ReadStrategy.NameColumn];
            string ElementTypeName = ElementLine.Items[(int)_ReadStrategy.GlobalTypeColumn];
            ElementLine.Disable = true;
            // The lower bound comes from the first element row. MaxIndex is taken from the last
            // matched row; with no further row it stays 0.
            InitialIndex = GetArrayIndexInSubTypeName(ElementName);
            LastValidElement++;
            // Find all sub element of this data type
            while ((LastValidElement < TheFile.ElementList.Count) & LineIsAValidSubElement)
            {
                ElementLine = TheFile.ElementList[LastValidElement];
                // Is still on a data type subs element ? 'S' at start of the line
                LineIsAValidSubElement = ElementLine.Items[0].Contains('S');
                if (LineIsAValidSubElement)
                {
                    ElementName = ElementLine.Items[(int)_ReadStrategy.NameColumn];
                    LineIsAValidSubElement = ElementName.Contains('[');// A sub element .. or something else
                    if (LineIsAValidSubElement)
                    {
                        MaxIndex = GetArrayIndexInSubTypeName(ElementName);
                        // Line is resolved as a data type subs element
                        ElementLine.Disable = true;
                        LastValidElement++;
                    }
                }
            }
            SourceDataTypeElement NewDataType = new SourceDataTypeElement();
            NewDataType.SourceLocation = StartDataTypeSubElementIndex;
            NewDataType.ID = ResolutionRootName;
            NewDataType.TypeName = ResolutionRootName;
            // NbLines includes the header line above the first element line.
            NewDataType.NbLines = LastValidElement - StartDataTypeSubElementIndex + 1;
            ArrayCreationInformation NewArrayCreationData = new ArrayCreationInformation();
            NewDataType.Data = NewArrayCreationData;
            NewArrayCreationData.InitialIndex = InitialIndex;
            NewArrayCreationData.MaxIndex = MaxIndex;
            NewArrayCreationData.TypeName = ElementTypeName;
            // A named array from the file, not a generated one; the update path refreshes its
            // bounds on an existing type.
            NewArrayCreationData.Generated = false;

            if (!_DataTypesToProcess.ContainsKey(NewDataType.ID))
            {
                _DataTypesToProcess.Add(NewDataType.ID, NewDataType);
            }

            return LastValidElement;
        }

        /// <summary>
        /// Handles an array declared inline as a structure field. It consumes the field row and the
        /// bracketed "S" rows after it, and registers an array type whose name is built from its
        /// bounds and element type. That name is returned through ResolutionRootName.
        /// </summary>
        private int ParseOnlineArrayDataType(CSVFile TheFile, int StartDataTypeSubElementIndex, out string ResolutionRootName)
        {
            int LastValidElement = StartDataTypeSubElementIndex;
            int InitialIndex = 0;
            int MaxIndex = 0;
            bool LineIsAValidSubElement = true;
            ResolutionRootName = "";

            CsvElement ElementLine = TheFile.ElementList[LastValidElement];

            string ElementName = ElementLine.Items[(int)_ReadStrategy.NameColumn];
            string ElementTypeName = ElementLine.Items[(int)_ReadStrategy.GlobalTypeColumn];
            ElementLine.Disable = true;
            InitialIndex = GetArrayIndexInSubTypeName(ElementName);

            LastValidElement++;
            // Find all sub element of this data type
            while ((LastValidElement < TheFile.ElementList.Count) & LineIsAValidSubElement)
            {
                ElementLine = TheFile.ElementList[LastValidElement];
                // Is still on a data type subs element ? 'S' at start of the line
                LineIsAValidSubElement = ElementLine.Items[0].Contains('S');
                if (LineIsAValidSubElement)
                {
                    ElementName = ElementLine.Items[(int)_ReadStrategy.NameColumn];
                    LineIsAValidSubElement = ElementName.Contains('[');// A sub element .. or something else
                    if (LineIsAValidSubElement)
                    {
                        MaxIndex = GetArrayIndexInSubTypeName(ElementName);
                        // Line is resolved as a data type subs element
                        ElementLine.Disable = true;
                        // Tags element rows with the element type, not the structure name, so
                        // structure field collection skips them.
                        ElementLine.Items[19] = ElementTypeName;

                        LastValidElement++;
                    }
                }
            }
            SourceDataTypeElement NewDataType = new SourceDataTypeElement();
            NewDataType.SourceLocation = StartDataTypeSubElementIndex;
            // For example, rows "Values[0]" to "Values[9]" of type INT give "ARRAY_0__9_OF_INT".
            // Equal bounds and element type always give the same name, so such arrays are shared.
            ResolutionRootName = "ARRAY_" + InitialIndex + "__" + MaxIndex + "_OF_" + ElementTypeName;
            NewDataType.ID = ResolutionRootName;
            NewDataType.TypeName = ResolutionRootName;
            // Unlike the structure and pure array counts, this count has no header row; it is just
            // the field row plus its element rows.
            NewDataType.NbLines = LastValidElement - StartDataTypeSubElementIndex;
            ArrayCreationInformation NewArrayCreationData = new ArrayCreationInformation();
            NewDataType.Data = NewArrayCreationData;
            NewArrayCreationData.InitialIndex = InitialIndex;
            NewArrayCreationData.MaxIndex = MaxIndex;
            NewArrayCreationData.TypeName = ElementTypeName;
            NewArrayCreationData.Generated = true;

            if (!_DataTypesToProcess.ContainsKey(NewDataType.ID))
            {
                _DataTypesToProcess.Add(NewDataType.ID, NewDataType);
            }

            return LastValidElement;
        }

        /// <summary>
        /// Parses the number between the first '[' and the ']' after it: "Tab[3]" gives 3, and
        /// "Tab[x]" gives -1. It expects a '[' followed later by a ']'.
        /// </summary>
        private int GetArrayIndexInSubTypeName(string ElementName)
        {
            int Index = 0;
            int SquareIndex = ElementName.IndexOf('[');
            string TempName = ElementName.Substring(SquareIndex + 1);
            SquareIndex = TempName.IndexOf(']');
            if (!int.TryParse(TempName.Substring(0, SquareIndex), out Index))
            {
                Index = -1;
            }
            return Index;
        }

        /// <summary>
        /// Builds every collected entry, and the result is true only if each build returned true.
        /// </summary>
        protected override bool LoadSourceDataTypes(dynamic SourceContent)
        {
            bool Result = true;
            CSVFile File = SourceContent as CSVFile;

            // Iterates over a copy of the values, not over the map itself.
            List<SourceDataTypeElement> ToBrowse = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);
            foreach (SourceDataTypeElement DataTypeItem in ToBrowse)
            {
                Result &= this.LoadSourceADataType(File, DataTypeItem);
            }
            ToBrowse.Clear();
            return Result;
        }

        /// <summary>
        /// Skips entries already built or being built. Entries with array creation data become
        /// arrays; all others become structures.
        /// </summary>
        protected bool LoadSourceADataType(CSVFile SourceContent, SourceDataTypeElement DataTypeToLoad)
        {
            bool Result = true;
            if (!DataTypeToLoad.InProgress && !DataTypeToLoad.Done)
            {
                if (DataTypeToLoad.Data != null)
                {
                    Result &= LoadAnArrayDataType(SourceContent, DataTypeToLoad);
                }
                else
                {
                    Result &= LoadAStructure(SourceContent, DataTypeToLoad);
                }
            }
            return Result;
        }

        /// <summary>
        /// Builds a new structure from the rows after the header. Each field gets an internal
        /// offset equal to the sum of the sizes of the fields before it, and the total becomes the
        /// structure's size.
        /// </summary>
        private bool LoadAStructure(CSVFile SourceContent, SourceDataTypeElement DataTypeToLoad)
        {
            DataTypeToLoad.InProgress = true;
            string TypeName = DataTypeToLoad.ID;

            // Build a structure for our structure :
            StructureDataType NewStructure = new StructureDataType(_AssociatedLink, null, null, TypeName);

            DataTypeBase CorrespondingComplexDataType;
            uint Offset = 0;
            // Starts at 1 to skip the header row that SourceLocation points to.
            for (int ElementIndex = 1; ElementIndex < DataTypeToLoad.NbLines; ElementIndex++)
            {
                int AbsoluteElementLineIndex = DataTypeToLoad.SourceLocation + ElementIndex;
                CsvElement FieldLine = SourceContent.ElementList[AbsoluteElementLineIndex];

                // Create the new field :
                string FieldName = FieldLine.Items[(int)_ReadStrategy.NameColumn];

                Field NewField = new Field(NewStructure.Fields);
                string TypeUserString = FieldLine.Items[(int)_ReadStrategy.GlobalTypeColumn];
                uint FieldSize = 0;
                DataTypeKind FieldTypeKind = this.ConvertSourceTypeKindToInternalTypeKind(
                                                     TypeUserString, out CorrespondingComplexDataType);
                // A kind of 0 leaves the field with only its name and offset, and adds nothing to
                // the running offset.
                if (FieldTypeKind != 0) // Undefined type
                {
                    switch (FieldTypeKind)
                    {
                        case DataTypeKind.dt_String:
                            NewField.DataTypeKind = FieldTypeKind;
                            if (_TypeKindMap.StringLengthInType)
                            {
                                NewField.StringLength = this.GetStringLengthFromDataType(TypeUserString);
                            }
                            else
                            {
                                NewField.StringLength = Convert.ToInt32(_TypeKindMap[DataTypeKind.dt_DerivedFromString].DefaultValue);
                            }
                            NewField.UserVisibleTypeName = TypeUserString;
                            FieldSize = this.GetExternDataSizeForType(NewField.DataTypeKind, (uint)NewField.StringLength);
                            break;
                        case DataTypeKind.dt_Array:
                            int SquareIndex = FieldName.IndexOf('[');
                            // The array field keeps the name before the bracket: "Values[0]"
                            // becomes "Values".
                            FieldName = FieldName.Substring(0, SquareIndex);
                            if (CorrespondingComplexDataType == null)//Array defined within internal type
                            {
                                // With no array type found by name, an array is built from a
                                // "TYPE[lo..hi]" style type string.
                                NewField.AttachedType = this.GetAutogeneratedArray(TypeUserString);
                            }
                            else
                            {
                                NewField.AttachedType = CorrespondingComplexDataType;
                            }
                            // The field takes the whole array's size. The skip that follows steps
                            // over the remaining element rows; for example, size 10 skips 9 rows,
                            // and the loop's own increment passes the last one.
                            FieldSize = (uint)NewField.AttachedType.ExternDataSize;
                            // Since the array has already been defined, skip over all the attached sub elements
                            ElementIndex += ((ArrayDataType)NewField.AttachedType).Dimensions[0].Size - 1;
                            break;
                        case DataTypeKind.dt_Structure:
                            NewField.AttachedType = CorrespondingComplexDataType;
                            FieldSize = (uint)NewField.AttachedType.ExternDataSize;
                            // Since the structure has already been defined, skip over all the attached sub elements
                            ElementIndex += ((StructureDataType)CorrespondingComplexDataType).Fields.Count - 1;
                            break;
                        default: // In all other cases :
                            NewField.DataTypeKind = FieldTypeKind;
                            NewField.UserVisibleTypeName = TypeUserString;
                            FieldSize = this.GetExternDataSizeForType(NewField.DataTypeKind, (uint)NewField.StringLength);
                            break;
                    }
                }

                NewField.Name = FieldName;
                NewField.Address.LocatedType = LocatingType.LocatedUnlocatedAddress;
                NewField.Address.UnlocatedAddress.InternalAddressing = true;
                // For example, fields BOOL, INT and DINT get offsets 0, 1 and 3, and the structure
                // size becomes 7.
                NewField.Address.UnlocatedAddress.Offset = Offset;
                Offset += FieldSize;
            }

            NewStructure.ExternDataSize = (int)Offset;
            DataTypeToLoad.CreatedType = NewStructure;
            DataTypeToLoad.Done = true;
            DataTypeToLoad.InProgress = false;

            return true;
        }

        /// <summary>
        /// Builds an array type from the stored bounds and element type name. The element size
        /// times the element count gives the array's external size.
        /// </summary>
        private bool LoadAnArrayDataType(CSVFile SourceContent, SourceDataTypeElement DataTypeToLoad)
        {
            DataTypeToLoad.InProgress = true;
            ArrayCreationInformation ArrayCreationData = DataTypeToLoad.Data as ArrayCreationInformation;
            ArrayDataType NewArray = new ArrayDataType(_AssociatedLink, null, null, DataTypeToLoad.TypeName);

            DataTypeBase CorrespondingComplexDataType;
            DataTypeKind ElementTypeKind = ConvertSourceTypeKindToInternalTypeKind(ArrayCreationData.TypeName, out CorrespondingComplexDataType);
            int ExternDataSizeForElement = 0;
            // Element kinds at or above dt_DataTypeBlock take the known element type and its size.
            // With no known element type, the element size stays 0.
            if (ElementTypeKind < DataTypeKind.dt_DataTypeBlock)
            {
                NewArray.DataTypeKind = ElementTypeKind;
                NewArray.ElementUserVisibleTypeName = ArrayCreationData.TypeName;

                ExternDataSizeForElement = (int)this.GetExternDataSizeForType(ElementTypeKind, 0);
            }
            else if (CorrespondingComplexDataType != null)
            {
                NewArray.AttachedType = CorrespondingComplexDataType;
                ExternDataSizeForElement = CorrespondingComplexDataType.ExternDataSize;
            }

            if (ArrayCreationData.Generated)
            {
                NewArray.Origin = OriginType.otSourceElement;
            }

            // For example, InitialIndex 0 and MaxIndex 9 give a start of 0 and 10 elements. The
            // constructor attaches the dimension to NewArray, which the next line relies on when
            // it reads Dimensions[0].
            ArrayDimension ArrayRange = new ArrayDimension(NewArray, ArrayCreationData.InitialIndex, ArrayCreationData.MaxIndex - ArrayCreationData.InitialIndex + 1);
            // With INT elements of size 2 and 10 elements, the size is 20.
            NewArray.ExternDataSize = ExternDataSizeForElement * NewArray.Dimensions[0].Size;

            DataTypeToLoad.Done = true;
            DataTypeToLoad.InProgress = false;

            return true;
        }

        /// <summary>
        /// Update pass: reconciles each entry that is not yet Done with any existing type of the
        /// same ID.
        /// </summary>
        protected override bool UpdateDataTypes(dynamic SourceContent)
        {
            bool Result = true;

            List<SourceDataTypeElement> ToBrowse = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);
            foreach (SourceDataTypeElement Item in ToBrowse)
            {
                // Entries already marked Done, for example built through another entry, are left
                // as they are.
                if (Item.Done == false)
                {
                    Result &= this.UpdateADataType(SourceContent, Item);
                }
            }
            ToBrowse.Clear(); ToBrowse = null;

            return Result;
        }

        /// <summary>
        /// Same dispatch as LoadSourceADataType, routed to the update builders.
        /// </summary>
        protected bool UpdateADataType(CSVFile SourceContent, SourceDataTypeElement DataTypeToUpdate)
        {
            bool Result = true;

            if (!DataTypeToUpdate.InProgress && !DataTypeToUpdate.Done)
            {
                if (DataTypeToUpdate.Data != null)
                {
                    Result &= UpdateAnArrayDataType(DataTypeToUpdate, SourceContent);
                }
                else
                {
                    Result &= UpdateAStructure(DataTypeToUpdate, SourceContent);
                }
            }
            return Result;
        }

        /// <summary>
        /// Reconciles an array entry with an existing type of the same ID. Generated arrays are
        /// linked as they stand. Named arrays are converted to array kind if needed, and their
        /// element type, bounds and size are rewritten. Missing types are built as in load mode.
        /// </summary>
        private bool UpdateAnArrayDataType(SourceDataTypeElement DataTypeToUpdate, CSVFile InSource)
        {
            ArrayDataType TargetedArrayType = null;
            bool UpdateInformationValue = false;
            DataTypeToUpdate.InProgress = true;
            ArrayCreationInformation ArrayCreationData = DataTypeToUpdate.Data as ArrayCreationInformation;

            ExistingDataType ExistingArrayTypeItem;
            // When no type has this ID, ExistingArrayTypeItem is left null and drives the branches
            // below.
            _ExistingDataTypes.TryGetValue(DataTypeToUpdate.ID, out ExistingArrayTypeItem);

            // If it is an "auto-generated" array
            if (ArrayCreationData.Generated)
            {
                // A generated name already encodes the bounds and element type, so an existing
                // type with that name is reused without refreshing it.
                if (ExistingArrayTypeItem != null)
                {	// Just create a connection between the data type and the existing one
                    DataTypeToUpdate.CreatedType = ExistingArrayTypeItem.TheDataType;
                    ExistingArrayTypeItem.HasBeenUpdated = true;
                }
                else // A new array to create ... Same as in loading mode ...
                {
                    LoadAnArrayDataType(InSource, DataTypeToUpdate);
                }
            }
            else // Standard array type definition
            {
                if (ExistingArrayTypeItem != null)
                {
                    // An existing type of another kind is replaced by an array-kind type, which is
                    // stored back into the existing entry.
                    if (ExistingArrayTypeItem.TheDataType.Kind == ComplexDataTypeKind.kck_SimpleArray)
                    {
                        TargetedArrayType = ExistingArrayTypeItem.TheDataType as ArrayDataType;
                    }
                    else
                    {	// Change the data type kind
                        TargetedArrayType = ExistingArrayTypeItem.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.kck_SimpleArray) as ArrayDataType;
                        ExistingArrayTypeItem.TheDataType = TargetedArrayType;
                    }

                    UpdateInformationValue = true;
                    ExistingArrayTypeItem.HasBeenUpdated = true;
                }
                else // Create a new array 
                {
                    LoadAnArrayDataType(InSource, DataTypeToUpdate);
                }
            }
            if (UpdateInformationValue)
            {
                DataTypeBase CorrespondingComplexDataType;
                DataTypeKind ElementTypeKind = ConvertSourceTypeKindToInternalTypeKind(ArrayCreationData.TypeName, out CorrespondingComplexDataType);

                int ExternDataSizeForElement = 0;
                if (ElementTypeKind < DataTypeKind.dt_DataTypeBlock)
                {
                    TargetedArrayType.DataTypeKind = ElementTypeKind;
                    TargetedArrayType.ElementUserVisibleTypeName = ArrayCreationData.TypeName;

                    ExternDataSizeForElement = (int)this.GetExternDataSizeForType(ElementTypeKind, 0);
                }
                else if (CorrespondingComplexDataType != null)
                {
                    TargetedArrayType.AttachedType = CorrespondingComplexDataType;
                    ExternDataSizeForElement = CorrespondingComplexDataType.ExternDataSize;
                }
                // A refreshed named array is marked as user-defined, whereas generated arrays
                // built in load mode get otSourceElement.
                TargetedArrayType.Origin = OriginType.otUser;

                TargetedArrayType.Dimensions[0].StartIndex = ArrayCreationData.InitialIndex;
                // For example, bounds 1 to 5 give 5 elements.
                TargetedArrayType.Dimensions[0].Size = ArrayCreationData.MaxIndex - ArrayCreationData.InitialIndex + 1;
                TargetedArrayType.ExternDataSize = ExternDataSizeForElement * TargetedArrayType.Dimensions[0].Size;
            }

            DataTypeToUpdate.Done = true;
            DataTypeToUpdate.InProgress = false;
            return true;
        }

        /// <summary>
        /// Lists the field rows of a structure block in file order. Only rows whose column 19 holds
        /// this type's name are taken, so inline array element rows are left out. Array field names
        /// lose their bracket suffix.
        /// </summary>
        private ReadStructure CollectPotentialStructureSettings(
            SourceDataTypeElement DataTypeToLoad, CSVFile InSource, string WithStructureName)
        {
            ReadStructure Result = new ReadStructure();
            // SourceLocation is the header line. The scan ends at SourceLocation + NbLines - 1
            // inclusive, the last line of the definition.
            int DataTypeLine = DataTypeToLoad.SourceLocation + 1;// Skip title line
            int EndOfStructureFields = DataTypeToLoad.SourceLocation + DataTypeToLoad.NbLines;
            while (DataTypeLine < EndOfStructureFields)
            {
                CsvElement ElementLine = InSource.ElementList[DataTypeLine];
                if (ElementLine.Items[19] == DataTypeToLoad.TypeName)
                {   // import this line into the structure ...
                    // internal field name with or without the optional array indexing [xx]
                    SourceFieldDescription ClauseLineData = new SourceFieldDescription();

                    string FieldName = ElementLine.Items[(int)_ReadStrategy.NameColumn];
                    int SquareIndex = FieldName.IndexOf('[');
                    // A bracket at position 0 is not stripped; only names with text before '[' are
                    // shortened.
                    if (SquareIndex > 0)
                    {
                        FieldName = FieldName.Substring(0, SquareIndex);
                    }
                    ClauseLineData.FieldName = FieldName;

                    string FieldType = ElementLine.Items[(int)_ReadStrategy.GlobalTypeColumn];
                    ClauseLineData.OriginalTypeName = FieldType;

                    Result.Add(ClauseLineData);
                }
                DataTypeLine++;
            }

            return Result;
        }

        /// <summary>
        /// Reconciles a structure entry with an existing type of the same ID. An existing type not
        /// yet updated has its field list rebuilt from the file: stale fields are removed, fields
        /// are reordered, and missing ones are created. A missing type is built as in load mode.
        /// </summary>
        private bool UpdateAStructure(SourceDataTypeElement DataTypeToUpdate, CSVFile InSource)
        {
            bool Result = true;
            StructureDataType ResultingType = null;
            ExistingDataType ExistingStructureType;
            Boolean NeededExamination = false;

            DataTypeToUpdate.InProgress = true;

            // Is there any existing data type which may match this structure ?
            if (_ExistingDataTypes.TryGetValue(DataTypeToUpdate.ID, out ExistingStructureType))
            {
                // Only an existing type not already updated by an earlier entry is examined.
                NeededExamination = !ExistingStructureType.HasBeenUpdated;
                if (ExistingStructureType.TheDataType.Kind == ComplexDataTypeKind.kck_Structure)
                {
                    ResultingType = ExistingStructureType.TheDataType as StructureDataType;
                }
                else
                {	// Create a new one based on the existing one
                    ResultingType = ExistingStructureType.TheDataType.ReplaceThisTypeByNewKind(
                        ComplexDataTypeKind.kck_Structure) as StructureDataType;
                    ExistingStructureType.TheDataType = ResultingType;
                }
            }
            else	// A new structure ... simple creation here ...
            {
                // LoadAStructure marks the entry done; NeededExamination stays false, so nothing
                // below rebuilds it.
                this.LoadAStructure(InSource, DataTypeToUpdate);
            }

            if (NeededExamination)
            {
                string SymbolTypeName = DataTypeToUpdate.ID;
                ReadStructure ReadStructureItem = CollectPotentialStructureSettings(DataTypeToUpdate, InSource, SymbolTypeName);

                // Based on the description received
                FieldSettingList TypeFieldsList = new FieldSettingList();

                uint Offset = 0;
                foreach (SourceFieldDescription ReadStructureItemField in ReadStructureItem)
                {
                    FieldSetting NewField = new FieldSetting();
                    NewField.FutureFieldInfo = ReadStructureItemField;
                    NewField.ID = ReadStructureItemField.FieldName;
                    // Despite its name, this counter is the field's position (0, 1, 2 and so on),
                    // not a byte offset.
                    NewField.Order = Offset;
                    Offset++;
                    // Matching is by field name, so a renamed field counts as one removed field
                    // plus one new field.
                    NewField.ExistingField = ResultingType.Fields.FindFieldByName(NewField.ID);
                    TypeFieldsList.Add(NewField);
                }

                // First remove existing fields which are no more any related items
                ArrayList ToBurnList = new ArrayList();

                // Stale fields are collected first and removed in a second loop, so the Fields
                // collection is not changed while it is enumerated.
                foreach (Field ExistingFieldBloc in ResultingType.Fields)
                {
                    if (!TypeFieldsList.AFieldExistWithID(ExistingFieldBloc.Name))
                    {
                        ToBurnList.Add(ExistingFieldBloc);
                    }
                }

                foreach (Field ToBurnListItem in ToBurnList)
                {
                    ResultingType.Fields.Remove(ToBurnListItem);
                }

                // Sort the list and check if order information may be handled
                if (TypeFieldsList.SortAndCheck() == false)
                {
                    // When SortAndCheck fails, all fields are cleared and the method returns false
                    // at once, with the entry marked done and no longer in progress.
                    ResultingType.Fields.Clear();
                    DataTypeToUpdate.InProgress = false;
                    DataTypeToUpdate.Done = true;
                    return false;
                }

                // Amend existing fields and create new fields as required
                foreach (FieldSetting AFieldSettingItem in TypeFieldsList)
                {
                    Field FieldToManage = AFieldSettingItem.ExistingField;
                    string FieldName = AFieldSettingItem.ID;

                    // A new field gets its position and a fresh ID built from the structure ID
                    // with "_F" appended.
                    if (null == FieldToManage)
                    {
                        //new field to create
                        FieldToManage = new Field(ResultingType.Fields, AFieldSettingItem.Order,
                            Field.GetUnusedID(_AssociatedLink, ((DataTypeListItem)ResultingType).ID + "_F"), FieldName);
                    }
                    else
                    {
                        FieldToManage.FieldOrder = AFieldSettingItem.Order;
                    }
                    // Create new sub type if needed or refresh information on the existing one ...
                    DataTypeBase CorrespondingComplexDataType;
                    DataTypeKind FieldTypeKind = ConvertSourceTypeKindToInternalTypeKind(
                                                    AFieldSettingItem.FutureFieldInfo.OriginalTypeName,
                                                    out CorrespondingComplexDataType);
                    // A kind of 0 leaves the field with only its name and order.
                    if (FieldTypeKind != 0) // Undefined type
                    {
                        switch (FieldTypeKind)
                        {
                            case DataTypeKind.dt_String:
                                FieldToManage.DataTypeKind = FieldTypeKind;
                                if (_TypeKindMap.StringLengthInType)
                                {
                                    FieldToManage.StringLength = this.GetStringLengthFromDataType(AFieldSettingItem.FutureFieldInfo.OriginalTypeName);
                                }
                                else
                                {
                                    FieldToManage.StringLength = Convert.ToInt32(_TypeKindMap[DataTypeKind.dt_DerivedFromString].DefaultValue);
                                }
                                FieldToManage.UserVisibleTypeName = AFieldSettingItem.FutureFieldInfo.OriginalTypeName;
                                break;
                            case DataTypeKind.dt_Array:
                                // Array and structure fields take whatever type the name lookup
                                // found.
                                FieldToManage.AttachedType = CorrespondingComplexDataType;
                                break;
                            case DataTypeKind.dt_Structure:
                                FieldToManage.AttachedType = CorrespondingComplexDataType;
                                break;
                            default: // In all other cases :
                                FieldToManage.DataTypeKind = FieldTypeKind;
                                FieldToManage.UserVisibleTypeName = AFieldSettingItem.FutureFieldInfo.OriginalTypeName;
                                break;
                        }
                    }
                }
                DataTypeToUpdate.CreatedType = ResultingType;
            }

            // Marking the existing type updated stops any later entry with the same ID from
            // examining it again.
            if (ExistingStructureType != null)
            {
                ExistingStructureType.HasBeenUpdated = true;
            }
            DataTypeToUpdate.InProgress = false;
            DataTypeToUpdate.Done = true;
            return Result;
        }

        #endregion

        #region Address loading

        #endregion

        #region Mappings and informations extraction

        /// <summary>
        /// Returns the number between the parentheses of a type such as "STRING(n)". The substring
        /// covers every digit between the parentheses; a letter just before ')', such as the c of
        /// "TEXT(16c)", is left out.
        /// </summary>
        protected override int GetStringLengthFromDataType(string TypeName)
        {
            int ParenthesisStart = TypeName.IndexOf('(');
            int ParenthesisEnd = TypeName.IndexOf(')');
            // For example, in "TEXT(16c)" the ')' is at 8 and the 'c' at 7 is not a digit, so the
            // end moves to 7 and Substring(5, 2) gives "16". Only one non-digit is dropped.
            if (!char.IsDigit(TypeName[ParenthesisEnd - 1]))
                ParenthesisEnd--;
            return Convert.ToInt32(TypeName.Substring(ParenthesisStart + 1, ParenthesisEnd - ParenthesisStart - 1));
        }

        /// <summary>
        /// Returns an array type for a string of the form "ELEM[lo..hi]", reusing an existing array
        /// of that name when there is one. Otherwise it builds a new array with the parsed element
        /// type and bounds.
        /// </summary>
        protected override DataTypeBase GetAutogeneratedArray(string ForTypeName)
        {
            ArrayDataType TheType;
            // The lookup uses the IEC-compatible form of the name, while a new type is created
            // with the raw string.
            string UsedForComparison = Utilities.MakeItemNameIECCompatibleName(ForTypeName);
            DataTypeBase TheOrigin = _ListOfDataTypes.GetLocalDataTypeByName(UsedForComparison);
            TheType = TheOrigin as ArrayDataType;
            // A data type with this name exist but isn't an array data type
            if ((TheOrigin != null) && (TheType == null))
            { // Modify the name so that data type name is unique
                // The suffix goes after the ']', so parsing the element type and bounds below
                // still works on the longer name.
                ForTypeName += "Array_Gen"; // This name hasn't been already used since it is not existing as a data type name
            }

            if (TheType != null)
            {
                return TheType; // Data type already exist in the stanadard data type groupe and is array kind
            }

            TheType = new ArrayDataType(_AssociatedLink, null, null, ForTypeName);
            TheType.Origin = OriginType.otSourceElement;

            int SquareIndex = ForTypeName.IndexOf('[');
            string ElementTypeString = ForTypeName.Substring(0, SquareIndex);

            DataTypeBase CorrespondingAttachedDataType;
            DataTypeKind ElementTypeKind = this.ConvertSourceTypeKindToInternalTypeKind(
                ElementTypeString, out CorrespondingAttachedDataType);
            // This test includes dt_DataTypeBlock itself, so an unknown element type is kept as a
            // simple kind with its raw name.
            if (ElementTypeKind <= DataTypeKind.dt_DataTypeBlock)
            {
                TheType.DataTypeKind = ElementTypeKind;
                TheType.ElementUserVisibleTypeName = ElementTypeString;
            }
            else
            {
                TheType.AttachedType = CorrespondingAttachedDataType;
            }

            // get the lower index and upper index ...
            string NumberString = ForTypeName.Substring(SquareIndex + 1);
            // For example, "INT[0..9]" gives NumberString "0..9]", and the first '.' is at 1, so
            // the lower bound is 0. Skipping two characters leaves "9]", so the upper bound is 9
            // and the size is 10.
            SquareIndex = NumberString.IndexOf('.');
            Int16 lowerIndex = Convert.ToInt16(NumberString.Substring(0, SquareIndex));
            NumberString = NumberString.Substring(SquareIndex + 2);
            Int16 upperIndex = Convert.ToInt16(NumberString.Substring(0, NumberString.IndexOf(']')));

            // The constructor attaches the dimension to TheType, so the returned object is not
            // kept.
            new ArrayDimension(TheType, lowerIndex, upperIndex - lowerIndex + 1);

            return TheType;
        }

        // Try to convert to internal type string like BOOL, BYTE, INT into 
        // internal values for DataTypeKind like dt_Bool, dt_Byte, dt_Integer
        protected override DataTypeKind ConvertSourceTypeKindToInternalTypeKind(
            string TypeName, out DataTypeBase CorrespondingComplexDataType)
        {
            DataTypeKind Result = 0;
            CorrespondingComplexDataType = null;

            // Any name with a parenthesis, such as "STRING(32)", is treated as a derived string
            // without looking at the rest of the name.
            if (TypeName.Contains('('))
            {
                return DataTypeKind.dt_DerivedFromString;
            }

            switch (TypeName)
            {
                case "BOOL":
                    Result = DataTypeKind.dt_Bool;
                    break;
                case "WORD":
                    Result = DataTypeKind.dt_Word;
                    break;
                case "DWORD":
                    Result = DataTypeKind.dt_DoubleWord;
                    break;
                case "INT":
                    Result = DataTypeKind.dt_Integer;
                    break;
                // UINT shares the word kind with WORD.
                case "UINT":
                    Result = DataTypeKind.dt_Word;
                    break;
                case "SINT":
                    Result = DataTypeKind.dt_ShortInt;
                    break;
                case "BYTE":
                    Result = DataTypeKind.dt_Byte;
                    break;
                case "DINT":
                    Result = DataTypeKind.dt_DoubleInt;
                    break;
                case "TIME":
                    Result = DataTypeKind.dt_Time;
                    break;
                case "REAL":
                    Result = DataTypeKind.dt_Float;
                    break;
                // Other names are looked up among the already defined data types. When one is
                // found, its complex kind is mapped and the type is returned through
                // CorrespondingComplexDataType. Otherwise the result is dt_DataTypeBlock with a
                // null type.
                default:	// try to see if this data type pre-exist within the ecs file
                    DataTypeBase CreatedDataType = _AssociatedLink.DataTypes.GetByName(TypeName) as DataTypeBase;
                    if (CreatedDataType != null)
                    {
                        Result = DataTypeBase.ConvertAsDataTypeKind(CreatedDataType.Kind);
                        CorrespondingComplexDataType = CreatedDataType;
                    }
                    else
                    {
                        Result = DataTypeKind.dt_DataTypeBlock;
                    }
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Chooses the access mode from the first character of the address: blank gives IO, '4'
        /// gives registers, and any other character gives outputs.
        /// </summary>
        protected override AccessMode GetAccessModeFromAddress(string WithAddress)
        {
            if (String.IsNullOrWhiteSpace(WithAddress))	// No address available
            {
                return AccessMode.amIO;	// Unsure ?
            }
            if (WithAddress[0] == '4')
            {
                return AccessMode.amRegisters;
            }
            else
            {
                return AccessMode.amOutputs;
            }
        }

        /// <summary>
        /// After a symbol is completed, its address is passed down to all its sub-symbols; this
        /// always returns true.
        /// </summary>
        protected override bool AfterSymbolInformationCompletion(
            CsvElement TheCurrentElement, Symbol TheSymbol)
        {
            if (TheSymbol.ManageSubElements)
            {   // Copy the symbol network address onto sub elements (and generate an adapted one for fields)
                AssignSymbolSubElementsAddresses(TheSymbol.SubSymbols, TheSymbol);
            }
            return true;
        }

        /// <summary>
        /// Gives each sub-symbol a network address taken from its owner. The method goes depth
        /// first, so nested fields add their own offsets to an address that already includes their
        /// parent's offset.
        /// </summary>
        protected virtual void AssignSymbolSubElementsAddresses(SubSymbolList TheSubSymbolList, SymbolBase Owner)
        {
            foreach (SubSymbol SymbolIter in TheSubSymbolList)
            {
                SymbolIter.Address.LocatedType = LocatingType.LocatedNetworkAddress;
                if (SymbolIter is ArraySubSymbol) // Array element
                {
                    // All elements of an array share the owner's address unchanged.
                    SymbolIter.Address.NetworkAddress = Owner.Address.NetworkAddress;
                }
                else // Data type field
                {
                    // For example, owner "400100" and field offset 3 give "400103", and a nested
                    // field at offset 2 under it gets "400105".
                    SymbolIter.Address.NetworkAddress = this.CalculateQuantumAddress(Owner.Address.NetworkAddress,
                        (SymbolIter as FieldSubSymbol).AttachedToField.Address.UnlocatedAddress.Offset);
                }
                // And call recursively for sub elements sub levels
                if (SymbolIter.ManageSubElements)
                {
                    this.AssignSymbolSubElementsAddresses(SymbolIter.SubSymbols, SymbolIter);
                }
            }
        }

        /// <summary>
        /// Adds an offset to a numeric address string and keeps its digit count and any leading
        /// '1', '3' or '4' prefix. For example, "400100" plus 3 gives "400103", and "200" plus 5
        /// gives "205". An empty base comes back unchanged.
        /// </summary>
        private string CalculateQuantumAddress(string BaseAddress, uint Offset)
        {
            string Result = BaseAddress;
            uint IntegerPart;
            bool HasPrefix = false;
            int BaseLength = BaseAddress.Length;
            if (BaseLength > 0)
            {
                char TestChar = BaseAddress[0];
                switch (TestChar)
                {
                    case '1':
                    case '3':
                    case '4':
                        HasPrefix = true;
                        break;
                }
                if (HasPrefix)
                {
                    Result = BaseAddress.Substring(1);
                }
                // When parsing fails, Result keeps whatever it held: the base address, or the base
                // address less its prefix character.
                if (UInt32.TryParse(Result, out IntegerPart))
                {
                    IntegerPart += Offset;
                    Result = IntegerPart.ToString();
                    // Crossing 99999 adds a digit. For example, "499999" plus 5 gives 100004,
                    // padded to "0100004" and returned as "4100004".
                    if (IntegerPart > 99999)
                    {
                        BaseLength++;
                    }
                    while (Result.Length < BaseLength)
                    {
                        Result = "0" + Result;
                    }
                    // Reformat original string
                    if (HasPrefix)
                    {
                        // After padding to the full base length, the first character is replaced
                        // by the original prefix, so the total length is kept.
                        TestChar = BaseAddress[0];
                        Result = TestChar.ToString() + Result.Substring(1);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns the external size of a simple kind, using StringLength only for derived strings.
        /// </summary>
        private uint GetExternDataSizeForType(DataTypeKind ForDataTypeKind, uint StringLength)
        {
            uint Result = 0;
            // The first 24 data type kinds correspond to "simple" usable date type within the system ..
            // Other corresponds to complex data type
            switch (ForDataTypeKind)
            {
                case DataTypeKind.dt_Bool:
                    Result = 1;
                    break;
                case DataTypeKind.dt_Tbit:
                case DataTypeKind.dt_Timer:
                    Result = 2;
                    break;
                case DataTypeKind.dt_BoolArray:
                    Result = 1;
                    break;
                case DataTypeKind.dt_ShortInt:
                case DataTypeKind.dt_Byte:
                    Result = 1;
                    break;
                case DataTypeKind.dt_Integer:
                case DataTypeKind.dt_Word:
                    Result = 2;
                    break;
                case DataTypeKind.dt_DoubleInt:
                case DataTypeKind.dt_DoubleWord:
                    Result = 4;
                    break;
                case DataTypeKind.dt_LongLong:
                case DataTypeKind.dt_LongWord:
                    Result = 8;
                    break;
                case DataTypeKind.dt_Pointer:
                    Result = 2;
                    break;
                case DataTypeKind.dt_Float:
                    Result = 4;
                    break;
                case DataTypeKind.dt_LongFloat:
                    Result = 8;
                    break;
                case DataTypeKind.dt_DerivedFromString:
                    // A derived string takes half of its length. For a length of 10, the size is
                    // 5. It is the engine's String kind (the one that keeps a length), as dt_String
                    // is; the only strings this module makes are derived strings.
                    Result = StringLength / 2;
                    break;
                case DataTypeKind.dt_Unicode:
                    Result = 2;
                    break;
                case DataTypeKind.dt_Word0_63:
                    Result = 2;
                    break;	// NOT SAFE notion for real type just an idea for the time
                case DataTypeKind.dt_Date:
                    Result = 2;
                    break;
                // Unlisted kinds, including complex types and dt_DataTypeBlock, give 0, so they
                // add nothing to a running offset.
                default:
                    break;
            }

            return Result;
        }

        #endregion


        #region Reorganization management
        /// <summary>
        /// Searches the known data types for a structure whose fields match the read description
        /// position by position, by name and kind, and also by attached type name for complex
        /// kinds; it returns the first match.
        /// </summary>
        internal StructureDataType FindMatchingStructure(ReadStructure TheReadStructure)
        {
            foreach (DataTypeListItem InitialItem in _ListOfDataTypes)
            {
                StructureDataType Stc = InitialItem as StructureDataType;
                // Only structures with the same field count are compared, so extra or missing
                // fields rule a structure out.
                if (Stc != null && Stc.Fields.Count == TheReadStructure.Count)
                {
                    int FieldIndex = 0;
                    bool DoesMatch = true;
                    foreach (Field ComparedField in Stc.Fields)
                    {
                        SourceFieldDescription Desc = TheReadStructure[FieldIndex];
                        if (ComparedField.Name != Desc.FieldName)
                        {
                            DoesMatch = false;
                            break;
                        }
                        DataTypeBase CorrespondingComplexDataType; // Not used here but used in Update mode
                        DataTypeKind FieldTypeKind = this.ConvertSourceTypeKindToInternalTypeKind(Desc.FieldTypeName, out CorrespondingComplexDataType);
                        if (ComparedField.DataTypeKind != FieldTypeKind)
                        {
                            DoesMatch = false;
                            break;
                        }
                        // For kinds above dt_DataTypeBlock, the attached type's name must also
                        // equal the read type name.
                        if ((ComparedField.DataTypeKind > DataTypeKind.dt_DataTypeBlock) &&
                            (ComparedField.AttachedType.Name != Desc.FieldTypeName))
                        {
                            DoesMatch = false;
                            break;
                        }
                        FieldIndex++;
                    }
                    if (DoesMatch == true)
                    {
                        return Stc;
                    }
                }
            }
            // The result is null when no structure matches, or when the list holds no structures.
            return null;	// No similar structure found so far ...
        }

        #endregion
    }
}
