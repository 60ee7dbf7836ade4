/*
 * License checks for Express, Professional, OPC, or a given target type.
 */
namespace Domain.Core.ValidationSystem
{
	public interface ITargetLicenseValidator
    {
        bool IsExpress();

        bool IsProfessional();

        bool IsValid(string targetType);

        bool IsOpc();
    }
}
