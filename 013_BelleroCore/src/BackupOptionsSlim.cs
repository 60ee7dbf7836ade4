namespace Bellero.Core
{
  /// <summary>
  /// Base options shared with callers that only need the child-exclusion flag.
  /// </summary>
  public class BackupOptionsSlim
  {
    /// <summary>
    /// When reusing backup data, clipboard data can be provided with this flag to exclude children.
    /// </summary>
    public bool ExcludeChildren { get; set; }
  }
}
