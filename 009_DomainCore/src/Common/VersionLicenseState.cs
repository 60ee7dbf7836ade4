using Domain.Core.ValidationSystem;

namespace Domain.Core.Common
{
	/// <summary>
	/// The licence state of the application, which also answers the target validation's licence
	/// questions. The licence is issued and checked by the product's licensing, which is not part
	/// of these sources and is never stood in for: without a licence the state is None, so no
	/// edition is licensed and no target may be used.
	/// </summary>
	internal sealed class VersionLicenseState : IVersionLicenseState, ITargetLicenseValidator
	{
		public bool IsOpc { get; set; }

		public LicenseState ApplicationLicenseState => LicenseState.None;

		public bool IsExpress()
		{
			return ApplicationLicenseState == LicenseState.Express;
		}

		public bool IsProfessional()
		{
			return ApplicationLicenseState == LicenseState.Professional;
		}

		/// <summary>
		/// A target is valid under an edition licence; a trial or no licence validates none.
		/// </summary>
		public bool IsValid(string targetType)
		{
			return !string.IsNullOrEmpty(targetType) && (IsExpress() || IsProfessional());
		}

		bool ITargetLicenseValidator.IsOpc()
		{
			return IsOpc;
		}

		public bool HasAnyLicenseState(string targetType)
		{
			return !string.IsNullOrEmpty(targetType) && ApplicationLicenseState != LicenseState.None;
		}
	}
}
