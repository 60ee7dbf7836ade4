/*
 * Holds application-wide services (brush converter, theme, resources, content loader) and two
 * global settings whose changes raise RequestInvalidate. Each service stays null until its setter
 * is called, and every setter rejects null with ArgumentNullException. The static constructor
 * registers an editor factory the first time any member is touched.
 */
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using System;

namespace BRASANO.Core.Contracts
{
    public static class DependencyProvider
    {
        private static int _currentState;
        private static int _fontType;

        public static IBrushValueConverter BrushConverter { get; private set; }
        public static IThemeService ThemeService { get; private set; }
        public static IResourceProviderService ResourceProviderService { get; private set; }
        public static int CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                if (_currentState == value) return;
                // Out-of-range values are clamped: 300 stores 255 and -5 stores 0.
                _currentState = Math.Max(0, Math.Min(255, value));
                RequestInvalidate?.Invoke(null, EventArgs.Empty);
            }
        }
        public static int FontType
        {
            get
            {
                return _fontType;
            }
            set
            {
                if (_fontType == value)
                {
                    return;
                }
                // Unlike CurrentState, any int is stored without clamping; the event fires only on
                // a change.
                _fontType = value;
                RequestInvalidate?.Invoke(null, EventArgs.Empty);
            }
        }
        public static IContentElementLoader ContentElementLoader { get; private set; }

        /// <summary>
        /// Runs once, before the first access to any static member, so the editor factory is
        /// registered before any service can be set.
        /// </summary>
        static DependencyProvider()
        {
            BelleRo.ScreenDesigner.Core.Editor.AdvancedEditManager.Instance.RegisterEditorFactory(
                new Internals.AdvancedEditorFactory());
        }

        public static void SetResourceProvider(IResourceProviderService resourceProviderService)
        {
            ResourceProviderService = resourceProviderService ?? throw new ArgumentNullException(nameof(resourceProviderService));
        }

        public static void SetBrushConverter(IBrushValueConverter brushConverter)
        {
            BrushConverter = brushConverter ?? throw new ArgumentNullException(nameof(brushConverter));
        }
        public static void SetThemeService(IThemeService themeService)
        {
            ThemeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
        }
        public static void SetContentElementLoader(IContentElementLoader contentElementLoader)
        {
            ContentElementLoader = contentElementLoader ?? throw new ArgumentNullException(nameof(contentElementLoader));
        }
        /// <summary>
        /// Raised with a null sender and EventArgs.Empty; as a static event it holds its
        /// subscribers until they unsubscribe.
        /// </summary>
        public static event EventHandler RequestInvalidate;
    }
}
