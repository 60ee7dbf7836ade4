/*
 * Shrinks the window region of certain native child windows of the application's main window so
 * that one WPF-hosted native window (an HwndHost) can show above them. A caller registers the host
 * through SetOverlappingWindowHost. The controller then listens for the host's size and visibility
 * changes and queues a region update on the dispatcher. Each update finds the host's current
 * bounds, collects the main window's child windows whose class name starts with "Static", and
 * passes those bounds to RemoveRegions on each of them. All state is static, so only one
 * overlapping host is tracked at a time.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using Bellero.TextScriptAgent.Internals;

namespace Bellero.TextScriptAgent.Control
{
    public static class WebViewOverlappingController
    {
        /// <summary>
        /// Caches the main window's native handle. IntPtr.Zero means the handle has not been
        /// obtained yet.
        /// </summary>
        private static nint _mainWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Holds the single tracked host. Each call to SetOverlappingWindowHost replaces it.
        /// </summary>
        private static OverlappingHost _overlappingHost;

        public static void SetOverlappingWindowHost(HwndHost overlappingWindowHost)
        {
            // The previous wrapper's handlers are removed and the wrapper is disposed before it is
            // replaced, so the old host can no longer trigger region updates.
            if (_overlappingHost is not null)
            {
                _overlappingHost.IsVisibleChanged -= OnOverlappingWindowVisibilityChanged;
                _overlappingHost.SizeChanged -= OnOverlappingWindowSizeChanged;
                _overlappingHost.Dispose();
                _overlappingHost = null;
            }

            // Passing null only clears the current host. No region update is queued in that case.
            if (overlappingWindowHost is null)
            {
                return;
            }

            _overlappingHost = new OverlappingHost(overlappingWindowHost);

            _overlappingHost.IsVisibleChanged += OnOverlappingWindowVisibilityChanged;
            _overlappingHost.SizeChanged += OnOverlappingWindowSizeChanged;

            // Queues an update at once, so the region matches the new host without waiting for a
            // size or visibility change.
            UpdateWebViewRegion();
        }

        private static void OnOverlappingWindowSizeChanged(object sender, EventArgs e)
        {
            UpdateWebViewRegion();
        }

        private static void OnOverlappingWindowVisibilityChanged(object sender, EventArgs e)
        {
            UpdateWebViewRegion();
        }

        public static void UpdateWebViewRegion()
        {
            // The work is queued at Loaded priority rather than run inline, so it runs after
            // pending layout work. The returned operation is discarded, and every event queues its
            // own separate update. This needs Application.Current to be non-null.
            _ = Application.Current.Dispatcher.InvokeAsync(UpdateWebViewRegionCore, DispatcherPriority.Loaded);
        }

        private static void UpdateWebViewRegionCore()
        {
            // The rectangle is computed before the child windows are searched. It is an empty
            // default Rect when the host is hidden, collected or has no handle yet.
            var overlappingRect = GetOverlappingWindowRect();
            // The class name is matched as an ordinal prefix, so any class name that begins with
            // "Static" is included.
            var webViews = GetWindowsByClassName("Static");
            if (webViews.Count == 0)
            {
                return;
            }

            foreach (var webView in webViews)
            {
                // Each matching window receives a one-element array that holds the host's bounds.
                webView.RemoveRegions(new[] { overlappingRect });
            }
        }

        private static Rect GetOverlappingWindowRect()
        {
            // IsVisible already returns false when the weakly held host has been
            // garbage-collected, so this check covers that case too.
            if (_overlappingHost?.IsVisible != true || _overlappingHost.Handle == IntPtr.Zero)
            {
                return default(Rect);
            }

            var targetWindow = new SysWindow(_overlappingHost.Handle);

            return targetWindow.Bounds;
        }

        private static System.Collections.Generic.IList<SysWindow> GetWindowsByClassName(string classNamePattern)
        {
            var mainWindow = new SysWindow(GetMainWindowHandle());

            return mainWindow.GetChildWindows(true, child => child.ClassName.StartsWith(classNamePattern, StringComparison.Ordinal));
        }

        private static IntPtr GetMainWindowHandle()
        {
            // The handle is cached only once it is non-zero. WindowInteropHelper.Handle is zero
            // until the window's native source exists, so a later call tries again.
            if (_mainWindowHandle != IntPtr.Zero)
            {
                return _mainWindowHandle;
            }

            var mainWindow = Application.Current.MainWindow;
            if (mainWindow is not null)
            {
                _mainWindowHandle = new WindowInteropHelper(mainWindow).Handle;
            }

            return _mainWindowHandle;
        }

        /// <summary>
        /// Holds the HwndHost through a WeakReference, so the static field does not keep the
        /// control alive. It also re-raises the control's WPF events as plain EventHandler events.
        /// </summary>
        private sealed class OverlappingHost : WeakReference, IDisposable
        {
            public OverlappingHost(HwndHost hWndHost) : base(hWndHost)
            {
                // Subscribes when constructed. Dispose removes these same handlers.
                hWndHost.IsVisibleChanged += OnIsVisibleChanged;
                hWndHost.SizeChanged += OnSizeChanged;
            }

            public bool IsVisible
            {
                get
                {
                    var host = Target as HwndHost;
                    return host is not null && host.IsVisible;
                }
            }

            public IntPtr Handle
            {
                get
                {
                    return (Target as HwndHost)?.Handle ?? IntPtr.Zero;
                }
            }

            public event EventHandler SizeChanged;

            public event EventHandler IsVisibleChanged;

            public void Dispose()
            {
                var element = Target as HwndHost;
                // If the host has already been collected, there is nothing to unsubscribe, so
                // Dispose returns early.
                if (element is null)
                {
                    return;
                }

                element.IsVisibleChanged -= OnIsVisibleChanged;
                element.SizeChanged -= OnSizeChanged;
            }


            private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                // Re-raises the event with EventArgs.Empty, because the controller's handlers do
                // not use the dependency property values.
                IsVisibleChanged?.Invoke(this, EventArgs.Empty);
            }

            private void OnSizeChanged(object sender, SizeChangedEventArgs e)
            {
                SizeChanged?.Invoke(this, e);
            }
        }
    }
}
