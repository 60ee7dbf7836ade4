/*
 * Resolves the domain service provider from the UI service provider and asks it for a service of
 * type T.
 */
using System;
using Bellero.Core.Annotations;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;

namespace Bellero.Core
{
    public static class ContainerExtensions
    {
        public static T GetDomainService<T>([NotNull] this IUIServiceProvider uiServiceProvider) where T : class
        {
            if (uiServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(uiServiceProvider));
            }

            return uiServiceProvider.Resolve<IDomainServiceProvider>().GetService<T>();
        }
    }
}
