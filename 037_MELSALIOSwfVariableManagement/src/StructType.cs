using System.Collections.Generic;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// A struct containing multiple members. These can be of any data type - elementary, array, enum, other structs.
    /// <para>
    /// With some caveats and current limitations VMS supports aligning and packing of struct members. The
    /// State Editor generates type definition files with the right parameters and intructions here are sufficient to
    /// create properly aligned structs. Remaining caveats and limitations are:
    /// </para>
    /// <list type="number">
    /// <item>Structs that contain other structs or arrays of structs are not supported for alignment.</item>
    /// <item>Only elementary and enum types are supported for alignment.</item>
    /// <item>Instances of structs (and arrays of structs) must be declared with alignment after the type declaration.  
    /// Alignment declariation is not supported when declaring struct type definitions.
    /// </item>
    /// </list>
    /// </summary>
    public class StructType : DataType
    {
        public new StructTypeId Id
        {
            // The getter returns null when the stored id is not a StructTypeId.
            get { return base.Id as StructTypeId; }
            set { base.Id = value; }
        }
        
        /// <summary>
        /// The child elements of this type
        /// </summary>
        public List<TypeFieldId> ChildElements { get; set; } = new List<TypeFieldId>();
    }
}
