/*
 * Declares helpers that turn target descriptions into numeric codes and build boot data from them.
 * TargetType, Resolution, ProgressBar and GetSplashScreenDirection each return a uint. Each result
 * matches a same-named uint parameter of Create_BOOTDATA and CreateBootDataForImage, so it can be
 * computed first and passed on.
 */
namespace Domain.Core.DownloadManagement;

public interface ICommonData
{
    string Create_BOOTDATA(
        uint targetType,
        uint resolution,
        object splashData,
        uint splashBgColor,
        uint splashScreenDirection,
        uint progressBar,
        string outputPath);

    uint ProgressBar(bool targetProgressBar, uint targetType, bool isPortrait, string targetTypeString, string targetOsType);

    uint TargetType(string targetSeriesCode);

    uint Resolution(string targetResolution, string targetSeriesCode);

    uint GetSplashScreenDirection(bool isPortrait, string targetOsType, string targetType);

    void CreateBootDataForImage(
        uint targetType,
        uint resolution,
        object o,
        int i,
        uint splashScreenDirection,
        uint progressBar,
        string outputPath,
        string path,
        bool portraitOrientation,
        string targetTypeString);
}
