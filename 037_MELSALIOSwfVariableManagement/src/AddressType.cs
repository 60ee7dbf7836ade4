/*
 * Says how an instance's address is given: not at all, as a located address, or as a network
 * address.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public enum AddressType
    {
        None = 0,
        Located = 1,
        NetworkAddress = 2
    }
}
