using System;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents the <see cref="ObjectType.Screen"/> in an UI design.
    /// </summary>
    public class Screen : PropertyObject
    {
        internal Screen(string name) :
            base(ObjectType.Screen,
                null,
                name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        /// <summary>
        ///     Gets or sets the ScreenID.
        /// </summary>
        public int ScreenID
        {
            get => GetPropertyValue<int>(nameof(ScreenID));
            set => SetPropertyValue(value, nameof(ScreenID));
        }
    }
}
