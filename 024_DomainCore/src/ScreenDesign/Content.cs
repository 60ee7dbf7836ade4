using System;
using System.Diagnostics.CodeAnalysis;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a screen which can be included/embedded in a parent screen
    /// </summary>
    public class Content : PropertyObject
    {
        /// <summary>
        /// Name is checked only after the base constructor has already received it. Content has no
        /// subtype.
        /// </summary>
        internal Content(string name) :
            base(ObjectType.Content,
                null,
                name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        /// <summary>
        ///     Gets or set the Content ID.
        /// </summary>
        public int ContentID
        {
            // ContentID is held in the property system under its own name, not in a field.
            get => GetPropertyValue<int>(nameof(ContentID));
            set => SetPropertyValue(value, nameof(ContentID));
        }
    }
}
