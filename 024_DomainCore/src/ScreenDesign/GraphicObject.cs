using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a generic object that represents a <see cref="PropertySystem.Property"/> attached object.
    /// </summary>
    public class GraphicObject : PropertyObject
    {
        /// <summary>
        /// Starts at Default, and the individual option flags below read and write this one bit
        /// set.
        /// </summary>
        private GraphicObjectEditOption _options = GraphicObjectEditOption.Default;

        /// <summary>
        /// Unlike other objects, a graphic object needs a non-empty subtype as well as a name.
        /// </summary>
        internal GraphicObject(string name, string? subType) :
            base(ObjectType.GraphicObject, subType, name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (subType == null)
            {
                throw new ArgumentNullException(nameof(subType));
            }
            if (subType.Length == 0)
            {
                throw new ArgumentException("Value for 'subType' cannot be empty.", nameof(subType));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="GraphicObjectEditOption"/> of this object.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(GraphicObjectEditOption.Default)]
        public GraphicObjectEditOption Options
        {
            get => _options;
            // Going through SetProperty means every flag change raises a change for Options.
            set => SetProperty(ref _options, value, nameof(Options));
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can be moved in design mode.
        /// </summary>
        public bool IsMovable
        {
            get => HasOption(GraphicObjectEditOption.IsMovable);
            set => SetOption(GraphicObjectEditOption.IsMovable, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can be resized in design mode.
        /// </summary>
        public bool IsResizable
        {
            get => HasOption(GraphicObjectEditOption.IsResizable);
            set => SetOption(GraphicObjectEditOption.IsResizable, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can be rotated in design mode.
        /// </summary>
        public bool IsRotatable
        {
            get => HasOption(GraphicObjectEditOption.IsRotatable);
            set => SetOption(GraphicObjectEditOption.IsRotatable, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can be shown (visible) in design mode.
        /// </summary>
        public bool IsVisible
        {
            get => HasOption(GraphicObjectEditOption.IsVisible);
            set => SetOption(GraphicObjectEditOption.IsVisible, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object is a system object.
        /// </summary>
        /// <remarks>
        /// Once a sub object is marked as System, then all sub children of the sub object will be removed from
        /// the data.xml and hierarchy.xml and it will not be read nor saved in these two files. This property is
        /// designed to reduce the data.xml and hierarchy.xml size
        /// </remarks>
        public bool IsSystem
        {
            get => HasOption(GraphicObjectEditOption.IsSystem);
            set => SetOption(GraphicObjectEditOption.IsSystem, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can contain child graphic objects.
        /// </summary>
        /// <remarks>
        /// If an object is marked with "CanUserAddChildren" option, then the user can add children in
        /// this object by direct input of the children in the hierarchy.xml file.
        /// </remarks>
        public bool CanUserAddChildren
        {
            get => HasOption(GraphicObjectEditOption.CanUserAddChildren);
            set => SetOption(GraphicObjectEditOption.CanUserAddChildren, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the property for this object can be edited in design mode.
        /// </summary>
        public bool ArePropertiesEditable
        {
            get => HasOption(GraphicObjectEditOption.ArePropertiesEditable);
            set => SetOption(GraphicObjectEditOption.ArePropertiesEditable, value);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object can be removed in design mode.
        /// </summary>
        public bool IsRemovable
        {
            get => HasOption(GraphicObjectEditOption.IsRemovable);
            set => SetOption(GraphicObjectEditOption.IsRemovable, value);
        }

        /// <summary>
        /// Gets the actual width of the object.
        /// </summary>
        public int ActualWidth { get => _actualWidth; [Obsolete("Used only for watermark. Value is set from view during arrange.")] set => _actualWidth = value; }

        /// <summary>
        /// Gets the actual height of the object.
        /// </summary>
        public int ActualHeight { get => _actualHeight; [Obsolete("Used only for watermark. Value is set from view during arrange.")] set => _actualHeight = value; }

        /// <summary>
        /// Gets the desired width of the object.
        /// </summary>
        public int DesiredWidth { get; internal set; }

        /// <summary>
        /// Gets the desired height of the object.
        /// </summary>
        public int DesiredHeight { get; internal set; }

        private int _actualWidth;
        private int _actualHeight;

        private bool HasOption(GraphicObjectEditOption option)
        {
            // Requires all bits of the option to be set, not just any of them.
            return (_options & option) == option;
        }

        private void SetOption(GraphicObjectEditOption option, bool add)
        {
            if (add)
            {
                // Uses the Options property rather than the field, so the change goes through
                // SetProperty.
                Options |= option;
            }
            else
            {
                Options &= ~option;
            }
        }
    }
}
