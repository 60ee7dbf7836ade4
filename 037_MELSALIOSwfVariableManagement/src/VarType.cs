/*
 * IEC 61131-3 declaration sections that an instance's variable can belong to.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public enum VarType
    {

        VAR = 0,
        VAR_INPUT = 1,
        VAR_OUTPUT = 2,
        VAR_INOUT = 3,
        VAR_GLOBAL = 4
    }
}
