using Domain.Core.Common;
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002
    /// <summary>
    /// Says which block type a connection accepts, with subtypes that are listed or excluded.
    /// </summary>
    public class ConnectionInfo : FreezableBase
    {
        private readonly FreezableCollection<string> _subTypes = new FreezableCollection<string>();

        private ScriptBlockType _type;

        private bool _exclude;

        /// <summary>
        /// Gets or sets the Screen Object type.
        /// </summary>
        public ScriptBlockType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether subtype is exclude or not.
        /// </summary>
        public bool Exclude
        {
            get => _exclude;
            set => SetProperty(ref _exclude, value);
        }

        /// <summary>
        /// Gets the sub types.
        /// </summary>
        public ICollection<string> SubTypes
        {
            // Has no setter; the collection is frozen together with this object.
            get => _subTypes;
        }

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride() => _subTypes.Freeze();
    }
#pragma warning restore CA1002
}
