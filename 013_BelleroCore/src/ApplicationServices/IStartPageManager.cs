using System;
using System.Collections.Generic;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Provides start page item provider.
    /// </summary>
    public interface IStartPageItemProvider
    {
        /// <summary>
        /// Gets the start page items.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IStartPageItem> GetStartPageItems();
    }

    /// <summary>
    /// Manages the start page. To show and hide it and also allow users to register new <see cref="IStartPageItemProvider"/>
    /// </summary>
    public interface IStartPageManager
    {
        /// <summary>
        /// Shows the start page.
        /// </summary>
        void ShowStartPage();

        /// <summary>
        /// Hides the start page.
        /// </summary>
        void HideStartPage();

        /// <summary>
        /// Registers the provider of type <see cref="IStartPageItemProvider"/>
        /// </summary>
        /// <param name="type">The <see cref="Type"/> of <see cref="IStartPageItemProvider"/></param>
        void RegisterItemProvider(Type type);

        /// <summary>
        /// Gets the <see cref="IStartPageItemProvider"/>.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IStartPageItemProvider> GetProviders();
    }
}
