using System;
using System.IO;
using System.Linq;

namespace Domain.Core.ValidationSystem.GenericValidators
{
	internal partial class DirectoryPathValidator
	{
		/// <summary>
		/// The path may hold no invalid path character, and every folder name after the root (such
		/// as "C:\") must be a valid file name; a blank path fails.
		/// </summary>
		protected override bool ValidateOverride(object value)
		{
			if (!(value is string path) || string.IsNullOrWhiteSpace(path) || path.IndexOfAny(InvalidChars) >= 0)
			{
				return false;
			}

			var root = Path.GetPathRoot(path) ?? string.Empty;
			return path.Substring(root.Length)
				.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
				.All(folderName => folderName.IndexOfAny(InvalidFileNameChars) < 0);
		}
	}
}
