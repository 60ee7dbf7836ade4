/*
 * Stores a required extension and, as static arrays read once from the platform, the characters
 * invalid in file names and in paths, for checking file-path values.
 */
using System.IO;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal partial class FilePathValidator : ValidatorBase
	{
		public string Extension { get; }

		public FilePathValidator(string extension, bool allowEmpty = false) : base(allowEmpty)
		{
			this.Extension = extension;
		}

		private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

		private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();
	}
}
