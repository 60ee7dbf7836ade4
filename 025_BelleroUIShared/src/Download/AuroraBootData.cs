/*
 * Builds a boot-data binary from display settings and an optional splash bitmap, then writes it
 * out through helpers inherited from CommonData. Create_BOOTDATA_forAurora stores its arguments in
 * fields and takes ownership of the bitmap. CheckParameter then validates those fields and
 * normalizes the bitmap. Create_DATA writes fixed-offset sections into MaBuff, and
 * Create_SplashData hands pixel bytes to AddData_8. MakeHeader and OutputFile_create finish the
 * job. The fields pass state between these steps, so CheckParameter must run before Create_DATA.
 * Dispose releases the bitmap the instance owns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Bellero.UI.Shared.Download
{
    internal sealed class AuroraBootData : CommonData, IDisposable
    {
        /// <summary>
        /// Resolution codes index splashMaxX and splashMaxY. For example, DispResoWxga (3) limits
        /// the splash to 1280 by 800.
        /// </summary>
        public const uint DispResoFwxga = 4;
        public const uint DispResoWqvga = 0;
        public const uint DispResoWsvga = 2;
        public const uint DispResoWvga = 1;
        public const uint DispResoWxga = 3;

        /// <summary>
        /// Largest splash width and height for each resolution code. CheckParameter rejects codes
        /// above 4, which keeps the index inside both arrays.
        /// </summary>
        readonly int[] splashMaxX = { 480, 800, 1024, 1280, 1366 };
        readonly int[] splashMaxY = { 272, 480, 600, 800, 768 };
        /// <summary>
        /// Byte offsets into the buffer. The sections sit end to end: scenario 64..8255, resolution
        /// 8256, prevent-boot 8260, progress-bar direction 8261, reserved 8262..9283, boot order
        /// 9284..10307, then the splash width, height, bpp and background color at 4-byte steps.
        /// </summary>
        private const int DataOffsetBootorder = 9284;
        private const int DataOffsetPreventBoot = 8260;
        private const int DataOffsetProgBarDirection = 8261;
        private const int DataOffsetReserved = 8262;
        private const int DataOffsetResolution = 8256;
        private const int DataOffsetScenarioCrc32 = 64;
        private const int DataOffsetSplashBgColor = 10320;
        private const int DataOffsetSplashBpp = 10316;
        private const int DataOffsetSplashHeight = 10312;
        private const int DataOffsetSplashWidth = 10308;
        private const int DataSizeBootorder = 1024;
        private const int DataSizeReserved = 1022;
        private const int DataSizeScenario = 8192;
        private const uint ProgBarDirectionNodisp = 4;
        private const int SplashBpp16 = 16;
        private const int SplashBpp24 = 24;
        /// <summary>
        /// Bytes per source pixel, used to compute the 4-byte-aligned row stride.
        /// </summary>
        private const int SplashBppTimes16 = 2;
        private const int SplashBppTimes24 = 3;
        private const uint SplashDirectionV = 1;
        private int mLSplashBitPerPixel;
        private int mLSplashBitPerPixelTimes;
        private int mLSplashHeight;
        private int mLSplashWidth;
        private string mPucDirectoryPathforOutput;
        private Bitmap mSplashData;
        private uint mUlProgressBarDirection;
        private uint mUlResolution;
        private uint mUlSplashBGcolor;
        private uint mUlSplashDirection;

        /// <summary>
        /// Returns null if any parameter fails validation; otherwise returns what OutputFile_create
        /// returns. MaBuff is cleared on each call, so a call never carries over bytes from an
        /// earlier one. The bitmap passed in becomes owned by this instance.
        /// </summary>
        public string Create_BOOTDATA_forAurora(uint ulResolution, Bitmap splashData, uint ulSplashBGcolor, uint ulSplashDirection, uint ulProgressBarDirection, string strDirectoryPathforOutput)
        {
            mUlResolution = ulResolution;
            mUlSplashBGcolor = ulSplashBGcolor;
            mUlSplashDirection = ulSplashDirection;
            mUlProgressBarDirection = ulProgressBarDirection;
            mPucDirectoryPathforOutput = strDirectoryPathforOutput;

            // The bitmap must be set first, because CheckParameter reads and may replace
            // mSplashData.
            SetSplashData(splashData);

            if (!CheckParameter())
            {
                return null;
            }

            MaBuff.Clear();
            Create_DATA();

            MakeHeader(5, 30, 10, 0);

            return OutputFile_create(mPucDirectoryPathforOutput, OutputFile);
        }

        /// <summary>
        /// Disposes any bitmap held from an earlier call before taking the new one.
        /// </summary>
        private void SetSplashData(Bitmap image)
        {
            mSplashData?.Dispose();
            mSplashData = image;
        }

        private bool CheckParameter()
        {
            if (mUlResolution > DispResoFwxga)
            {
                return false;
            }

            if (mSplashData != null)
            {
                mLSplashWidth = mSplashData.Width;
                mLSplashHeight = mSplashData.Height;

                // The background color is masked to the pixel size. At 24 bpp, 0x12345678 becomes
                // 0x345678.
                if (mSplashData.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    mLSplashBitPerPixel = SplashBpp24;
                    mLSplashBitPerPixelTimes = SplashBppTimes24;
                    mUlSplashBGcolor &= 0xFFFFFF;
                }
                else if (mSplashData.PixelFormat == PixelFormat.Format16bppRgb565 || mSplashData.PixelFormat == PixelFormat.Format16bppRgb555)
                {
                    mLSplashBitPerPixel = SplashBpp16;
                    mLSplashBitPerPixelTimes = SplashBppTimes16;
                    mUlSplashBGcolor &= 0xFFFF;
                }
                else
                {
                    // Any other format, such as 32 bpp, is converted to a 24 bpp clone.
                    // SetSplashData then disposes the bitmap the caller passed in.
                    SetSplashData(mSplashData.Clone(new Rectangle(0, 0, mSplashData.Width, mSplashData.Height), PixelFormat.Format24bppRgb));
                    mLSplashBitPerPixel = SplashBpp24;
                    mLSplashBitPerPixelTimes = SplashBppTimes24;
                    mUlSplashBGcolor &= 0xFFFFFF;
                }

                if (mUlSplashDirection > SplashDirectionV)
                {
                    return false;
                }

                if (mUlSplashDirection == SplashDirectionV)
                {
                    // 90-degree rotation to clockwise
                    mSplashData.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                // Read again because the rotation swaps the dimensions. A 480x272 image becomes
                // 272x480.
                mLSplashWidth = mSplashData.Width;
                mLSplashHeight = mSplashData.Height;
            }
            else
            {
                // With no splash, these zeros are written as the splash header fields and no pixel
                // data follows.
                mLSplashWidth = 0;
                mLSplashHeight = 0;
                mLSplashBitPerPixel = 0;
                mUlSplashBGcolor = 0;
            }

            if (mUlProgressBarDirection > ProgBarDirectionNodisp)
            {
                return false;
            }

            if (mPucDirectoryPathforOutput == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each row starts at a multiple of the stride, which is width times 2 rounded up to 4
        /// bytes. A width of 3 gives 6 bytes, rounded to 8, so padding bytes are skipped.
        /// </summary>
        private void Create_BitmapData16(byte[] data)
        {
            int bitmapStride = ((mLSplashWidth * mLSplashBitPerPixelTimes) + 3) / 4 * 4;

            for (int heightIndex = 0; heightIndex < mLSplashHeight; heightIndex++)
            {
                // Rows are walked from the top, matching the 24 bpp writer.
                int bitmapArrayIndex = heightIndex * bitmapStride;

                for (int widthIndex = 0; widthIndex < mLSplashWidth; widthIndex++)
                {
                    if (mSplashData.PixelFormat == PixelFormat.Format16bppRgb555)
                    {
                        // Converts RGB555 to RGB565 in place. For the 16-bit value v, the result
                        // is (v & 0x1F) | ((v & 0x7FE0) << 1), which moves green and red up one
                        // bit and leaves the new low green bit at 0. For example, 0x7FFF becomes
                        // 0xFFDF.
                        byte wColor1 = (byte)((data[bitmapArrayIndex] & 0x60) << 1);
                        byte wColor2 = (byte)((data[bitmapArrayIndex] & 0x80) >> 7);

                        data[bitmapArrayIndex] = (byte)((data[bitmapArrayIndex] & 0x1F) + wColor1);
                        data[bitmapArrayIndex + 1] = (byte)(((data[bitmapArrayIndex + 1] & 0x7F) << 1) + wColor2);
                    }

                    AddData_8(data[bitmapArrayIndex]);
                    AddData_8(data[bitmapArrayIndex + 1]);
                    bitmapArrayIndex++;
                    bitmapArrayIndex++;
                }
            }
        }

        /// <summary>
        /// The outer loop runs over rows and the inner loop over columns. Each pixel emits its
        /// three bytes in memory order (blue, green, red for Format24bppRgb) followed by a zero, so
        /// the output is 4 bytes per pixel.
        /// </summary>
        private void Create_BitmapData24(byte[] data)
        {
            int dataIndex = 0;

            for (int widthIndex = 0; widthIndex < mLSplashHeight; widthIndex++)
            {
                for (int heightIndex = 0; heightIndex < mLSplashWidth; heightIndex++)
                {
                    AddData_8(data[dataIndex]);
                    dataIndex++;
                    AddData_8(data[dataIndex]);
                    dataIndex++;
                    AddData_8(data[dataIndex]);
                    dataIndex++;
                    AddData_8(0);
                }
                // Skips the row padding. A width of 3 uses 9 bytes, so the index advances to 12.
                while (dataIndex % 4 != 0)
                {
                    dataIndex++;
                }
            }
        }

        private void Create_DATA()
        {
            // The scenario area is filled with 0xFF up to the resolution field (64 + 8192 = 8256).
            FillData_8(DataOffsetScenarioCrc32, 0xFF, DataSizeScenario);
            SetData_32(DataOffsetResolution, mUlResolution);
            SetData_8(DataOffsetPreventBoot, 0xFF);
            SetData_8(DataOffsetProgBarDirection, (byte)mUlProgressBarDirection);
            FillData_8(DataOffsetReserved, 0xFF, DataSizeReserved);

            // The boot-order list holds a single entry. The remaining 1023 bytes of its section
            // are filled with 0xFF.
            byte[] data = { 0x00 };

            for (int i = 0; i < data.Length; i++)
            {
                SetData_8(DataOffsetBootorder + i, data[i]);
            }

            FillData_8(DataOffsetBootorder + data.Length, 0xFF, DataSizeBootorder - data.Length);
            Create_SplashData();
        }

        /// <summary>
        /// An image larger than the resolution limit is center-cropped. A 1000-pixel-wide image at
        /// WVGA (limit 800) gives startX = 100 and width 800. Smaller images are kept at their own
        /// size and are not padded.
        /// </summary>
        private void Create_SplashData()
        {
            int startX = 0;
            int startY = 0;

            if (mSplashData != null)
            {
                if (mLSplashWidth > splashMaxX[(int)mUlResolution])
                {
                    startX = (mLSplashWidth - splashMaxX[(int)mUlResolution]) / 2;
                    mLSplashWidth = splashMaxX[(int)mUlResolution];
                }

                if (mLSplashHeight > splashMaxY[(int)mUlResolution])
                {
                    startY = (mLSplashHeight - splashMaxY[(int)mUlResolution]) / 2;
                    mLSplashHeight = splashMaxY[(int)mUlResolution];
                }

                SetData_32(DataOffsetSplashWidth, (uint)mLSplashWidth);
                SetData_32(DataOffsetSplashHeight, (uint)mLSplashHeight);
                SetData_32(DataOffsetSplashBpp, (uint)mLSplashBitPerPixel);
                SetData_32(DataOffsetSplashBgColor, mUlSplashBGcolor);

                Rectangle cloneRectangle = new Rectangle(startX, startY, mLSplashWidth, mLSplashHeight);
                Rectangle lockRectangle = new Rectangle(0, 0, mLSplashWidth, mLSplashHeight);

                // Cloning with the crop rectangle produces a bitmap whose origin is the crop, so
                // it is locked from (0, 0).
                using (Bitmap bitmap = mSplashData.Clone(cloneRectangle, mSplashData.PixelFormat))
                {
                    BitmapData bitmapData = bitmap.LockBits(lockRectangle, ImageLockMode.ReadOnly, bitmap.PixelFormat);
                    IntPtr ptr = bitmapData.Scan0;

                    // The size assumes the locked stride is width times bytes per pixel, rounded
                    // up to 4. For example, 800x480 at 24 bpp gives 2400 * 480 = 1,152,000 bytes.
                    int bytes = ((mLSplashWidth * mLSplashBitPerPixelTimes) + 3) / 4 * 4 * mLSplashHeight;
                    byte[] rgbValues = new byte[bytes];

                    Marshal.Copy(ptr, rgbValues, 0, bytes);
                    bitmap.UnlockBits(bitmapData);

                    // CheckParameter sets only 16 or 24 bits per pixel when a splash exists.
                    switch (mLSplashBitPerPixel)
                    {
                        case SplashBpp16:
                            Create_BitmapData16(rgbValues);
                            break;
                        case SplashBpp24:
                            Create_BitmapData24(rgbValues);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                SetData_32(DataOffsetSplashWidth, (uint)mLSplashWidth);
                SetData_32(DataOffsetSplashHeight, (uint)mLSplashHeight);
                SetData_32(DataOffsetSplashBpp, (uint)mLSplashBitPerPixel);
                SetData_32(DataOffsetSplashBgColor, mUlSplashBGcolor);
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed bitmap is released, so a call with false does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                mSplashData?.Dispose();
                mSplashData = null;
            }
        }

        ~AuroraBootData()
        {
            Dispose(false);
        }

        #endregion
    }
}
