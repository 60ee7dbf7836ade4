using System.Collections.Generic;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Represents a collection of elements
    /// <see cref="IdentifiedObject"/> objects  the collection of which is defined  by this class.
    /// For example: The elements on a graphic or the Instances and Types of a library.
    /// </summary>
    public class Group : IdentifiedObject
    {
        /// <summary>
        /// Hides the base Id with a typed view. The getter returns null when the stored id is not a
        /// GroupId.
        /// </summary>
        public new GroupId Id
        {
            get { return base.Id as GroupId; }
            internal set { base.Id = value; }
        }

        /// <summary>
        /// Holds ids of any identified object, so one group can mix instances, types and other
        /// groups. It starts empty, never null.
        /// </summary>
        public List<IdentifiedObjectId> ElementIds { get; set; } = new List<IdentifiedObjectId>();
    }
}
