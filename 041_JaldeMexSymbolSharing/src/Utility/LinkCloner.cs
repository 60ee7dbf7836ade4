using System;
using System.Linq;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// Copies link content item by item, keeping each item's ID. IDs are looked up through each
    /// link's IdGenerator.
    /// </summary>
    public static class LinkCloner
    {
        /// <summary>
        /// Clone a SourceLink into a given DestinationLink
        /// First link content will be removed from the destination link (Namespaces included)
        /// Possible methode to make a clone of a link into a new link:
        /// Create a new link:
        /// ISymbolsLink ALinkCopy = ALink.CreateCustomLinkSym("Custom", "a_clone_copy");
        /// LinkCloner.Clone(ALink, ALinkCopy);
        /// </summary>
        /// <param name="SourceLink"></param>
        /// <param name="DestinationLink"></param>
        public static void Clone(ISymbolsLink SourceLink, ISymbolsLink DestinationLink)
        {
            if (SourceLink == null)
            {
                throw new ArgumentNullException("SourceLink");
            }

            if (DestinationLink == null)
            {
                throw new ArgumentNullException("DestinationLink");
            }

            // ReadOnly is checked before clearing, so a read-only destination is left untouched.
            if (DestinationLink.ReadOnly == true)
            {
                throw new CloneOperationException ("Clone destination link is Readonly");
            }


            // Destination content is removed before any copy. Nothing in this method restores it,
            // so a later exception leaves the destination holding only what was copied so far.
            DestinationLink.DataTypes.Clear();
            DestinationLink.Symbols.Clear();

            //Create all data type group
            InternalSymbolsLink TheSource = SourceLink as InternalSymbolsLink;
            InternalSymbolsLink TheCloneTo = DestinationLink as InternalSymbolsLink;
            
            // Both Clone and Merge use this order: data type groups, data types, symbol groups,
            // then symbols. Groups are thus created before the items they hold, and data types
            // before symbols.
            DataTypesGroup[] DataTypeGroups = TheSource.IdGenerator.GetAllDataTypesGroups();
            foreach (DataTypesGroup ADataTypeGroup in DataTypeGroups)
            {
                //Is this Group ID unique in destination ?
                if (TheCloneTo.IdGenerator.DataTypesGroupIDExist(ADataTypeGroup.ID) == false)
                {
                    // Yes => we can clone it.
                    ADataTypeGroup.InternalSimpleCloneTo(TheCloneTo);
                }
                else
                {
                    //No, There is a duplication in Group ID.
                    throw new CloneOperationException("DataType Group sounds duplicated while Link Clone: " + ADataTypeGroup.ID);
                }
            }

            //Create all data types

            DataTypeBase[] DataTypes = TheSource.IdGenerator.GetAllDataTypes();
            // Unlike groups and symbols, a data type whose ID already exists in the destination is
            // skipped without raising.
            foreach (DataTypeBase ADataType in DataTypes)
            {
                //Is this type ID unique in destination ?
                if (TheCloneTo.IdGenerator.DataTypeIDExist(ADataType.ID) == false)
                {
                    // Yes => we can clone it.
                    ADataType.InternalSimpleCloneTo(TheCloneTo);
                }
            }

            //Create all symbols groups
            SymbolsGroup[] SymbolGroups = (SourceLink as InternalSymbolsLink).IdGenerator.GetAllSymbolsGroups();
            foreach (SymbolsGroup ASymbolGroup in SymbolGroups)
            {
                //Is this Group ID unique in destination ?
                if (TheCloneTo.IdGenerator.SymbolsGroupIDExist(ASymbolGroup.ID) == false)
                {
                    // Yes => we can clone it.
                    ASymbolGroup.InternalSimpleCloneTo(TheCloneTo);
                }
                else
                {
                    //No, There is a duplication in Group ID.
                    throw new CloneOperationException("Symbols Group sounds duplicated while Link Clone: " + ASymbolGroup.ID);
                }
            }

            //Create all symbols

            Symbol[] Symbols = TheSource.IdGenerator.GetAllSymbols();
            // A symbol ID already present aborts the clone. Items copied before it stay in the
            // destination.
            foreach (Symbol ASymbol in Symbols)
            {
                //Is this symbol ID unique in destination ?
                if (TheCloneTo.IdGenerator.SymbolIDExist(ASymbol.ID) == false)
                {
                    // Yes => we can clone it.
                    ASymbol.InternalSimpleCloneTo(TheCloneTo);
                }
                else
                {
                    //No, There is a duplication in Symbol ID.
                    throw new CloneOperationException("Symbols sounds duplicated while Link Clone: " + ASymbol.ID);
                }
            }

            //---Done !
             
        }

        /// <summary>
        /// Merge a SourceLink into a given DestinationLink. Content of destination link won't be erase be added by the SourceLink.
        /// If ID already exist in Destination Link nothing will made on the each conflicting ID element
        /// </summary>
        /// <param name="SourceLink"></param>
        /// <param name="DestinationLink"></param>
        public static void Merge(ISymbolsLink SourceLink, ISymbolsLink DestinationLink)
        {
            if (SourceLink == null)
            {
                throw new ArgumentNullException("SourceLink");
            }

            if (DestinationLink == null)
            {
                throw new ArgumentNullException("DestinationLink");
            }

            if (DestinationLink.ReadOnly == true)
            {
                throw new CloneOperationException("Clone destination link is Readonly");
            }

            //Create all data type group
            InternalSymbolsLink TheSource = SourceLink as InternalSymbolsLink;
            InternalSymbolsLink TheCloneTo = DestinationLink as InternalSymbolsLink;

            // Merge never clears and never raises on an ID conflict. The destination item with
            // that ID is kept and the source item is dropped, for every item kind.
            DataTypesGroup[] DataTypeGroups = TheSource.IdGenerator.GetAllDataTypesGroups();
            foreach (DataTypesGroup ADataTypeGroup in DataTypeGroups)
            {
                //Is this Group ID unique in destination ?
                if (TheCloneTo.IdGenerator.DataTypesGroupIDExist(ADataTypeGroup.ID) == false)
                {
                    // Yes => we can clone it.
                    ADataTypeGroup.InternalSimpleCloneTo(TheCloneTo);
                }
            }

            //Create all data types

            DataTypeBase[] DataTypes = TheSource.IdGenerator.GetAllDataTypes();
            foreach (DataTypeBase ADataType in DataTypes)
            {
                //Is this type ID unique in destination ?
                if (TheCloneTo.IdGenerator.DataTypeIDExist(ADataType.ID) == false)
                {
                    // Yes => we can clone it.
                    ADataType.InternalSimpleCloneTo(TheCloneTo);
                }
            }

            //Create all symbols groups
            SymbolsGroup[] SymbolGroups = (SourceLink as InternalSymbolsLink).IdGenerator.GetAllSymbolsGroups();
            foreach (SymbolsGroup ASymbolGroup in SymbolGroups)
            {
                //Is this Group ID unique in destination ?
                if (TheCloneTo.IdGenerator.SymbolsGroupIDExist(ASymbolGroup.ID) == false)
                {
                    // Yes => we can clone it.
                    ASymbolGroup.InternalSimpleCloneTo(TheCloneTo);
                }
            }

            //Create all symbols

            Symbol[] Symbols = TheSource.IdGenerator.GetAllSymbols();
            foreach (Symbol ASymbol in Symbols)
            {
                //Is this symbol ID unique in destination ?
                if (TheCloneTo.IdGenerator.SymbolIDExist(ASymbol.ID) == false)
                {
                    // Yes => we can clone it.
                    ASymbol.InternalSimpleCloneTo(TheCloneTo);
                }
            }

            //---Done !

        }

        /// <summary>
        /// Clone all link properties except Ressources and namespaces into a given DestinationLink
        /// </summary>
        /// <param name="SourceLink"></param>
        /// <param name="DestinationLink"></param>
        public static void CloneLinkProperties(ISymbolsLink SourceLink, ISymbolsLink DestinationLink)
        {
            if (SourceLink == null)
            {
                throw new ArgumentNullException("SourceLink");
            }

            if (DestinationLink == null)
            {
                throw new ArgumentNullException("DestinationLink");
            }

            if (DestinationLink.ReadOnly == true)
            {
                throw new CloneOperationException("Clone destination link is Readonly");
            }

            //Copy link properties

            DestinationLink.Name = SourceLink.Name;
            // Only these scalar properties, the comment and the specific properties are copied.
            // Resources and namespaces stay as they are in the destination.
            DestinationLink.Manufacturer = SourceLink.Manufacturer;
            DestinationLink.SymbolsLinkSourceApplicativeStatus = SourceLink.SymbolsLinkSourceApplicativeStatus;
            DestinationLink.EngineeringTool = SourceLink.EngineeringTool;

            // The comment is copied into the destination's own Comment object rather than by
            // reassigning the reference. The two links therefore do not share one instance.
            DestinationLink.Comment.CloneFrom(SourceLink.Comment);
            
            DestinationLink.ApplicativeVersion = SourceLink.ApplicativeVersion;
            DestinationLink.ApplicativeID = SourceLink.ApplicativeID;

            // Specific properties go through their serial text form, so the destination gets its
            // own values. Anything ToSerial does not write is not copied.
            string TexSpecificLinkProperties = SourceLink.SpecificLinkProperties.ToSerial();
            DestinationLink.SpecificLinkProperties.FromSerial(TexSpecificLinkProperties);
        }
    }
}
