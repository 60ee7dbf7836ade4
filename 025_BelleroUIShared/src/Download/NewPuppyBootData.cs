/*
 * Produces a boot data image for a splash limited to 480 by 272 pixels, stored as 16-bit pixels.
 * The public create method first stores the bitmap and settings in fields. CheckParameter then
 * checks the ranges, converts other formats to RGB565 and can rotate the image. Next, Create_DATA
 * fills the fixed fields and calls Create_SplashData, which adds the centered crop of the pixels.
 * The header and output file come last. Because every step reads the fields set by the one before,
 * the order of calls inside the create method matters.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Bellero.UI.Shared.Download
{
    internal sealed class NewPuppyBootData : CommonData, IDisposable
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
        /// Upper size of the stored splash; anything wider or taller is cut around its center.
        /// </summary>
        private readonly int splashMaxX = 480;

        private readonly int splashMaxY = 272;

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
        /// Yields null if the splash direction is above 1, the progress bar direction is above 4,
        /// or the output directory is null. Otherwise it yields the result of OutputFile_create.
        /// The bitmap handed in is owned by this instance from here on.
        /// </summary>
        public string Create_BOOTDATA_forNewPuppy(Bitmap splashData, uint ulSplashBGcolor, uint ulSplashDirection, uint ulProgressBarDirection, string strDirectoryPathforOutput)
        {
            // This target does not take a resolution; all ones is stored instead.
            this.mUlResolution = 0xFFFFFFFF;
            this.SetSplashData(splashData);
            this.mUlSplashBGcolor = ulSplashBGcolor;
            this.mUlSplashDirection = ulSplashDirection;
            this.mUlProgressBarDirection = ulProgressBarDirection;
            this.mPucDirectoryPathforOutput = strDirectoryPathforOutput;
            if (!this.CheckParameter())
            {
                return null;
            }

            // The buffer is emptied so a repeated call starts from nothing; MakeHeader follows the
            // body.
            base.MaBuff.Clear();
            this.Create_DATA();
            base.MakeHeader(5, 10, 10, 0);
            return base.OutputFile_create(this.mPucDirectoryPathforOutput, base.OutputFile);
        }

        /// <summary>
        /// Fills the width, height and bits-per-pixel fields from the bitmap and checks each range.
        /// With no bitmap, these and the background color are zeroed, and only the empty splash
        /// fields get written.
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
                    // Keeps only the low 16 bits of the color: 0x12345678 becomes 0x5678.
                    this.mUlSplashBGcolor &= 0xFFFF;
                }
                else
                {
                    Bitmap current = this.mSplashData;
                    Rectangle bounds = new Rectangle(0, 0, this.mSplashData.Width, this.mSplashData.Height);
                    PixelFormat format = PixelFormat.Format16bppRgb565;
                    // The copy is built from the current bitmap before SetSplashData disposes it.
                    this.SetSplashData(current.Clone(bounds, format));

                    this.mLSplashBitPerPixel = SplashBpp16;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes16;
                    this.mUlSplashBGcolor &= 0xFFFF;
                }

                if (this.mUlSplashDirection > SplashDirectionV)
                {
                    return false;
                }

                if (this.mUlSplashDirection == SplashDirectionV)
                {
                    // Turning by 90° clockwise swaps the sides, so width and height are read again
                    // right after.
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

            // A null output directory is the only string case rejected; an empty one passes.
            return null == this.mPucDirectoryPathforOutput ? (false) : (true);
        }

        /// <summary>
        /// Walks each row from its padded start and adds two bytes per pixel, leaving out the row
        /// padding. RGB555 input has green and red shifted up one bit into RGB565, with the new low
        /// green bit left at zero. For example, bytes FF 7F become DF FF.
        /// </summary>
        private void Create_BitmapData16(byte[] data)
        {
            // Rows are rounded up to 4 bytes: width 479 gives (958 + 3) / 4 * 4 = 960.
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

                    this.AddData_8(data[index]);
                    this.AddData_8(data[index + 1]);
                    index++;
                    index++;
                }
            }
        }

        /// <summary>
        /// Writes 0xFF over offsets 64..8255, the resolution at 8256..8259, the boot-prevent byte
        /// at 8260 and the progress bar byte at 8261. It then writes 0xFF over reserved 8262..9283
        /// and the boot order area at 9284..10307. The splash fields start right after, at 10308.
        /// </summary>
        private void Create_DATA()
        {
            base.FillData_8(DataOffsetScenarioCrc32, 255, DataSizeScenario);
            base.SetData_32(DataOffsetResolution, this.mUlResolution);
            base.SetData_8(DataOffsetPreventBoot, 255);
            // The byte cast is exact since the value was checked to be at most 4.
            base.SetData_8(DataOffsetProgBarDirection, (byte)this.mUlProgressBarDirection);
            base.FillData_8(DataOffsetReserved, 255, DataSizeReserved);

            // One zero byte is set per entry, and the remaining 1023 boot order bytes become 0xFF.
            byte[] buffer = new byte[] { 0 };

            for (int i = 0; i < buffer.Length; i++)
            {
                base.SetData_8(DataOffsetBootorder + i, 0);
            }

            base.FillData_8(DataOffsetBootorder + buffer.Length, 255, DataSizeBootorder - buffer.Length);
            this.Create_SplashData();
        }

        /// <summary>
        /// Cuts the bitmap to at most 480×272 around its center, then writes width, height, bpp and
        /// color as 32-bit values. Finally it copies the locked pixel rows out and passes them on
        /// for conversion.
        /// </summary>
        private void Create_SplashData()
        {
            int offsetX = 0;
            int offsetY = 0;
            if (this.mSplashData != null)
            {
                if (this.mLSplashWidth > this.splashMaxX)
                {
                    // For a 640-wide image the offset is (640 − 480) / 2 = 80, keeping columns
                    // 80..559.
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
                    // Padded row size times height; this matches the length Create_BitmapData16
                    // walks through.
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
                // No bitmap: all four fields are zero and no pixel data follows.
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
        /// The bitmap is released only on the disposing path; a finalizer call does nothing here.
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
        /// The old bitmap is disposed before the new one is kept, so replacing it does not leave
        /// the previous image alive.
        /// </summary>
        private void SetSplashData(Bitmap image)
        {
            this.mSplashData?.Dispose();

            this.mSplashData = image;
        }

        ~NewPuppyBootData()
        {
            this.Dispose(false);
        }
    }
}
