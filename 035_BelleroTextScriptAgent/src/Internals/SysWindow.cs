using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;

namespace Bellero.TextScriptAgent.Internals
{
    internal class SysWindow
    {
        internal SysWindow(IntPtr handle)
        {
            Handle = handle;
        }

        internal SysWindow(int handle) : this(new IntPtr(handle)) { }

        public IntPtr Handle { get; }

        public IntPtr ParentHandle => NativeMethods.GetParent(Handle);

        public string Title
        {
            get
            {
                // Plus one for the terminating null; GetWindowText truncates to capacity minus one
                // characters.
                var length = NativeMethods.GetWindowTextLength(Handle) + 1;
                var title = new StringBuilder(length);
                NativeMethods.GetWindowText(Handle, title, title.Capacity);
                return title.ToString();
            }
            set => NativeMethods.SetWindowText(Handle, value);
        }

        public string ClassName
        {
            get
            {
                // Sizes run 64, 128, 256, 512, so a name of up to 256 characters fits in at most
                // four attempts.
                var capacity = 64;
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ms633576(v=vs.85).aspx
                // ClassName is limited to 256 characters;
                // there's no way to get the length of the ClassName without pInvoking.

                StringBuilder className;
                // We've got a loop so we can increase the size of the buffer if it's not big enough.
                while (true)
                {
                    className = new StringBuilder(capacity);
                    var length = NativeMethods.GetClassName(Handle, className, className.Capacity);
                    NativeMethods.FailIfNonZero(length);

                    // If we made a buffer that's precisely the same size as the number of
                    // characters we had xcopied, then we know the name got truncated.
                    // Because of the min buffer size, and the doubling size, we should never
                    // have to use a buffer bigger than 256 + 1.
                    if (className.Length != capacity - 1)
                    {
                        break;
                    }

                    capacity *= 2;
                }

                return className.ToString();
            }
        }

        public bool Visible => NativeMethods.IsWindowVisible(Handle);

        /// <summary>
        /// Gets the bounds in screen space
        /// </summary>
        public Rect Bounds
        {
            get
            {
                NativeMethods.RECT rect;
                NativeMethods.GetWindowRect(Handle, out rect);
                return new Rect(rect.Left,
                    rect.Top,
                    rect.Width,
                    rect.Height);
            }
        }


        public IList<SysWindow> GetChildWindows(bool directOnly, Func<SysWindow, bool> predicate)
        {
            var children = new List<SysWindow>();
            // "If a child window has created child windows of its own,
            // EnumChildWindows enumerates those windows as well."
            NativeMethods.EnumChildWindows(Handle, (hWnd, lParam) =>
            {
                var childWindow = new SysWindow(hWnd);
                var isCandidate = true;
                if (directOnly)
                {
                    isCandidate = (childWindow.ParentHandle == Handle);
                }

                if (isCandidate)
                {
                    if (predicate == null || predicate(childWindow))
                    {
                        children.Add(childWindow);
                    }
                }

                return NativeMethods.TRUE;
            }, IntPtr.Zero);

            return children;
        }

        public void RemoveRegions(params Rect[] screenRectsToExclude)
        {
            var region = BuildRegionToRemove(screenRectsToExclude);
            SetRegion(region);
        }

        private void SetRegion(Region region)
        {
            // Only a Graphics object is needed to produce the HRGN; the 1x1 bitmap supplies one.
            using (var graphics = Graphics.FromImage(new Bitmap(1, 1)))
            {
                var hrgn = region.GetHrgn(graphics);
                // Once SetWindowRgn succeeds the system owns the region handle, so it is not freed
                // here.
                NativeMethods.SetWindowRgn(Handle, hrgn, true);
            }
        }

        private Region BuildRegionToRemove(Rect[] screenRectsToExclude)
        {
            //The rect is in screen space, but the region coordinate system is in window space so we need to adjust the X and Y
            var windowRect = this.Bounds;
            var localWindowRect = windowRect;

            // Set to 0 to be sure; this creates region covering whole window (that covers the whole region
            localWindowRect.X = 0;
            localWindowRect.Y = 0;

            // For example, a window at screen (100,50) with an overlay at (150,80) excludes local
            // (50,30).
            var fullCoverage = new Region(ToDrawingRect(localWindowRect));

            foreach (var rect in screenRectsToExclude)
            {
                var r = rect;
                r.X -= windowRect.X;
                r.Y -= windowRect.Y;
                fullCoverage.Exclude(ToDrawingRect(r));
            }

            return fullCoverage;
        }

        /// <summary>
        /// Coordinates are truncated to whole pixels, so fractional or DPI-scaled values lose their
        /// fraction.
        /// </summary>
        private static Rectangle ToDrawingRect(Rect r) => new Rectangle((int)r.Left, (int)r.Top, (int)r.Width, (int)r.Height);


    }
}
