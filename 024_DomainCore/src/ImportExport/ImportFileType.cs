/*
 * Import file kinds. The last three members continue implicitly as 3, 4 and 5.
 */
namespace Domain.Core.ImportExport;

public enum ImportFileType
{
    Csv = 0,
    Database = 1,
    SymbolType = 2,
    CompactSymbol,
    File,
    Symbol
}
