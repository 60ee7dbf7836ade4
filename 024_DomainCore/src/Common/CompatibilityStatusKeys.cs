/*
 * Compatibility keys: None is 0 and HiLoStatusBehavior is 1, so Is3_3_120OrLess and
 * AlarmShouldUpDate follow as 2 and 3.
 */
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.Common
{
    public enum CompatibilityStatusKeys
    {
        None = 0,
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Case of the case name reflects the case of the key from the xml file.")]
        HiLoStatusBehavior = 1,
        Is3_3_120OrLess,
        AlarmShouldUpDate
    }
}
