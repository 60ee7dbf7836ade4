using System.Collections.Generic;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// PROGRAMS, FUNCTION_BLOCK  and FUNCTIONS types
    /// These are not referenced via generic instances (everywhere)
    /// </summary>
    public class PouType : BaseType
    {
        /// <summary>
        /// The getter returns null when the stored id is not a PouTypeId.
        /// </summary>
        public new PouTypeId Id
        {
            get { return base.Id as PouTypeId; }
            set{ base.Id = value; }
        }

        /// <summary>
        /// Ids of the program unit's fields. It starts empty, never null.
        /// </summary>
        public List<TypeFieldId> ChildElements { get; set; } = new List<TypeFieldId>();
    }
}
