using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Domain.Core.DownloadManagement;
using Domain.Core.SystemArchitecture;

namespace Bellero.UI.Shared.Download
{
    /// <summary>
    /// Builds the boot data (boot_data.img, the name the transfer packager looks for in the kernel folder)
    /// that the download puts on a panel: the target's codes come from its series code and resolution
    /// text, and the file is written by the builder of the panel's family (Aurora, Kanpai, NewPuppy or
    /// Zenzai), which all derive from this class for its buffer.
    /// The file is one buffer: a 64-byte header (the four words given to MakeHeader, then the byte count
    /// of the data after the header, all 32-bit little-endian, the rest 0xFF), then the fields that each
    /// builder sets at fixed offsets from 64 on, then the splash pixels appended after them.
    /// </summary>
    public class CommonData : ICommonData
    {
        public const uint TargetTypeKanpai = 0;
        public const uint TargetTypeZenzai = 1;
        public const uint TargetTypeNewPuppy = 2;
        public const uint TargetTypeAurora = 3;

        /// <summary>
        /// A target without boot data (a PC or an unknown series): Create_BOOTDATA writes nothing for it.
        /// </summary>
        public const uint TargetTypeNone = uint.MaxValue;

        /// <summary>
        /// The resolution word of the families that take none, and of a resolution their panel lacks.
        /// </summary>
        public const uint ResolutionNone = uint.MaxValue;

        private const int HeaderSize = 64;

        private static readonly Regex ResolutionPattern = new Regex(@"^\s*(\d+)\s*x\s*(\d+)");

        /// <summary>
        /// Width and height of each resolution code, per family; the same size has other codes in other
        /// families (800 x 480 is 1 on Aurora, 3 on Zenzai).
        /// </summary>
        private static readonly Dictionary<(int Width, int Height), uint> AuroraResolutions = new Dictionary<(int, int), uint>
        {
            { (480, 272), AuroraBootData.DispResoWqvga },
            { (800, 480), AuroraBootData.DispResoWvga },
            { (1024, 600), AuroraBootData.DispResoWsvga },
            { (1280, 800), AuroraBootData.DispResoWxga },
            { (1366, 768), AuroraBootData.DispResoFwxga },
        };

        private static readonly Dictionary<(int Width, int Height), uint> ZenzaiResolutions = new Dictionary<(int, int), uint>
        {
            { (640, 480), ZenzaiBootData.DispResoVga },
            { (800, 600), ZenzaiBootData.DispResoSvga },
            { (800, 480), ZenzaiBootData.DispResoWvga },
            { (1024, 768), ZenzaiBootData.DispResoXga },
            { (1280, 1024), ZenzaiBootData.DispResoSxga },
            { (1280, 800), ZenzaiBootData.DispResoWxga },
            { (1366, 768), ZenzaiBootData.DispResoFwga },
        };

        private readonly ITargetProvider _targetProvider;

        /// <summary>
        /// The target provider tells the family of a series code from the device descriptions.
        /// </summary>
        public CommonData(ITargetProvider targetProvider)
        {
            _targetProvider = targetProvider;
        }

        /// <summary>
        /// For the builders, which use only the buffer.
        /// </summary>
        protected CommonData()
        {
        }

        protected List<byte> MaBuff { get; } = new List<byte>();

        protected string OutputFile { get; } = "boot_data.img";

        /// <summary>
        /// Writes the boot data of the target's family to outputPath and gives the file's path; null when
        /// the family has no boot data or a value is out of its range. A splash image (a Bitmap) is owned
        /// and disposed by the builder.
        /// </summary>
        public string Create_BOOTDATA(uint targetType, uint resolution, object splashData, uint splashBgColor, uint splashScreenDirection, uint progressBar, string outputPath)
        {
            var splash = (Bitmap)splashData;
            switch (targetType)
            {
                case TargetTypeAurora:
                    using (var aurora = new AuroraBootData())
                    {
                        return aurora.Create_BOOTDATA_forAurora(resolution, splash, splashBgColor, splashScreenDirection, progressBar, outputPath);
                    }

                case TargetTypeKanpai:
                    using (var kanpai = new KanpaiBootData())
                    {
                        return kanpai.Create_BOOTDATA_forKanpai(splash, splashBgColor, splashScreenDirection, progressBar, outputPath);
                    }

                case TargetTypeNewPuppy:
                    using (var newPuppy = new NewPuppyBootData())
                    {
                        return newPuppy.Create_BOOTDATA_forNewPuppy(splash, splashBgColor, splashScreenDirection, progressBar, outputPath);
                    }

                case TargetTypeZenzai:
                    using (var zenzai = new ZenzaiBootData())
                    {
                        return zenzai.Create_BOOTDATA_forZenzai(resolution, splash, splashBgColor, splashScreenDirection, progressBar, outputPath);
                    }

                default:
                    splash?.Dispose();
                    return null;
            }
        }

        /// <summary>
        /// As Create_BOOTDATA, with the splash image o (loaded from path when null) on the background
        /// colour i.
        /// </summary>
        public void CreateBootDataForImage(uint targetType, uint resolution, object o, int i, uint splashScreenDirection, uint progressBar, string outputPath, string path, bool portraitOrientation, string targetTypeString)
        {
            Create_BOOTDATA(targetType, resolution, o ?? new Bitmap(path), (uint)i, splashScreenDirection, progressBar, outputPath);
        }

        /// <summary>
        /// The direction codes are the same in every family; ZenzaiBootData names them all. No bar when it
        /// is turned off or the target has no boot data; otherwise along the bottom of the screen, which on
        /// a portrait panel is the left edge of the stored image, since the splash is turned a quarter
        /// clockwise for it.
        /// </summary>
        public uint ProgressBar(bool targetProgressBar, uint targetType, bool isPortrait, string targetTypeString, string targetOsType)
        {
            if (!targetProgressBar || targetType == TargetTypeNone)
            {
                return ZenzaiBootData.ProgBarDirectionNodisp;
            }

            return isPortrait ? ZenzaiBootData.ProgBarDirectionLeft : ZenzaiBootData.ProgBarDirectionDown;
        }

        /// <summary>
        /// The family of the series: the target type of the first device description with that series
        /// code.
        /// </summary>
        public uint TargetType(string targetSeriesCode)
        {
            var deviceInfo = _targetProvider.GetSeries()
                .SelectMany(series => _targetProvider.GetTargetModels(series.Name)
                    .Select(model => _targetProvider.GetTargetDeviceInfo(series.Name, model.Name)))
                .FirstOrDefault(info => info.SeriesCode == targetSeriesCode);

            return TargetTypeOf(deviceInfo?.TargetType);
        }

        public uint Resolution(string targetResolution, string targetSeriesCode)
        {
            return ResolutionOf(TargetType(targetSeriesCode), targetResolution);
        }

        /// <summary>
        /// A portrait splash is stored turned (vertical).
        /// </summary>
        public uint GetSplashScreenDirection(bool isPortrait, string targetOsType, string targetType)
        {
            return isPortrait ? ZenzaiBootData.SplashDirectionV : ZenzaiBootData.SplashDirectionH;
        }

        /// <summary>
        /// Kabuto panels run the Zenzai system, and Aurora22 panels take the Aurora boot data.
        /// </summary>
        internal static uint TargetTypeOf(string targetTypeName)
        {
            switch (targetTypeName?.ToUpperInvariant())
            {
                case "KANPAI":
                    return TargetTypeKanpai;
                case "PUPPY":
                    return TargetTypeNewPuppy;
                case "ZENZAI":
                case "KABUTO":
                    return TargetTypeZenzai;
                case "AURORA":
                case "AURORA22":
                    return TargetTypeAurora;
                default:
                    return TargetTypeNone;
            }
        }

        /// <summary>
        /// The code of a resolution text such as "800 x 480 ( WVGA )" (the stored width first, whatever the
        /// orientation). A size a Zenzai panel lacks is read from the panel (DispResoEeprom).
        /// </summary>
        internal static uint ResolutionOf(uint targetType, string resolutionText)
        {
            var match = ResolutionPattern.Match(resolutionText ?? string.Empty);
            var size = match.Success ? (int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value)) : (0, 0);
            switch (targetType)
            {
                case TargetTypeAurora:
                    return AuroraResolutions.TryGetValue(size, out var auroraCode) ? auroraCode : ResolutionNone;
                case TargetTypeZenzai:
                    return ZenzaiResolutions.TryGetValue(size, out var zenzaiCode) ? zenzaiCode : ZenzaiBootData.DispResoEeprom;
                default:
                    return ResolutionNone;
            }
        }

        protected void AddData_8(byte value)
        {
            MaBuff.Add(value);
        }

        protected void SetData_8(int offset, byte value)
        {
            EnsureSize(offset + 1);
            MaBuff[offset] = value;
        }

        protected void SetData_32(int offset, uint value)
        {
            EnsureSize(offset + 4);
            for (var i = 0; i < 4; i++)
            {
                MaBuff[offset + i] = (byte)(value >> (8 * i));
            }
        }

        protected void FillData_8(int offset, byte value, int size)
        {
            EnsureSize(offset + size);
            for (var i = 0; i < size; i++)
            {
                MaBuff[offset + i] = value;
            }
        }

        /// <summary>
        /// Written last, once the data after the header is complete.
        /// </summary>
        protected void MakeHeader(int word0, int word1, int word2, int word3)
        {
            FillData_8(0, 0xFF, HeaderSize);
            SetData_32(0, (uint)word0);
            SetData_32(4, (uint)word1);
            SetData_32(8, (uint)word2);
            SetData_32(12, (uint)word3);
            SetData_32(16, (uint)(MaBuff.Count - HeaderSize));
        }

        /// <summary>
        /// Writes the buffer to fileName in directory (made when missing) and gives the file's path.
        /// </summary>
        protected string OutputFile_create(string directory, string fileName)
        {
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, fileName);
            File.WriteAllBytes(path, MaBuff.ToArray());
            return path;
        }

        private void EnsureSize(int size)
        {
            while (MaBuff.Count < size)
            {
                MaBuff.Add(0);
            }
        }
    }
}
