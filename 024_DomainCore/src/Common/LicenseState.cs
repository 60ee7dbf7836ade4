/*
 * Lists license levels, and None, the first member, is the default value.
 */
namespace Domain.Core.Common
{
    public enum LicenseState
    {
        None,
        Trial,
        Express,
        Professional,
    }
}
