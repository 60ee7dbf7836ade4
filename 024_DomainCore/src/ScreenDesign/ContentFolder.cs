/*
 * Models a content folder as a PropertyObject of type ContentFolder with no subtype and a required
 * name.
 */
using System;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a <see cref="ObjectType.ContentFolder"/>.
    /// </summary>
    public class ContentFolder : PropertyObject
    {
        /// <summary>
        /// Internal, so outside callers cannot construct content folders directly.
        /// </summary>
        internal ContentFolder(string name) :
            base(ObjectType.ContentFolder,
                null,
                name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }
    }
}
