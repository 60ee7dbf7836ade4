/*
 * Typed device identifier on the Id base with a fixed type label; both constructors are internal.
 */
namespace MELSALIO.Swf.TopologyManagement
{
    public class DeviceId : Id, IHasTypeInfo
    {
        private const string TypeInfoValue = "Ids-DeviceId-V1";

        [TypeInfo(TypeInfoValue)]
        public string TypeInfo { get; } = TypeInfoValue;

        internal DeviceId(string id) : base(id)
        {
        }

        internal DeviceId() { }
    }
}
