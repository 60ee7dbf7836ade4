/*
 * Defines fixed error key strings and the options for packing and unpacking packages.
 * PackageOptionsBase holds what both directions share: a SecureString password, the metadata and
 * encrypted-package file names with built-in defaults, and a string predicate Filter.
 * PackageOptions adds a password hint, a flag to always write metadata and extra metadata entries.
 * UnpackOptions adds a flag tied to metadata being present.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Domain.Core.PackageManagement
{
  public static class PackageErrors
  {
    public static readonly String MetadataFileMissing = "ERROR_PACKAGE_METADATA_FILE_MISSING";
    public static readonly String MetadataEmpty = "ERROR_PACKAGE_METADATA_EMPTY";
    public static readonly String InvalidSignatureOrPassword = "ERROR_INVALID_SIGNATURE_OR_PASSWORD";
    public static readonly String FileSystemEntryNotFound = "ERROR_FILE_SYSTEM_ENTRY_NOT_FOUND";
    public static readonly String PasswordCannotBeEmpty = "ERROR_PASSWORD_CANNOT_BE_EMPTY";
    public static readonly String CorruptedPackageZipSlip = "ERROR_CORRUPTED_PACKAGE_ZIP_SLIP";
    public static readonly String PackageNotEncrypted = "ERROR_PACKAGE_NOT_ENCRYPTED";
  }

  public abstract class PackageOptionsBase
  {
    public SecureString Password { get; set; }
    
    private String _metadataFileName;
    /// <summary>
    /// Falls back to "_metadata" whenever the stored name is null or empty, so assigning ""
    /// restores the default instead of producing an empty file name.
    /// </summary>
    public string MetadataFileName
    {
      get
      {
        if(!String.IsNullOrEmpty(_metadataFileName))
        {
          return _metadataFileName;
        }

        return "_metadata";
      }
      set
      {
        _metadataFileName = value;
      }
    }

    private String _encryptedPackageFileName;
    /// <summary>
    /// Uses the same fallback rule, so a null or empty value yields "EncryptedPackage".
    /// </summary>
    public string EncryptedPackageFileName
    {
      get
      {
        if(!String.IsNullOrEmpty(_encryptedPackageFileName))
        {
          return _encryptedPackageFileName;
        }

        return "EncryptedPackage";
      }
      set
      {
        _encryptedPackageFileName = value;
      }
    }

    public Func<string, bool> Filter { get; set; }
  }

  public class PackageOptions : PackageOptionsBase
  {
    public String PasswordHint { get; set; }

    public Boolean CreateMetadataAlways { get; set; }

    /// <summary>
    /// Created once and exposed without a setter, so callers add entries to it rather than replace
    /// the dictionary.
    /// </summary>
    public Dictionary<string, string> AdditionalMetadata { get; } = new Dictionary<string, string>();
  }

  public class UnpackOptions : PackageOptionsBase
  {
    public bool UnpackIfMetadataPresent { get; set; }
  }
}
