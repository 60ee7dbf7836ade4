/*
 * Tree node that describes one member of a UDT by name, data type, element type name, dimension
 * and size. Its Children list starts empty and stays mutable, so nested members can be added to
 * it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    [DebuggerDisplay("{Name} {DataType}")]
    internal class UdtChild
    {
        public UdtChild(string name, string dataType,string dimension, int stringLength, string elementTypeName)
        {
            Name = name;
            DataType = dataType;
            Dimension = dimension;
            // Size is taken from the stringLength argument.
            Size = stringLength;
            Children = new List<UdtChild>();
            ElementTypeName = elementTypeName;
        }
        public string Name { get; }
        public string DataType { get; }
        public string ElementTypeName { get; }
        public string Dimension { get; }
        public int Size { get; }
        public IList<UdtChild> Children { get; }
    }
}
