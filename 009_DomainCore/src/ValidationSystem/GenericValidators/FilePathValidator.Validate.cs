using System;
using System.IO;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal partial class FilePathValidator
	{
		/// <summary>
		/// The path may hold no invalid path character and must end in a valid, non-blank file
		/// name. With an extension set, the file's extension must match it without regard to case
		/// or a leading dot, so "csv" and ".csv" both accept "Data.CSV".
		/// </summary>
		protected override bool ValidateOverride(object value)
		{
			if (!(value is string path) || path.IndexOfAny(InvalidPathChars) >= 0)
			{
				return false;
			}

			var fileName = Path.GetFileName(path);
			if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(InvalidChars) >= 0)
			{
				return false;
			}

			return string.IsNullOrEmpty(Extension)
				|| string.Equals(Path.GetExtension(fileName).TrimStart('.'), Extension.TrimStart('*', '.'), StringComparison.OrdinalIgnoreCase);
		}
	}
}
