using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a <see cref="ObjectType.Folder"/> which can hold other folders or <see cref="Screen"/> in it.
    /// </summary>
    public class Folder : PropertyObject
    {
        /// <summary>
        /// Name is checked after the base call. Folders have no subtype.
        /// </summary>
        internal Folder(string name) :
            base(ObjectType.Folder,
                null,
                name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        /// <summary>
        ///     Gets or set the id of the <see cref="Screen"/> in this folder.
        /// </summary>
        public int ScreenID
        {
            get => GetPropertyValue<int>(nameof(ScreenID));
            set => SetPropertyValue(value, nameof(ScreenID));
        }

        /// <summary>
        ///     Gets or sets the type of the navigation between multiple <see cref="Screen"/> in this folder.
        /// </summary>
        public NavigationType NavigationType
        {
            // Stored as an int in the property system and cast back, so a stored number with no
            // matching member still comes back as a NavigationType value.
            get => (NavigationType)GetPropertyValue<int>(nameof(NavigationType));
            set => SetPropertyValue((int)value, nameof(NavigationType));
        }
    }
}
