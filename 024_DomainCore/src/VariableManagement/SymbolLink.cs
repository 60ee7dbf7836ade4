using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    public class SymbolLink : PropertyObject
    {

        /// <summary>
        /// Returns the Id of SymbolLink
        /// </summary>
        internal int Id { get; set; }

        /// <summary>
        /// Gets the SymbolLink PortType
        /// </summary>
        public string PortType { get; set; }

        /// <summary>
        /// A null driver type is allowed; only the name is required.
        /// </summary>
        internal SymbolLink(string driverType, string name) : base(ObjectType.SymbolLink, driverType, name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
        }
    }
}
