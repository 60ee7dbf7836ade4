/*
 * A member of a struct or POU type. It refers to its own type and records an order index and a
 * byte offset.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class TypeField : BaseType
    {
        public new TypeFieldId Id
        {
            get { return base.Id as TypeFieldId; }
            set { base.Id = value; }
        }

        public BaseTypeId TypeId { get; set; }

        public uint IndexOrder { get; set; }

        public int ByteOffset { get; set; }
    }
}
