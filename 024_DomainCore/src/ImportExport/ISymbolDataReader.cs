/*
 * Extends the import reader with settable symbol-file inputs: file path, equipment, scan rate and
 * a SecureString password. SelectSymbolContainerCallback takes a list of strings and returns one
 * string, alongside the SelectedContainer property. SymbolEquipmentFilePathList maps each
 * Equipment to a path string.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.ImportExport;

public interface ISymbolDataReader : IImportDataReader
{
    string FilePath
    {
        get;
        set;
    }

    string EquipmentName
    {
        get;
        set;
    }
    
    Equipment Equipment
    {
        get;
        set;
    }

    string ScanRate
    {
        get;
        set;
    }

    SecureString Password
    {
        get;
        set;
    }

    void SetSymbolFileInformation(int filterIndex);

    Func<IList<string>, string> SelectSymbolContainerCallback
    {
        get;
        set;
    }

    string SelectedContainer { get; set; }

    IDictionary<Equipment, string> SymbolEquipmentFilePathList
    {
        get;
        set;
    }

}
