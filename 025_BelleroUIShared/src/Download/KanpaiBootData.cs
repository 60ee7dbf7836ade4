/*
 * Builds a boot data image from an optional bitmap and a few display settings, with the splash
 * limited to 800 by 600 pixels. Create_BOOTDATA_forKanpai stores its arguments in fields.
 * CheckParameter checks them and brings the bitmap to 16 bpp, rotating it if asked. Create_DATA
 * then writes the fixed fields into the CommonData buffer, and Create_SplashData adds the cropped
 * pixels; after that the header is made and the output is created. These steps share their state
 * only through the fields, so they must run in that order on every call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Bellero.UI.Shared.Download
{
    internal sealed class KanpaiBootData : CommonData, IDisposable
    {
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

        private const uint ProgBarDirectionNodisp = 4U;

        private const int SplashBpp16 = 16;

        private const int SplashBppTimes16 = 2;

        private const uint SplashDirectionV = 1U;

        /// <summary>
        /// Largest splash size kept; bigger images are cropped around their center in
        /// Create_SplashData rather than scaled.
        /// </summary>
        private readonly int splashMaxX = 800;

        private readonly int splashMaxY = 600;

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
        /// Returns null when CheckParameter rejects the input: splash direction above 1, progress
        /// bar direction above 4, or a null output directory. Otherwise it returns whatever
        /// OutputFile_create gives for the built buffer. The passed bitmap is taken over by this
        /// instance, so it can be disposed on a later call or in Dispose.
        /// </summary>
        public string Create_BOOTDATA_forKanpai(Bitmap splashData, uint ulSplashBGcolor, uint ulSplashDirection, uint ulProgressBarDirection, string strDirectoryPathforOutput)
        {
            // The resolution is not a parameter for this target; it is written as all ones.
            this.mUlResolution = 4294967295u;
            this.mUlSplashBGcolor = ulSplashBGcolor;
            this.mUlSplashDirection = ulSplashDirection;
            this.mUlProgressBarDirection = ulProgressBarDirection;
            this.mPucDirectoryPathforOutput = strDirectoryPathforOutput;
            this.SetSplashData(splashData);
            if (!this.CheckParameter())
            {
                return null;
            }

            // Clearing first keeps bytes from an earlier call on the same instance out of this
            // image. The header is made only once the body is in place.
            base.MaBuff.Clear();
            this.Create_DATA();
            base.MakeHeader(5, 10, 10, 0);
            return base.OutputFile_create(this.mPucDirectoryPathforOutput, base.OutputFile);
        }

        /// <summary>
        /// Sets width, height and bytes per pixel from the bitmap and checks the ranges. With no
        /// bitmap, size, bpp and background color are zeroed, so Create_SplashData writes empty
        /// splash fields.
        /// </summary>
        private bool CheckParameter()
        {
            if (null != this.mSplashData)
            {
                this.mLSplashWidth = this.mSplashData.Width;
                this.mLSplashHeight = this.mSplashData.Height;

                if ((this.mSplashData.PixelFormat == PixelFormat.Format16bppRgb565)
                    || (this.mSplashData.PixelFormat == PixelFormat.Format16bppRgb555))
                {
                    this.mLSplashBitPerPixel = SplashBpp16;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes16;
                    // The background color is cut to 16 bits to match the pixel size; for example,
                    // 0x00ABCDEF becomes 0xCDEF.
                    this.mUlSplashBGcolor &= 0xFFFF;
                }
                else
                {
                    Bitmap current = this.mSplashData;
                    Rectangle bounds = new Rectangle(0, 0, this.mSplashData.Width, this.mSplashData.Height);
                    PixelFormat format = PixelFormat.Format16bppRgb565;
                    // The clone is made before SetSplashData disposes the old bitmap, so the
                    // source is still valid while it is copied.
                    this.SetSplashData(current.Clone(bounds, format));

                    this.mLSplashBitPerPixel = SplashBpp16;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes16;
                    this.mUlSplashBGcolor &= 0xFFFF;
                }

                if (this.mUlSplashDirection > SplashDirectionV)
                {
                    // This rejection can come after a conversion; the converted bitmap stays in
                    // mSplashData until it is replaced or disposed.
                    return false;
                }

                if (this.mUlSplashDirection == SplashDirectionV)
                {
                    // A 90° clockwise turn swaps width and height, which is why the size is read
                    // again below: 600×800 becomes 800×600.
                    this.mSplashData.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                this.mLSplashWidth = this.mSplashData.Width;
                this.mLSplashHeight = this.mSplashData.Height;
            }
            else
            {
                this.mLSplashWidth = 0;
                this.mLSplashHeight = 0;
                this.mLSplashBitPerPixel = 0;
                this.mUlSplashBGcolor = 0;
            }

            if (this.mUlProgressBarDirection > ProgBarDirectionNodisp)
            {
                return false;
            }

            if (null == this.mPucDirectoryPathforOutput)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds two bytes per pixel, row by row, and skips the padding that rounds each row up to a
        /// multiple of 4 bytes. RGB555 pixels are rewritten as RGB565: red and green move up one
        /// bit and the new low green bit is zero. So 0x7FFF (low 0xFF, high 0x7F) becomes low 0xDF
        /// and high 0xFF, that is 0xFFDF.
        /// </summary>
        private void Create_BitmapData16(byte[] data)
        {
            // A width of 799 gives (1598 + 3) / 4 * 4 = 1600 bytes per row, two of them padding.
            int stride = (((this.mLSplashWidth * this.mLSplashBitPerPixelTimes) + 3) / 4) * 4;
            for (int i = 0; i < this.mLSplashHeight; i++)
            {
                int index = i * stride;
                for (int j = 0; j < this.mLSplashWidth; j++)
                {
                    if (this.mSplashData.PixelFormat == PixelFormat.Format16bppRgb555)
                    {
                        byte greenLow = (byte)((data[index] & 0x60) << 1);
                        byte greenCarry = (byte)((data[index] & 0x80) >> 7);
                        data[index] = (byte)((data[index] & 0x1f) + greenLow);
                        data[index + 1] = (byte)(((data[index + 1] & 0x7f) << 1) + greenCarry);
                    }

                    base.AddData_8(data[index]);
                    base.AddData_8(data[index + 1]);
                    index++;
                    index++;
                }
            }
        }

        /// <summary>
        /// Lays out the fixed fields. There are 8192 bytes of 0xFF from offset 64 to 8255, the
        /// 4-byte resolution at 8256, and one byte each at 8260 and 8261. Then come 1022 reserved
        /// 0xFF bytes through 9283 and the 1024-byte boot order area through 10307. The four splash
        /// fields follow at 10308 to 10323.
        /// </summary>
        private void Create_DATA()
        {
            base.FillData_8(DataOffsetScenarioCrc32, byte.MaxValue, DataSizeScenario);
            base.SetData_32(DataOffsetResolution, this.mUlResolution);
            base.SetData_8(DataOffsetPreventBoot, byte.MaxValue);
            // The cast to byte loses nothing because CheckParameter limits the value to 0..4.
            base.SetData_8(DataOffsetProgBarDirection, (byte)this.mUlProgressBarDirection);
            base.FillData_8(DataOffsetReserved, byte.MaxValue, DataSizeReserved);

            // Each entry puts one zero byte at the start of the boot order area, and the rest is
            // filled with 0xFF. With one entry, byte 9284 is 0 and bytes 9285..10307 are 0xFF.
            byte[] buffer = new byte[] { 0 };

            for (int i = 0; i < buffer.Length; i++)
            {
                base.SetData_8(DataOffsetBootorder + i, 0);
            }

            base.FillData_8(DataOffsetBootorder + buffer.Length, byte.MaxValue, DataSizeBootorder - buffer.Length);

            this.Create_SplashData();
        }

        /// <summary>
        /// Crops an oversized bitmap to a centered window and writes the four 32-bit splash fields.
        /// It then copies the locked pixel bytes into an array and hands them to
        /// Create_BitmapData16.
        /// </summary>
        private void Create_SplashData()
        {
            int offsetX = 0;
            int offsetY = 0;
            if (this.mSplashData != null)
            {
                if (this.mLSplashWidth > this.splashMaxX)
                {
                    // Integer division puts an odd extra pixel on the right: width 1001 gives
                    // offset 100 and keeps columns 100 to 899.
                    offsetX = (this.mLSplashWidth - this.splashMaxX) / 2;
                    this.mLSplashWidth = this.splashMaxX;
                }

                if (this.mLSplashHeight > this.splashMaxY)
                {
                    offsetY = (this.mLSplashHeight - this.splashMaxY) / 2;
                    this.mLSplashHeight = this.splashMaxY;
                }

                base.SetData_32(DataOffsetSplashWidth, (uint)this.mLSplashWidth);
                base.SetData_32(DataOffsetSplashHeight, (uint)this.mLSplashHeight);
                base.SetData_32(DataOffsetSplashBpp, (uint)this.mLSplashBitPerPixel);
                base.SetData_32(DataOffsetSplashBgColor, this.mUlSplashBGcolor);

                Rectangle rect = new Rectangle(offsetX, offsetY, this.mLSplashWidth, this.mLSplashHeight);
                Rectangle rect2 = new Rectangle(0, 0, this.mLSplashWidth, this.mLSplashHeight);

                using (Bitmap bitmap = this.mSplashData.Clone(rect, this.mSplashData.PixelFormat))
                {
                    BitmapData bitmapdata = bitmap.LockBits(rect2, ImageLockMode.ReadOnly, bitmap.PixelFormat);
                    IntPtr scan0 = bitmapdata.Scan0;
                    // Uses the same row rounding as Create_BitmapData16, times the height, so the
                    // copy covers the padded rows.
                    int dataSize = (((this.mLSplashWidth * this.mLSplashBitPerPixelTimes) + 3) / 4) * 4 * this.mLSplashHeight;
                    byte[] destination = new byte[dataSize];
                    Marshal.Copy(scan0, destination, 0, dataSize);
                    // Unlocked only after the copy, since scan0 is valid while the bits are locked.
                    bitmap.UnlockBits(bitmapdata);

                    if (this.mLSplashBitPerPixel != SplashBpp16)
                    {
                        return;
                    }

                    this.Create_BitmapData16(destination);
                }
            }
            else
            {
                // Without a bitmap, the fields are written from the zeros set in CheckParameter,
                // and no pixel bytes are added.
                base.SetData_32(DataOffsetSplashWidth, (uint)this.mLSplashWidth);
                base.SetData_32(DataOffsetSplashHeight, (uint)this.mLSplashHeight);
                base.SetData_32(DataOffsetSplashBpp, (uint)this.mLSplashBitPerPixel);
                base.SetData_32(DataOffsetSplashBgColor, this.mUlSplashBGcolor);
            }
        }

#pragma warning disable VSTHRD200 // Use "Async" suffix for async methods
        public void Dispose()
#pragma warning restore VSTHRD200 // Use "Async" suffix for async methods
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path touches the bitmap; the finalizer path leaves managed objects
        /// alone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mSplashData?.Dispose();
                this.mSplashData = null;
            }
        }

        /// <summary>
        /// Disposes the bitmap held so far before taking the new one, so each replacement releases
        /// the old image.
        /// </summary>
        private void SetSplashData(Bitmap image)
        {
            this.mSplashData?.Dispose();

            this.mSplashData = image;
        }

        ~KanpaiBootData()
        {
            this.Dispose(false);
        }
    }
}
