/*
 * Selects which attribute of an instance element a data lookup returns.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public enum InstanceAttribute
    {
        Value = 0,
        Comment = 1,
        Address = 2
    }
}
