using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing;
using Domain.Core.ImportExport;
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Contains helper methods for reading symbol file.
    /// </summary>
    public static class SymbolDataReadHelper
    {
        #region Constants

        /// <summary>
        /// String constant for row data column name.
        /// </summary>
        private const string RowType = "RowType";

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the Variable Folder data.
        /// </summary>
        /// <param name="folderFullName">The folder full name.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetVariableFolderData(string folderFullName)
        {
            // Column order and value order must match position by position, because PrepareColumns
            // maps each column name to its array index and RawData looks values up by that index.
            string[] variableFolderColumns = new string[] { RowType, "FolderName", "IsSymbol" };
            string[] variableFolderValues = new string[] { ObjectType.VariableFolder.ToString(), folderFullName, Boolean.TrueString };
            var importColumnData = new ImportColumnData(variableFolderColumns, PrepareColumns(variableFolderColumns));
            // Folder rows are created with row index 1, while the other row builders below use 0.
            var rowVariableFolderData = new RawData(1, variableFolderValues, importColumnData);

            return rowVariableFolderData;
        }

        /// <summary>
        /// Gets the Variable row data.
        /// </summary>
        /// <param name="folderFullName">The folder full name.</param>
        /// <param name="equipmentName">The Equipment name.</param>
        /// <param name="isChildVariable">A value indicating whether the variable is child variable.</param>
        /// <param name="name">The variable name.</param>
        /// <param name="symbolTypes">The variable data type.</param>
        /// <param name="scanRate">The scan rate value.</param>
        /// <param name="variableProperties">The tuple object containing variable properties.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetVariableRawData(string folderFullName, string equipmentName, bool isChildVariable, string name, string symbolTypes, string scanRate, (int size, string address, string comment) variableProperties)
        {
            // The ten columns line up one to one with the ten values below, so adding or moving a
            // column means moving its value to the same position.
            string[] variableColumns = new string[] { RowType, "Name", "Type", "FolderName", "NumberOfBytes", "Address", "Comments", "Source", "IsSymbolVariable", "ScanRate" };

            // The first value decides the row kind: ChildVariable when the variable sits under a
            // parent symbol, otherwise Variable.
            string[] variableValues = new string[]
            {
                isChildVariable ? "ChildVariable" : ObjectType.Variable.ToString(),
                name,
                symbolTypes,
                folderFullName,
                variableProperties.size.ToString(),
                variableProperties.address,
                variableProperties.comment,
                equipmentName,
                bool.TrueString,
                scanRate
            };

            var importColumnData = new ImportColumnData(variableColumns, PrepareColumns(variableColumns));
            var rowVariableData = new RawData(0, variableValues, importColumnData);
            return rowVariableData;
        }

        /// <summary>
        /// Gets the Array row data.
        /// </summary>
        /// <param name="folderName">The folder name.</param>
        /// <param name="stringLength">The string length.</param>
        /// <param name="name">The array name.</param>
        /// <param name="arrayType">The array type.</param>
        /// <param name="dimensions">The array dimensions.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetArrayRawData(string folderName, int stringLength, string name, string arrayType, string dimensions)
        {
            string[] arrayDimensionColumns = new string[] { RowType, "Name", "ElementType", "Dimensions", "FolderName", "Size", "IsSymbolType" };
            // stringLength is written into the Size column as text, for example 80 becomes "80".
            string[] arrayDimensionValues = new string[] { ObjectType.Array.ToString(), name, arrayType, dimensions, folderName, stringLength.ToString(), bool.TrueString };
            var importColumnData = new ImportColumnData(arrayDimensionColumns, PrepareColumns(arrayDimensionColumns));
            var rowArrayDimensionData = new RawData(0, arrayDimensionValues, importColumnData);

            return rowArrayDimensionData;
        }

        /// <summary>
        /// Gets the Structure row data.
        /// </summary>
        /// <param name="folderName">The folder name.</param>
        /// <param name="structureName">The structure name.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetStructureRawData(string folderName, string structureName)
        {
            string[] structColumns = new string[] { RowType, "Name", "FolderName", "ElementType", "IsSymbolType" };
            // The Structure kind is written twice, once as the row type and once as the element
            // type of the structure row.
            string[] structValues = new string[] { ObjectType.Structure.ToString(), structureName, folderName, ObjectType.Structure.ToString(), bool.TrueString };
            var importColumnData = new ImportColumnData(structColumns, PrepareColumns(structColumns));
            var rowStructureData = new RawData(0, structValues, importColumnData);

            return rowStructureData;
        }

        /// <summary>
        /// Gets the Structure values.
        /// </summary>
        /// <param name="folderName">The folder name.</param>
        /// <param name="structureElementName">The Structure element name.</param>
        /// <param name="elementTypeName">The Structure element type.</param>
        /// <param name="stringLength">The string length.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetStructureElementRawData(string folderName, string structureElementName, string elementTypeName, int stringLength)
        {
            string[] structElementColumns = new string[] { RowType, "Name", "ElementType", "FolderName", "IsSymbolType", "Size" };
            string[] structElementValues = new string[] { "StructureElement", structureElementName, elementTypeName, folderName, bool.TrueString, stringLength.ToString() };
            var importColumnData = new ImportColumnData(structElementColumns, PrepareColumns(structElementColumns));
            var rowStructureElementData = new RawData(0, structElementValues, importColumnData);

            return rowStructureElementData;
        }

        /// <summary>
        /// Gets the error row data.
        /// </summary>
        /// <param name="errorType">The error type.</param>
        /// <param name="value">The error information.</param>        
        /// <returns>The Row Data instance with Error as true.</returns>
        public static RawData GetErrorRawData(ErrorTypes errorType, string value)
        {
            // Error rows have no RowType column, so they are told apart only by HasError being set
            // just below.
            string[] errorColumns = new string[] { "ErrorType", "Value" };
            var importColumnData = new ImportColumnData(errorColumns, PrepareColumns(errorColumns));
            var rowErrorData = new RawData(0, new string[] { errorType.ToString(), value }, importColumnData);
            rowErrorData.HasError = true;

            return rowErrorData;
        }

        /// <summary>
        /// Prepares the column to be fed in Import column data.
        /// </summary>
        /// <param name="fields">The columns.</param>        
        /// <returns> The column and index map. </returns>
        public static IDictionary<string, int> PrepareColumns(IEnumerable<string> fields)
        {
            // Blank or whitespace column names are dropped, but the others keep their original
            // positions, so { "A", "", "B" } maps A to 0 and B to 2.
            var validColumnsMapRaw = fields.Select((columnName, index) => new { columnName, index })
                .Where(column => !string.IsNullOrWhiteSpace(column.columnName));

            // Keys are compared ignoring case, so two columns that differ only by case make
            // ToDictionary throw a duplicate key exception.
            var validColumnsMap = validColumnsMapRaw.ToDictionary(column => column.columnName, column => column.index, StringComparer.OrdinalIgnoreCase);

            return validColumnsMap;
        }

        /// <summary>
        /// Builds one row whose columns are RowType, equipmentName and then every checksum key; a
        /// null dictionary gives a null row instead of an empty one.
        /// </summary>
        public static RawData PrepareEquipmentChecksumRawData(int index, Dictionary<string, string> equipmentLevelChecksumValues, string equipmentName)
        {
            if (equipmentLevelChecksumValues == null)
            {
                return null;
            }

            // Keys and Values of one Dictionary enumerate in matching order, so each checksum
            // value stays lined up with its key after the two inserts at the front.
            var fields = equipmentLevelChecksumValues.Keys.ToList();
            fields.Insert(0, RowType);
            fields.Insert(1, "equipmentName");

            var values = equipmentLevelChecksumValues.Values.ToList();
            values.Insert(0, ObjectType.Equipment.ToString());
            values.Insert(1, equipmentName);

            // A checksum key that equals RowType or equipmentName, ignoring case, makes
            // PrepareColumns throw on the duplicate.
            var importColumnData = new ImportColumnData(fields.ToArray(), PrepareColumns(fields));
            var rowData = new RawData(index, values, importColumnData);
            return rowData;
        }

        /// <summary>
        /// Gets the selected container row data.
        /// </summary>
        /// <param name="selectedContainer">The selected container.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetSelectedContainerRawData(string selectedContainer)
        {
            string[] selectedContainerColumn = new string[] { "SelectedContainer" };
            string[] containerValues = new string[] { selectedContainer };
            var importColumnData = new ImportColumnData(selectedContainerColumn, PrepareColumns(selectedContainerColumn));
            var rowData = new RawData(0, containerValues, importColumnData);

            return rowData;
        }

        /// <summary>
        /// Gets the device address row data.
        /// </summary>
        /// <param name="variableName">The variable name.</param>
        /// <param name="deviceAddress">The device address.</param>        
        /// <returns>The Row Data instance.</returns>
        public static RawData GetDeviceAddressRawData(string variableName, string deviceAddress)
        {
            string[] deviceAddreesColumn = new string[] { "VariableName", "DeviceAddress" };
            string[] deviceAddressvalue = new string[] { variableName, deviceAddress };
            var importColumnData = new ImportColumnData(deviceAddreesColumn, PrepareColumns(deviceAddreesColumn));
            var rowData = new RawData(0, deviceAddressvalue, importColumnData);

            return rowData;
        }

        #endregion
    }
}
