/*
 * Tells whether a package is encrypted and which password hint goes with it.
 */
namespace Domain.Core.PackageManagement
{
  public class PackageInfo
  {
    public bool IsEncrypted { get; set; }

    public string PasswordHint { get; set; }
  }
}
