using System.Collections.Generic;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Declares a new new type as an array of elements of a type.
    /// For <c>ARRAY[]</c> only a SINGLE DIMENSION is permitted. 
    /// </summary>
    /// <remarks>Keep in mind that <c>STRING</c> is of type <c>ARRAY[0..79] OF CHAR</c> 
    /// but this should not be instantiated like this.</remarks>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.DataType" />
    public class ArrayType : DataType
    {
        /// <summary>
        /// The getter returns null when the stored id is not an ArrayTypeId.
        /// </summary>
        public new ArrayTypeId Id
        { 
            get { return base.Id as ArrayTypeId; }
            set { base.Id = value; }
        }

        /// <summary>
        /// One Range per dimension. The summary allows a single dimension only; this list has no
        /// default and may be null.
        /// </summary>
        public List<Range> Dimensions { get; set; }

        /// <summary>
        /// The type of each element.
        /// </summary>
        public DataTypeId ElementDataTypeId { get; set; }
    }
}
