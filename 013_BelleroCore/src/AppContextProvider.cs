/*
 * Exposes the one application context as a static, lazily resolved instance, so code without
 * injection can reach the selection context and the current editor.
 */
using System;

using Bellero.Core.TabManagement;
using Bellero.UI.Shared.Common;

namespace Bellero.Core
{
    public static class AppContextProvider
    {
        /// <summary>
        /// The context is resolved once, on first access, in a thread-safe way. A failure during
        /// resolution is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<IApplicationContext> LazyContext = new(CreateContext, true);

        public static IApplicationContext CurrentContext => LazyContext.Value;

        public static ISelectionContext SelectionContext => CurrentContext.SelectionContext;

        public static IEditable? CurrentEditor => CurrentContext.CurrentEditor;

        private static IApplicationContext CreateContext()
        {
            return UIServiceProvider.Instance.Resolve<IApplicationContext>();
        }
    }
}
