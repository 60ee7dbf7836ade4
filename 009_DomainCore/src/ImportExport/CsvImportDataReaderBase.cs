/*
 * Turns CSV rows from a factory-created reader into RawData for import, telling apart header rows,
 * an optional file-version row and data rows. EnumerateRowsAsync drives the flow: each header row
 * rebuilds the column map through ValidateAndPrepareColumns, rows seen before any header are
 * scanned for the version marker, and rows after a header become RawData. Subclasses decide what
 * counts as a header and which file version they support.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport
{
  using static Bellero.Shared.Exceptions;

  internal abstract class CsvImportDataReaderBase : IImportDataReader
  {
    private readonly ICsvReaderFactory _readerFactory;

    public const string FileVersionConst = "FileVersion";
    protected abstract string FileVersion { get; }
    /// <summary>
    /// Files whose parsed version is above 1.0 get their data fields passed through
    /// ToImportableString; older or unversioned files are left as read.
    /// </summary>
    private readonly Version _legacyVersion = new Version(1, 0);

    protected CsvImportDataReaderBase(string filePath, CsvReaderParams csvReaderParams, ICsvReaderFactory readerFactory)
    {
      _readerFactory = readerFactory ?? throw new ArgumentNullException(nameof(readerFactory));

      FilePath = filePath ?? throw ArgumentNull(nameof(filePath));
      CsvReaderParams = csvReaderParams ?? throw ArgumentNull(nameof(csvReaderParams));
    }

    protected abstract bool IsHeaderRow(string[] fields);

    protected virtual void Dispose(bool disposing)
    {
    }

    public string FilePath { get; }

    public CsvReaderParams CsvReaderParams { get; }

    public double Progress { get; private set; }
    public string CurrentPath { get; private set; }

    public void Dispose()
    {
      Dispose(disposing: true);

      GC.SuppressFinalize(this);
    }

    public async IAsyncEnumerable<RawData> EnumerateRowsAsync(
      [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      var reader = _readerFactory.CreateReader(FilePath, CsvReaderParams);

      Version version = null;
      ImportColumnData columns = null;

      // Starts at -1 and is raised for every row, not only headers, so the first row after a start
      // or reset gets index 0 and later rows get 1, 2 and so on.
      var headersRecognized = -1;
      var e = reader.WithCancellation(cancellationToken)
        .ConfigureAwait(false)
        .GetAsyncEnumerator();
      try
      {
        while (await e.MoveNextAsync())
        {
          var fields = e.Current;

          cancellationToken.ThrowIfCancellationRequested();

          Progress = reader.Progress;

          // When the reader asks for a reset, the column map and row counter are cleared so the
          // next header row is parsed afresh; the version found earlier is kept.
          if (reader.ShouldReset())
          {
            columns = null;
            headersRecognized = -1;
          }

          if (headersRecognized == -1)
          {
            // CurrentPath is taken only on the first row after a start or reset.
            CurrentPath = reader.CurrentPath;
          }

          headersRecognized++;
          if (IsHeaderRow(fields))
          {
            var (indexByField, errorData) = ValidateAndPrepareColumns(fields, headersRecognized);
            // A rejected header yields its single error row and ends the whole enumeration.
            if (indexByField == null)
            {
              yield return errorData;
              yield break;
            }

            columns = new ImportColumnData(fields, indexByField);
          }
          else if (columns == null)
          {
            if (version == null)
            {
              // Once a version is found, later rows before a header are skipped; until then each
              // such row is searched for the marker.
              version = GetFileVersionAndCheckForCompatibility(fields);
            }
          }
          else
          {
            yield return PrepareRawData(headersRecognized, fields, columns, version);
          }
        }
      }
      finally
      {
        await e.DisposeAsync();
      }
    }

    protected virtual (IDictionary<string, int> indexByField, RawData errorData) ValidateAndPrepareColumns(
      IList<string> fields,
      int rowIndex)
    {
      // Ordinal matching treats "Name" and "name" as different columns; blank names are skipped,
      // but kept names still map to their real field position.
      var names = new Dictionary<string, int>(fields.Count, StringComparer.Ordinal);
      for (var i = 0; i < fields.Count; i++)
      {
        var name = fields[i];

        if (string.IsNullOrWhiteSpace(name))
        {
          continue;
        }

        if (names.ContainsKey(name))
        {
          const string message = "FILE_IMPORT_FAILED_DUPLICATE_COLUMNS";

          // The error carries the duplicate name and a 1-based row number, so index 0 is reported
          // as row 1.
          return (null, RawData.CreateErrorData(rowIndex, fields, message, name, rowIndex + 1));
        }

        names.Add(name, i);
      }

      return (names, null);
    }

    private static readonly string[] StringsToTrim =
    {
      "'+",
      "'-",
      "'@",
      "'=",
      "'\t",
      "'\r\n",
    };

    private RawData PrepareRawData(
      int rowIndex,
      IList<string> fields,
      ImportColumnData columns,
      Version inputFileVersion)
    {
      if (inputFileVersion != null && inputFileVersion > _legacyVersion)
      {
        for (var i = 0; i < fields.Count; i++)
        {
          fields[i] = ToImportableString(fields[i]);
        }
      }

      return new RawData(rowIndex, fields, columns);
    }

    private static string ToImportableString(string inputValue)
    {
      if (inputValue == null)
      {
        return null;
      }

      // Drops one leading apostrophe before +, -, @, =, tab or CRLF, so "'=SUM" becomes "=SUM"; a
      // doubled "''x" becomes "'x".
      if (inputValue.Length > 1
        && Array.Exists(StringsToTrim, s => inputValue.StartsWith(s, StringComparison.Ordinal)))
      {
        inputValue = inputValue.Remove(0, 1);
      }
      else if (inputValue.StartsWith("''", StringComparison.OrdinalIgnoreCase))
      {
        inputValue = inputValue.Remove(0, 1);
      }

      return inputValue;
    }

    private Version GetFileVersionAndCheckForCompatibility(string[] fields)
    {
      // The marker must be a whole field, and its value is read from the next field.
      var i = Array.IndexOf(fields, FileVersionConst);
      if (i == -1)
      {
        return null;
      }

      if (i + 1 >= fields.Length)
      {
        throw new FileCompatibilityException();
      }

      Version.TryParse(fields[i + 1], out var version);
      Version.TryParse(FileVersion, out var currentVersion);
      // A file stating "2.1" read by a subclass with FileVersion "2.0" throws here.
      if (version > currentVersion)
      {
        throw new FileCompatibilityException();
      }

      return version;
    }
  }
}
