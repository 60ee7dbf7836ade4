using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// File for predefined Format utilities including :
    /// <list type="table">
    /// <item>GetListOfManufacturer</item>
    /// <item>GetListOfEquipmentPerManufacturer</item>
    /// </list>
    /// </summary>
    public static class FormatUtility
    {
        /// <summary>
        /// Provides the list of manufacturers found in <see cref="SymbolsSharingManager.ListOfSupportedFormat"/>
        /// </summary>
        /// <param name="WithFormatAccess"><see cref="SymbolsFormatAccess">access type</see> to filter manufacturer with this access level</param>
        /// <param name="WithMinimumVisibility"><see cref="FormatVisibility">visibility</see> to filter manufacturer greater than this visibility</param>
        /// <param name="IncludesGeneric">specify whether included 'Generic' manufacturer or not </param>
        /// <returns>String array validated by parameters</returns>
        public static string[] GetListOfManufacturer (SymbolsFormatAccess WithFormatAccess, FormatVisibility WithMinimumVisibility, bool IncludesGeneric)
        {
            // Manufacturers are returned in the order they are first met in ListOfSupportedFormat,
            // each only once.
            List<string> listOfManufacturer = new List<string>();

            foreach (LinkFormat format in SymbolsSharingManager.ListOfSupportedFormat)
            {
                // FormatAccess is treated as a flag set: a format passes if it shares at least one
                // bit with WithFormatAccess.
                if ((format.FormatAccess & WithFormatAccess) > 0)
                {
                    // Lower visibility values pass, so a format is kept only when its visibility
                    // is at or below WithMinimumVisibility.
                    if (format.Visibility <= WithMinimumVisibility)
                    {
                        // The comparison with "Generic" is exact and case-sensitive.
                        if ((IncludesGeneric) || (format.Manufacturer != "Generic"))
                        {
                            if (!listOfManufacturer.Contains(format.Manufacturer))
                            {
                                listOfManufacturer.Add(format.Manufacturer);
                            }
                        }
                    }
                }
            }

            return listOfManufacturer.ToArray();
        }

        /// <summary>
        /// Provide the list of equipment manufactured by 'Manufactured' parameter, found in <see cref="SymbolsSharingManager.ListOfSupportedFormat"/>
        /// </summary>
        /// <param name="Manufacturer">manufacturer why want materials list supported</param>
        /// <returns>String array corresponding to supported equipments</returns>
        public static string[] GetListOfEquipmentPerManufacturer(string Manufacturer)
        {
            // Equipment from every format of the same manufacturer is merged, keeping the
            // first-seen order and no duplicates. An unknown manufacturer gives an empty array.
            List<string> listOfEquipment = new List<string>();

            foreach (LinkFormat format in SymbolsSharingManager.ListOfSupportedFormat)
            {
                if (format.Manufacturer == Manufacturer)
                {
                    // Only the values of EquipmentFiltersList are gathered; its keys are ignored.
                    foreach (string equipment in format.EquipmentFiltersList.Values)
                    {
                        if (!listOfEquipment.Contains(equipment))
                        {
                            listOfEquipment.Add(equipment);
                        }
                    }
                }
            }

            return listOfEquipment.ToArray();
        }
    }
}
