/*
 * Calls CommonData the way a download does and reads back the boot_data.img it writes. The checks
 * cover 32-bit header and resolution words and the fill bytes at fixed offsets. One test follows
 * the full chain from series code through resolution, target type, progress bar and splash
 * direction. The theories call Create_BOOTDATA directly, and they show that out-of-range input
 * gives a null path and no output folder. The remaining tests check the family and resolution
 * codes and the portrait choices on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.UI.Shared.Download;
using Domain.Core.SystemArchitecture;
using Xunit;

namespace UI.Shared.Tests
{
    /// <summary>
    /// Boot data as the download builds it, without a splash image: System.Drawing's Bitmap does not run on
    /// Linux, so the image paths (conversion, rotation, cropping, pixel rows) are not reached here.
    /// </summary>
    public sealed class BootDataTests : IDisposable
    {
        /// <summary>
        /// Every image written here has this length, whatever the family: a 64-byte header, then
        /// 10260 bytes, which the fifth header word records as FileSize - 64.
        /// </summary>
        private const int FileSize = 10324;
        /// <summary>
        /// kernelfiles sits under a unique parent folder. Tests that expect no output can therefore
        /// check that nothing was created, and Dispose removes that parent.
        /// </summary>
        private readonly string _outputPath = Path.Combine(Path.GetTempPath(), "bootdata-" + Guid.NewGuid().ToString("N"), "kernelfiles");

        public void Dispose()
        {
            var root = Path.GetDirectoryName(_outputPath);
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DownloadOfAnAuroraSeriesWritesItsBootData()
        {
            var commonData = new CommonData(new TargetProvider(Device("AX", "Aurora")));

            // The calls and their order are those of the download service.
            var resolution = commonData.Resolution("800 x 480 ( WVGA )", "AX");
            var targetType = commonData.TargetType("AX");
            var progressBar = commonData.ProgressBar(true, targetType, false, "AURORA", "Linux");
            var direction = commonData.GetSplashScreenDirection(false, "Linux", "AURORA");
            var path = commonData.Create_BOOTDATA(targetType, resolution, null, 0, direction, progressBar, _outputPath);

            Assert.Equal(Path.Combine(_outputPath, "boot_data.img"), path);
            var data = File.ReadAllBytes(path);
            Assert.Equal(FileSize, data.Length);
            // Bytes 0 to 19 hold five words. From offset 20, 44 bytes of 0xFF complete the 64-byte
            // header, and 8192 more follow, ending at 8256.
            Assert.Equal(new uint[] { 5, 30, 10, 0, FileSize - 64 }, Enumerable.Range(0, 5).Select(i => Word(data, i * 4)));
            Assert.All(data.Skip(20).Take(44 + 8192), b => Assert.Equal(0xFF, b));
            // The word at 8256 is the resolution code. Here it is 1, which ResolutionOf gives
            // Aurora for 800 x 480 ( WVGA ).
            Assert.Equal(1u, Word(data, 8256));
            // Two 1024-byte runs follow, starting at 8260 and at 9284. Byte 8261 holds the
            // progress-bar value, which is 0 here, and 9284 is also zero. The final 16 bytes, from
            // 10308, are zero.
            Assert.Equal(new byte[] { 0xFF, 0 }, data.Skip(8260).Take(2));
            Assert.All(data.Skip(8262).Take(1022), b => Assert.Equal(0xFF, b));
            Assert.Equal(0, data[9284]);
            Assert.All(data.Skip(9285).Take(1023), b => Assert.Equal(0xFF, b));
            Assert.All(data.Skip(10308), b => Assert.Equal(0, b));
        }

        /// <summary>
        /// Kanpai and NewPuppy write 10 in the second header word and uint.MaxValue in place of
        /// their resolution code 2. Zenzai writes 20, and its code 3 as given.
        /// </summary>
        [Theory]
        [InlineData(CommonData.TargetTypeKanpai, 2u, 10u, uint.MaxValue)]
        [InlineData(CommonData.TargetTypeNewPuppy, 2u, 10u, uint.MaxValue)]
        [InlineData(CommonData.TargetTypeZenzai, 3u, 20u, 3u)]
        public void EachFamilyWritesItsHeaderAndResolution(uint targetType, uint resolution, uint headerWord, uint resolutionWord)
        {
            var path = new CommonData(null).Create_BOOTDATA(targetType, resolution, null, 0, 1, 4, _outputPath);

            var data = File.ReadAllBytes(path);
            Assert.Equal(FileSize, data.Length);
            Assert.Equal(headerWord, Word(data, 4));
            Assert.Equal(resolutionWord, Word(data, 8256));
            // The progress-bar value passed in, 4, lands in byte 8261.
            Assert.Equal(4, data[8261]);
        }

        /// <summary>
        /// Each row breaks one rule: a resolution or progress-bar value the family does not accept,
        /// a null output path, or no target type.
        /// </summary>
        [Theory]
        [InlineData(CommonData.TargetTypeAurora, 5u, 0u, false)]
        [InlineData(CommonData.TargetTypeZenzai, 8u, 0u, false)]
        [InlineData(CommonData.TargetTypeKanpai, 0u, 5u, false)]
        [InlineData(CommonData.TargetTypeNewPuppy, 0u, 0u, true)]
        [InlineData(CommonData.TargetTypeNone, 0u, 0u, false)]
        public void OutOfRangeValuesWriteNothing(uint targetType, uint resolution, uint progressBar, bool noOutputPath)
        {
            var path = new CommonData(null).Create_BOOTDATA(targetType, resolution, null, 0, 0, progressBar, noOutputPath ? null : _outputPath);

            Assert.Null(path);
            // Because the input is checked before anything is created, a refused call leaves no
            // kernelfiles folder behind.
            Assert.False(Directory.Exists(_outputPath));
        }

        [Fact]
        public void CodesFollowTheTargetFamily()
        {
            Assert.Equal(CommonData.TargetTypeZenzai, CommonData.TargetTypeOf("Kabuto"));
            Assert.Equal(CommonData.TargetTypeAurora, CommonData.TargetTypeOf("Aurora22"));
            Assert.Equal(CommonData.TargetTypeNewPuppy, CommonData.TargetTypeOf("Puppy"));
            Assert.Equal(CommonData.TargetTypeNone, CommonData.TargetTypeOf("IPC"));
            // The provider returns the same Aurora device for any lookup, yet the code ZO yields
            // no target type.
            Assert.Equal(CommonData.TargetTypeNone, new CommonData(new TargetProvider(Device("AX", "Aurora"))).TargetType("ZO"));

            // The same size has another code in each family; a size the panel lacks is read from the panel
            // on Zenzai and has no code on Aurora.
            Assert.Equal(1u, CommonData.ResolutionOf(CommonData.TargetTypeAurora, "800 x 480 ( WVGA )"));
            Assert.Equal(3u, CommonData.ResolutionOf(CommonData.TargetTypeZenzai, "800 x 480"));
            Assert.Equal(0u, CommonData.ResolutionOf(CommonData.TargetTypeZenzai, "1920 x 1080"));
            Assert.Equal(CommonData.ResolutionNone, CommonData.ResolutionOf(CommonData.TargetTypeAurora, "1920 x 1080"));
            // Kanpai has no code for 800 x 600, so the result is ResolutionNone rather than 0.
            Assert.Equal(CommonData.ResolutionNone, CommonData.ResolutionOf(CommonData.TargetTypeKanpai, "800 x 600"));
        }

        [Fact]
        public void PortraitTurnsTheSplashAndPutsTheBarOnTheLeft()
        {
            var commonData = new CommonData(null);
            Assert.Equal(1u, commonData.GetSplashScreenDirection(true, "Linux", "ZENZAI"));
            // On Zenzai the bar code is 1 when the third argument is true and 4 when it is false.
            // A None family with an empty OS also gives 4.
            Assert.Equal(1u, commonData.ProgressBar(true, CommonData.TargetTypeZenzai, true, "ZENZAI", "Linux"));
            Assert.Equal(4u, commonData.ProgressBar(false, CommonData.TargetTypeZenzai, false, "ZENZAI", "Linux"));
            Assert.Equal(4u, commonData.ProgressBar(true, CommonData.TargetTypeNone, false, "IPC", string.Empty));
        }

        private static uint Word(byte[] data, int offset)
        {
            // BitConverter reads the four bytes in the machine's byte order.
            return BitConverter.ToUInt32(data, offset);
        }

        /// <summary>
        /// A device description as the target files give it; its series code and type have no public
        /// setter.
        /// </summary>
        private static TargetDeviceInfo Device(string seriesCode, string targetType)
        {
            var device = new TargetDeviceInfo();
            // SetValue goes through the property's setter even when that setter is not public.
            typeof(TargetDeviceInfo).GetProperty(nameof(TargetDeviceInfo.SeriesCode)).SetValue(device, seriesCode);
            typeof(TargetDeviceInfo).GetProperty(nameof(TargetDeviceInfo.TargetType)).SetValue(device, targetType);
            return device;
        }

        /// <summary>
        /// One series with one model.
        /// </summary>
        private sealed class TargetProvider : ITargetProvider, IDisplayInfo
        {
            /// <summary>
            /// Every lookup returns this one device, whatever series, model or id is asked for.
            /// </summary>
            private readonly TargetDeviceInfo _device;

            public TargetProvider(TargetDeviceInfo device)
            {
                _device = device;
            }

            /// <summary>
            /// The provider is also its own display info, so the series and model lists each hold
            /// just this object, named Series.
            /// </summary>
            public string DisplayName => "Series";

            public string Name => "Series";

            public IEnumerable<IDisplayInfo> GetSeries() => new[] { this };

            public IEnumerable<IDisplayInfo> GetTargetModels(string seriesName) => new[] { this };

            public TargetDeviceInfo GetTargetDeviceInfo(string series, string modelName) => _device;

            public IDisplayInfo GetSeriesDisplayInfo(string seriesName) => this;

            public IDisplayInfo GetModelDisplayInfo(string seriesName, string modelName) => this;

            public TargetDeviceInfo GetTargetDeviceInfo(string id) => _device;
        }
    }
}
