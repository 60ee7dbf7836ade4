using System;
using System.Linq;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// Static helpers that create a named copy of one item in a destination link. Each copy is
    /// named ItemNamePrefix followed by the source name. For example, prefix "Cp_" with source
    /// "Motor" gives "Cp_Motor".
    /// </summary>
    public class DataCopy
    {
        /// <summary>
        /// Copy a specific IItemCommonProperties descendant and returns the new Copy.
        /// </summary>
        /// <param name="SourceItem">Source Item that will be copied from with properties and sub items</param>
        /// <param name="DestinationLink">Destination Link where to create the copy. It is mandatory to assign the source item to a specific link before.</param>
        /// <param name="ToGroup">Destination group where to create the copy. If null = this copy will be located in the root of the DestinationLink. ToGroup must belongs to DestinationLink and be of the type of the SourceItem</param>
        /// <param name="ItemNamePrefix">Destination Item Name prefix. Must not be null.</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some element of the Copy by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some element of the Copy by new Structure addressing definition. Could be null</param>
        /// <returns>The new copy</returns>
        public static IItemCommonProperties CopyAsNewFrom
            (
            IItemCommonProperties SourceItem, 
            ISymbolsLink DestinationLink, 
            IItemCommonProperties ToGroup, 
            string ItemNamePrefix,
            DataTypeCopyResolver UsingDataTypeCopyResolver, 
            AddressCopyResolver UsingAddressCopyResolver
            )
        {
            // Dispatch uses the full runtime type name, so only these exact classes are handled. A
            // subclass of one of them, or a class moved to another namespace, falls to the default
            // branch. A null SourceItem throws NullReferenceException here, before the typed
            // methods can check it.
            switch (SourceItem.GetType().ToString())
            {
                case "JaldeMex.SymbolSharing.Symbol":
                    return CopySymbolAsNewFrom(
                        SourceItem as Symbol,
                        DestinationLink,
                        ToGroup,
                        ItemNamePrefix,
                        UsingDataTypeCopyResolver,
                        UsingAddressCopyResolver
                        );
                case "JaldeMex.SymbolSharing.SymbolsGroup":
                    return CopySymbolsGroupAsNewFrom(
                        SourceItem as SymbolsGroup,
                        DestinationLink,
                        ToGroup,
                        ItemNamePrefix,
                        UsingDataTypeCopyResolver,
                        UsingAddressCopyResolver
                        );
                case "JaldeMex.SymbolSharing.DataTypesGroup":
                    return CopyDataTypesGroupNewFrom(
                        SourceItem as DataTypesGroup,
                        DestinationLink,
                        ToGroup,
                        ItemNamePrefix,
                        UsingDataTypeCopyResolver,
                        UsingAddressCopyResolver
                        );
                // All five data type classes share one path. CopyDataTypeAsNewFrom then picks the
                // concrete class from Kind, not from this name.
                case "JaldeMex.SymbolSharing.StructureDataType":
                case "JaldeMex.SymbolSharing.FunctionBlockDataType":
                case "JaldeMex.SymbolSharing.ArrayDataType":
                case "JaldeMex.SymbolSharing.EnumerationDataType":
                case "JaldeMex.SymbolSharing.NamedBasicDataType":
                    return CopyDataTypeAsNewFrom(
                        SourceItem as DataTypeBase,
                        DestinationLink,
                        ToGroup,
                        ItemNamePrefix,
                        UsingDataTypeCopyResolver,
                        UsingAddressCopyResolver
                        );
                // Any other IItemCommonProperties descendant is rejected rather than copied.
                default:
                    throw new NotImplementedException("Implementation in progress in V2.0");
            }        
        }

        /// <summary>
        /// Copy all properties of the given SourceItem into the given ToItem. 
        /// Both must have been anchored to a link. They must have the same type.
        /// SourceItem could be null = this will make destination items default value
        /// </summary>
        /// <param name="SourceItem">Could be null, could be of the type of the ToItem</param>
        /// <param name="ToItem">Could not be null</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some of the properties element by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some of the properties element by new Structure addressing definition. Could be null</param>
        /// <returns></returns>
        public static bool CopyPropertiesFrom
            (
            IItemCommonProperties SourceItem, 
            IItemCommonProperties ToItem,
            DataTypeCopyResolver UsingDataTypeCopyResolver, 
            AddressCopyResolver UsingAddressCopyResolver
            )
        {
            throw new NotImplementedException("Implementation in progress in V2.0");
        }


        /// <summary>
        /// Copy a specific Symbol and returns the new copy.
        /// </summary>
        /// <param name="SourceSymbol">Source Item that will be copied from with properties. Must not be null.</param>
        /// <param name="DestinationLink">Destination Link where to create the copy. Must not be null</param>
        /// <param name="ToGroup">Destination group where to create the copy. If null = this copy will be located in the root of the DestinationLink. ToGroup must be of type SymbolsGroup</param>
        /// <param name="ItemNamePrefix">Destination Item Name prefix. Must not be null.</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some element of the Copy by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some element of the Copy by new Structure addressing definition. Could be null</param>
        /// <returns>The new copy</returns>
        public static Symbol CopySymbolAsNewFrom
            (
            Symbol SourceSymbol,
            ISymbolsLink DestinationLink,
            IItemCommonProperties ToGroup,
            string ItemNamePrefix,
            DataTypeCopyResolver UsingDataTypeCopyResolver,
            AddressCopyResolver UsingAddressCopyResolver
            )
        {
            Symbol result = null;

            if (SourceSymbol == null)
            {
                throw new ArgumentNullException("Source Symbol is null");

            }

            if (DestinationLink == null)
            {
                throw new ArgumentNullException("DestinationLink is null");

            }

            // A null ToGroup places the copy at the link root. A non-null group must be a
            // SymbolsGroup of this same link. These checks run before anything is created, so a
            // bad group adds nothing to the link.
            if (ToGroup != null)
            {
                if (!(ToGroup is SymbolsGroup))
                {
                    throw new InvalidOperationException("ToGroup must be of type SymbolsGroup");
                }
                // Interface operands compare by reference, so a distinct link object describing
                // the same link fails this check.
                if (ToGroup.AttachedToLink != DestinationLink)
                {
                    throw new InvalidOperationException("ToGroup do not belongs to DestinationLink");

                }
            }

            try
            {

                // The item is created empty under its prefixed name and then filled, because
                // CopyPropertiesFrom is called on the new instance. If the property copy throws,
                // the exception propagates and no copy is returned.
                result = new Symbol(DestinationLink, ToGroup as SymbolsGroup, "", ItemNamePrefix + SourceSymbol.Name);
                result.CopyPropertiesFrom(SourceSymbol, UsingDataTypeCopyResolver, UsingAddressCopyResolver);

            }
            catch (Exception op)
            {
                throw op;
            }

            return result;
        }


        /// <summary>
        /// Copy a specific DataType and returns the new copy.
        /// </summary>
        /// <param name="SourceDataType">Source Item that will be copied from with properties. Must not be null.</param>
        /// <param name="DestinationLink">Destination Link where to create the copy. Must not be null</param>
        /// <param name="ToGroup">Destination group where to create the copy. If null = this copy will be located in the root of the DestinationLink. ToGroup must be of type DataTypesGroup</param>
        /// <param name="ItemNamePrefix">Destination Item Name prefix. Must not be null.</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some element of the Copy by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some element of the Copy by new Structure addressing definition. Could be null</param>
        /// <returns>The new copy</returns>
        public static DataTypeBase CopyDataTypeAsNewFrom
            (
            DataTypeBase SourceDataType, 
            ISymbolsLink DestinationLink,
            IItemCommonProperties ToGroup,
            string ItemNamePrefix,
            DataTypeCopyResolver UsingDataTypeCopyResolver,
            AddressCopyResolver UsingAddressCopyResolver
            )
        {
            if(SourceDataType == null)
            {
                throw new ArgumentNullException     ("Source DataType is null");

            }

            if (DestinationLink == null)
            {
                throw new ArgumentNullException ("DestinationLink is null");

            }

            if (ToGroup != null)
            {
                // Data types go only under a DataTypesGroup of the same link, so symbol and data
                // type trees stay apart.
                if (!(ToGroup is DataTypesGroup))
                {
                    throw new InvalidOperationException("ToGroup must be of type DataTypesGroup");
                }
                if (ToGroup.AttachedToLink != DestinationLink)
                {
                    throw new InvalidOperationException("ToGroup do not belongs to DestinationLink");

                }
            }


            // The result is dynamic, so the single CopyPropertiesFrom call below binds at run time
            // to whichever concrete class the switch built. This relies on Microsoft.CSharp.
            dynamic result = null;

            try
            {

                // Kind selects the concrete class, so the copy keeps the source's kind even when
                // this method is called directly rather than through CopyAsNewFrom.
                switch (SourceDataType.Kind)
                {
                    case ComplexDataTypeKind.Structure:

                        result = new StructureDataType(DestinationLink, ToGroup as DataTypesGroup, "",  ItemNamePrefix + SourceDataType.Name);

                        break;
                    case ComplexDataTypeKind.FunctionBlock:

                        result = new FunctionBlockDataType(DestinationLink, ToGroup as DataTypesGroup, "", ItemNamePrefix + SourceDataType.Name);

                        break;
                    case ComplexDataTypeKind.Array:

                        result = new ArrayDataType(DestinationLink, ToGroup as DataTypesGroup, "", ItemNamePrefix + SourceDataType.Name);

                        break;
                    case ComplexDataTypeKind.Enumeration:

                        result = new EnumerationDataType(DestinationLink, ToGroup as DataTypesGroup, "", ItemNamePrefix + SourceDataType.Name);

                        break;
                    case ComplexDataTypeKind.NamedBasicType:

                        result = new NamedBasicDataType(DestinationLink, ToGroup as DataTypesGroup, "", ItemNamePrefix + SourceDataType.Name);

                        break;
                }

                result.CopyPropertiesFrom(SourceDataType, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            }
            catch (Exception op)
            {
                throw op;
            }

            return result;   
        }

        /// <summary>
        /// Copy a specific SymbolsGroup and returns the new copy.
        /// </summary>
        /// <param name="SourceGroup">Source Item that will be copied from with properties. Must not be null.</param>
        /// <param name="DestinationLink">Destination Link where to create the copy. Must not be null</param>
        /// <param name="ToGroup">Destination group where to create the copy. If null = this copy will be located in the root of the DestinationLink. ToGroup must be of type SymbolsGroup</param>
        /// <param name="ItemNamePrefix">Destination Item Name prefix. Must not be null.</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some element of the Copy by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some element of the Copy by new Structure addressing definition. Could be null</param>
        /// <returns>The new copy</returns>
        public static SymbolsGroup CopySymbolsGroupAsNewFrom
            (
            SymbolsGroup SourceGroup,
            ISymbolsLink DestinationLink,
            IItemCommonProperties ToGroup,
            string ItemNamePrefix,
            DataTypeCopyResolver UsingDataTypeCopyResolver,
            AddressCopyResolver UsingAddressCopyResolver
            )
        {

            SymbolsGroup result = null;

            if (SourceGroup == null)
            {
                throw new ArgumentNullException("Source Group is null");

            }

            // A symbols group copy may itself be nested under another SymbolsGroup of the same
            // link.
            if (ToGroup != null)
            {
                if (!(ToGroup is SymbolsGroup))
                {
                    throw new InvalidOperationException("ToGroup must be of type SymbolsGroup");
                }
                if (ToGroup.AttachedToLink != DestinationLink)
                {
                    throw new InvalidOperationException("ToGroup do not belongs to DestinationLink");

                }
            }

            try
            {

                // This method does not walk children itself. Sub items come over only as far as
                // the group's own CopyPropertiesFrom carries them.
                result = new SymbolsGroup(DestinationLink, ToGroup as SymbolsGroup, "", ItemNamePrefix + SourceGroup.Name);
                result.CopyPropertiesFrom(SourceGroup, UsingDataTypeCopyResolver, UsingAddressCopyResolver);

            }
            catch (Exception op)
            {
                throw op;
            }

            return result;
        }


        /// <summary>
        /// Copy a specific DataTypeGroup and returns the new copy.
        /// </summary>
        /// <param name="SourceGroup">Source Item that will be copied from with properties. Must not be null.</param>
        /// <param name="DestinationLink">Destination Link where to create the copy. Must not be null</param>
        /// <param name="ToGroup">Destination group where to create the copy. If null = this copy will be located in the root of the DestinationLink. ToGroup must be of type DataTypesGroup</param>
        /// <param name="ItemNamePrefix">Destination Item Name prefix. Must not be null.</param>
        /// <param name="UsingDataTypeCopyResolver">Overwrite some element of the Copy by new DataType definition. Could be null</param>
        /// <param name="UsingAddressCopyResolver">Overwrite some element of the Copy by new Structure addressing definition. Could be null</param>
        /// <returns>The new copy</returns>
        public static DataTypesGroup CopyDataTypesGroupNewFrom
            (
            DataTypesGroup SourceGroup, 
            ISymbolsLink DestinationLink,
            IItemCommonProperties ToGroup,
            string ItemNamePrefix,
            DataTypeCopyResolver UsingDataTypeCopyResolver,
            AddressCopyResolver UsingAddressCopyResolver
            )
        {
            DataTypesGroup result = null;

            if (SourceGroup == null)
            {
                throw new ArgumentNullException("Source Group is null");

            }

            // A data types group copy nests only under a DataTypesGroup, never under a symbols
            // group.
            if (ToGroup != null)
            {
                if (!(ToGroup is DataTypesGroup))
                {
                    throw new InvalidOperationException("ToGroup must be of type DataTypesGroup");
                }
                if (ToGroup.AttachedToLink != DestinationLink)
                {
                    throw new InvalidOperationException("ToGroup do not belongs to DestinationLink");

                }
            }

            try
            {

                // Children are likewise left to the group's CopyPropertiesFrom rather than copied
                // one by one here.
                result = new DataTypesGroup(DestinationLink, ToGroup as DataTypesGroup, "", ItemNamePrefix + SourceGroup.Name);
                result.CopyPropertiesFrom(SourceGroup, UsingDataTypeCopyResolver, UsingAddressCopyResolver);

            }
            catch (Exception op)
            {
                throw op;
            }

            return result;
        }

    }
}
