using System;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Each start page item should implement this interface.
    /// </summary>
    public interface IStartPageItem
    {
        /// <summary>
        /// Gets the name localization key.
        /// </summary>
        string NameKey { get; }

        /// <summary>
        /// Gets the description localization key.
        /// </summary>
        string DescriptionKey { get; }

        /// <summary>
        /// Gets the name of the resource assembly. This is used to load the resources for localization.
        /// </summary>
        string ResourceAssembly { get; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        object Icon { get; }

        /// <summary>
        /// Gets the order in which the start page item should be displayed inside the start page.
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Gets the type of the view that the start page will contain.
        /// </summary>
        /// <value>
        /// The type of the view.
        /// </value>
        Type ViewType { get; }

        /// <summary>
        /// Gets the view key. This will be combination of <see cref="ViewType" /> + Tab --> ViewType.
        /// </summary>
        string ViewKey { get; }
    }
}
