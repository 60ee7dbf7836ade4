/*
 * Exposes a LicenseState, a settable IsOpc flag, edition checks, and validity and license checks
 * keyed by a target type string.
 */
namespace Domain.Core.Common
{
    /// <summary>
    ///  Application license state
    /// </summary>
    public interface IVersionLicenseState
    {
        bool IsOpc { get; set; }

        LicenseState ApplicationLicenseState { get; }

        bool IsExpress();

        bool IsProfessional();

        bool IsValid(string targetType);

        bool HasAnyLicenseState(string targetType);
    }
}
