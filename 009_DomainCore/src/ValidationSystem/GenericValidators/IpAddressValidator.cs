using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal class IpAddressValidator : ValidatorBase
	{
		private const char Separator = '.';

		public IpAddressValidator(bool allowEmpty = false) : base(allowEmpty)
		{
		}

		protected override bool ValidateOverride(object value)
		{
			if (!(value is string inputString))
			{
				return false;
			}

			if (inputString.Length > 15)
			{
				return false;
			}

			string[] parts = inputString.Split(new[] { Separator });
			// "1.2.3" gives three parts and "1.2.3.4.5" five; both fail here.
			if (parts.Length != 4)
			{
				return false;
			}

			foreach (string segment in parts)
			{
				if (!segment.TryParseToByte(out byte _))
				{
					return false;
				}
			}

			return true;
		}
	}
}
