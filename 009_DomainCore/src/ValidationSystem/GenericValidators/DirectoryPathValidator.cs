/*
 * Holds the allow-empty flag and the platform's invalid path and file-name characters, read once
 * into static arrays shared by every instance.
 */
using System.IO;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal partial class DirectoryPathValidator : ValidatorBase
	{
		public DirectoryPathValidator(bool allowEmpty = false) : base(allowEmpty)
		{
		}

		private static readonly char[] InvalidChars = Path.GetInvalidPathChars();

		private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
	}
}
