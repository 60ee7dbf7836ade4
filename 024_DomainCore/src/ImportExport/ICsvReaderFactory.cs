/*
 * Creates a CSV reader for one path with the given reader parameters.
 */
namespace Domain.Core.ImportExport;

public interface ICsvReaderFactory
{
    ICsvReader CreateReader(string path, CsvReaderParams csvReaderParams);
}
