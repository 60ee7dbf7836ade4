namespace Domain.Core.PackageManagement;

/// <summary>
/// This service provides methods to create or extract software package
/// Caller/consumer of this service must handle Exception propagated by these methods
/// </summary>
public interface IPackageService
{
    /// <summary>
    /// Creates a software package
    /// </summary>
    /// <param name="sourcePath">Source directory path containing the files to be packed</param>
    /// <param name="packageFilePath">Path of the package file to be created</param>
    void CreatePackage(
        string sourcePath,
        string packageFilePath,
        PackageOptions options = null);

    /// <summary>
    /// Has no return value, so a failure must come through an exception.
    /// </summary>
    void VerifyPackageIntegrity(string filePath, UnpackOptions options = null);

    /// <summary>
    /// Extracts the the content of provided software package 
    /// </summary>
    /// <param name="packageFilePath"> File path of the package to be extracted</param>
    /// <param name="targetDirectory">Target directory to extract the files from package</param>
    /// <returns>True if extraction is successful else false.</returns>
    public bool Unpack(
        string packageFilePath,
        string targetDirectory,
        UnpackOptions options = null);

    /// <summary>
    /// Reads package details; options are the same as for unpacking.
    /// </summary>
    PackageInfo GetPackageInfo(
        string packageFilePath,
        UnpackOptions options = null);
}
