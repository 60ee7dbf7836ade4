/*
 * Builds a boot data image whose splash size depends on a display resolution code from 0 to 7,
 * storing pixels at 24 or 16 bits. Create_BOOTDATA_forZenzai saves its arguments to fields.
 * CheckParameter checks the resolution, picks or converts the pixel format and rotates when asked.
 * Create_DATA writes the fixed fields and calls Create_SplashData. That method crops the image to
 * the limits for the chosen resolution and sends the bytes to the 24- or 16-bit writer. The header
 * and output file are produced afterwards, so the fields act as shared state that each step relies
 * on in that order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Bellero.UI.Shared.Download
{
    internal sealed class ZenzaiBootData : CommonData, IDisposable
    {
        /// <summary>
        /// Resolution codes index splashMaxX and splashMaxY, so their values must stay in 0..7 and
        /// in step with those arrays.
        /// </summary>
        public const uint DispResoEeprom = 0U;

        public const uint DispResoFwga = 7U;

        public const uint DispResoSvga = 2U;

        public const uint DispResoSxga = 5U;

        public const uint DispResoVga = 1U;

        public const uint DispResoWvga = 3U;

        public const uint DispResoWxga = 6U;

        public const uint DispResoXga = 4U;

        /// <summary>
        /// The progress bar codes skip 3, but CheckParameter accepts any value from 0 to 4.
        /// </summary>
        public const uint ProgBarDirectionDown = 0U;

        public const uint ProgBarDirectionLeft = 1U;

        public const uint ProgBarDirectionRight = 2U;

        public const uint ProgBarDirectionNodisp = 4U;

        /// <summary>
        /// Only horizontal (0) and vertical (1) are accepted; vertical turns the bitmap 90°
        /// clockwise.
        /// </summary>
        public const uint SplashDirectionH = 0U;

        public const uint SplashDirectionV = 1U;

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

        private const int SplashBpp16 = 16;

        private const int SplashBpp24 = 24;

        private const int SplashBppTimes16 = 2;

        private const int SplashBppTimes24 = 3;

        /// <summary>
        /// Maximum splash width and height per resolution code: code 3 gives 800×480 and code 5
        /// gives 1280×1024.
        /// </summary>
        private readonly int[] splashMaxX = new int[] { 1366, 640, 800, 800, 1024, 1280, 1280, 1366 };

        private readonly int[] splashMaxY = new int[] { 1024, 480, 600, 480, 768, 1024, 800, 768 };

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
        /// Returns null if the resolution is above 7, the splash direction above 1, the progress
        /// bar direction above 4, or the directory is null. Otherwise it returns the result of
        /// OutputFile_create. The bitmap passed in becomes owned by this instance.
        /// </summary>
        public string Create_BOOTDATA_forZenzai(uint ulResolution, Bitmap splashData, uint ulSplashBGcolor, uint ulSplashDirection, uint ulProgressBarDirection, string strDirectoryPathforOutput)
        {
            this.mUlResolution = ulResolution;
            this.mUlSplashBGcolor = ulSplashBGcolor;
            this.mUlSplashDirection = ulSplashDirection;
            this.mUlProgressBarDirection = ulProgressBarDirection;
            this.mPucDirectoryPathforOutput = strDirectoryPathforOutput;
            this.SetSplashData(splashData);
            if (!this.CheckParameter())
            {
                return null;
            }

            // Clearing first stops an earlier call's bytes from leaking into this image; the
            // header is built after the body.
            base.MaBuff.Clear();
            this.Create_DATA();
            base.MakeHeader(5, 20, 10, 0);
            return base.OutputFile_create(this.mPucDirectoryPathforOutput, base.OutputFile);
        }

        /// <summary>
        /// The resolution is checked first, before anything indexes the size tables with it. For a
        /// bitmap, the width, height, bits per pixel and bytes per pixel are set from its format.
        /// Without one, size, bpp and color are zero.
        /// </summary>
        private bool CheckParameter()
        {
            if (this.mUlResolution > DispResoFwga)
            {
                return false;
            }

            if (null != this.mSplashData)
            {
                this.mLSplashWidth = this.mSplashData.Width;
                this.mLSplashHeight = this.mSplashData.Height;


                // 24-bit input is kept as is and the background color is cut to 24 bits:
                // 0xFF102030 becomes 0x102030.
                if (this.mSplashData.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    this.mLSplashBitPerPixel = SplashBpp24;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes24;
                    this.mUlSplashBGcolor &= 0xffffff;
                }
                else if ((this.mSplashData.PixelFormat == PixelFormat.Format16bppRgb565) || (this.mSplashData.PixelFormat == PixelFormat.Format16bppRgb555))
                {
                    this.mLSplashBitPerPixel = SplashBpp16;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes16;
                    this.mUlSplashBGcolor &= 0xFFFF;
                }
                else
                {
                    // Formats other than 24-bit RGB and the two 16-bit ones are cloned to 24-bit
                    // RGB. The clone is made before SetSplashData disposes the original.
                    Bitmap current = this.mSplashData;
                    PixelFormat format = PixelFormat.Format24bppRgb;
                    this.SetSplashData(current.Clone(new Rectangle(0, 0, this.mSplashData.Width, this.mSplashData.Height), format));

                    this.mLSplashBitPerPixel = SplashBpp24;
                    this.mLSplashBitPerPixelTimes = SplashBppTimes24;
                    this.mUlSplashBGcolor &= 0xffffff;
                }

                if (this.mUlSplashDirection > SplashDirectionV)
                {
                    return false;
                }

                if (this.mUlSplashDirection == SplashDirectionV)
                {
                    // The rotation swaps width and height, so they are read again after it.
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

            return null == this.mPucDirectoryPathforOutput ? (false) : (true);
        }

        /// <summary>
        /// Writes rows top to bottom, as the 24 bpp writer does, with RGB555 rewritten as RGB565.
        /// </summary>
        private void Create_BitmapData16(byte[] data)
        {
            // For 16 bpp, width 1366 gives (2732 + 3) / 4 * 4 = 2732, so these rows carry no
            // padding.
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
        /// Reads three bytes per pixel (GDI+ stores 24-bit RGB as blue, green, red) and adds them
        /// followed by a zero byte, so each output pixel takes 4 bytes. After each row, the index
        /// skips to the next multiple of 4. This works because every row in the copied array starts
        /// on a 4-byte boundary.
        /// </summary>
        private void Create_BitmapData24(byte[] data)
        {
            int index = 0;
            for (int i = 0; i < this.mLSplashHeight; i++)
            {
                for (int j = 0; j < this.mLSplashWidth; j++)
                {
                    this.AddData_8(data[index]);
                    index++;
                    this.AddData_8(data[index]);
                    index++;
                    this.AddData_8(data[index]);
                    index++;
                    this.AddData_8(0);
                }

                // Width 3 uses 9 bytes, so the index moves on to 12, where the next row starts.
                while ((index % 4) != 0)
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Fills 0xFF over 64..8255, sets the resolution code at 8256 and the bytes at 8260 and
        /// 8261, and fills 0xFF over 8262..9283. It then writes the boot order area at 9284..10307.
        /// The four splash fields follow at 10308..10323.
        /// </summary>
        private void Create_DATA()
        {
            base.FillData_8(DataOffsetScenarioCrc32, 255, DataSizeScenario);
            base.SetData_32(DataOffsetResolution, this.mUlResolution);
            base.SetData_8(DataOffsetPreventBoot, 255);
            // CheckParameter keeps this value at 4 or below, so the byte cast is exact.
            base.SetData_8(DataOffsetProgBarDirection, (byte)this.mUlProgressBarDirection);
            base.FillData_8(DataOffsetReserved, 255, DataSizeReserved);

            // One entry means byte 9284 is 0 and the other 1023 boot order bytes are 0xFF.
            byte[] buffer = new byte[] {  0 };
            
            for (int i = 0; i < buffer.Length; i++)
            {
                base.SetData_8(DataOffsetBootorder + i, 0);
            }

            base.FillData_8(DataOffsetBootorder + buffer.Length, 255, DataSizeBootorder - buffer.Length);
            this.Create_SplashData();
        }

        /// <summary>
        /// Crops the bitmap to the size limits for the resolution code, centered, and writes the
        /// four 32-bit splash fields. It then copies the locked rows out and chooses the writer by
        /// bits per pixel. With code 1 (640×480), a 800×600 image gets offsets 80 and 60.
        /// </summary>
        private void Create_SplashData()
        {
            int offsetX = 0;
            int offsetY = 0;
            if (this.mSplashData != null)
            {
                if (this.mLSplashWidth > this.splashMaxX[(int)this.mUlResolution])
                {
                    // Integer division sends an odd extra pixel to the right or bottom edge.
                    offsetX = (this.mLSplashWidth - this.splashMaxX[(int)this.mUlResolution]) / 2;
                    this.mLSplashWidth = this.splashMaxX[(int)this.mUlResolution];
                }

                if (this.mLSplashHeight > this.splashMaxY[(int)this.mUlResolution])
                {
                    offsetY = (this.mLSplashHeight - this.splashMaxY[(int)this.mUlResolution]) / 2;
                    this.mLSplashHeight = this.splashMaxY[(int)this.mUlResolution];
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
                    // The padded row length times the height. For 24 bpp, width 641 gives (1923 +
                    // 3) / 4 * 4 = 1924 bytes per row.
                    int dataSize = (((this.mLSplashWidth * this.mLSplashBitPerPixelTimes) + 3) / 4) * 4 * this.mLSplashHeight;
                    byte[] destination = new byte[dataSize];
                    Marshal.Copy(scan0, destination, 0, dataSize);
                    // Unlocked only after the copy, since scan0 is valid while the bits are locked.
                    bitmap.UnlockBits(bitmapdata);

                    switch (this.mLSplashBitPerPixel)
                    {
                        case SplashBpp24:
                            {
                                this.Create_BitmapData24(destination);
                                break;
                            }

                        case SplashBpp16:
                            {
                                this.Create_BitmapData16(destination);
                                break;
                            }
                    }
                }
            }
            else
            {
                // No bitmap: only zeroed fields are written and no pixel data.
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
        /// The bitmap is released only when disposing; the finalizer path does no work.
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
        /// Releases the current bitmap before storing the new one, so a replacement never keeps two
        /// images alive.
        /// </summary>
        private void SetSplashData(Bitmap image)
        {
            this.mSplashData?.Dispose();

            this.mSplashData = image;
        }

        ~ZenzaiBootData()
        {
            this.Dispose(false);
        }
    }
}
