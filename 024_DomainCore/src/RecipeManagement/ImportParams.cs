/*
 * Immutable parameter objects for importing and exporting recipe families and groups. Each bundles
 * a source or destination string, the Guid of the target family or group, and a ProgressReporter.
 * Import variants add an ImportOption and export variants add a delimiter. Family export also
 * takes a file extension.
 */
using System;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement
{
  public class ImportFamilyInfo
  {
    public String Source { get; }
    public ImportOption ImportOption { get; }
    public Guid FamilyUniqueId { get; }
    public ProgressReporter ProgressReporter { get; }

    /// <summary>
    /// Values are stored as given, without null checks, so a null source or reporter is passed on
    /// unchanged.
    /// </summary>
    public ImportFamilyInfo(String source, ImportOption importOption, Guid familyUniqueId, ProgressReporter progressReporter)
    {
      Source = source;
      ImportOption = importOption;
      FamilyUniqueId = familyUniqueId;
      ProgressReporter = progressReporter;
    }
  }

  public class ExportFamilyInfo
  {
    /// <summary>
    /// The parameter order is destination, extension, family id, delimiter, reporter. Extension and
    /// delimiter are both strings, so swapping them still compiles.
    /// </summary>
    public ExportFamilyInfo(String destination, String extension, Guid familyId, String delimiter, ProgressReporter progressReporter)
    {
      Destination = destination;
      Extension = extension;
      FamilyId = familyId;
      Delimiter = delimiter;
      ProgressReporter = progressReporter;
    }

    public String Destination { get; }
    public String Extension { get; }
    public Guid FamilyId { get; }
    public string Delimiter { get; }
    public ProgressReporter ProgressReporter { get; }
  }

  public class ExportGroupInfo
  {
    /// <summary>
    /// Unlike family export, group export takes no extension.
    /// </summary>
    public ExportGroupInfo(String destination, Guid groupId, String delimiter, ProgressReporter progressReporter)
    {
      Destination = destination;
      GroupId = groupId;
      Delimiter = delimiter;
      ProgressReporter = progressReporter;
    }

    public String Destination { get; }
    public Guid GroupId { get; }
    public String Delimiter { get; }
    public ProgressReporter ProgressReporter { get; }
  }

  public class ImportGroupsInfo
  {
    /// <summary>
    /// Has the same shape as ImportFamilyInfo but targets a group Guid.
    /// </summary>
    public ImportGroupsInfo(String source, ImportOption importOption, Guid groupId, ProgressReporter progressReporter)
    {
      Source = source;
      ImportOption = importOption;
      GroupId = groupId;
      ProgressReporter = progressReporter;
    }

    public String Source { get; }
    public ImportOption ImportOption { get; }
    public Guid GroupId { get; }
    public ProgressReporter ProgressReporter { get; }
  }
}
