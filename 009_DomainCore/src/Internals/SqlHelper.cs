using System;
using System.Collections.Generic;
using System.Linq;

using Domain.Core.Common;

namespace Domain.Core.Internals
{
	public static class SqlHelper
	{
		/// <summary>
		/// Check for SQL injection.
		/// WARNING: for legacy modules only. It incorrectly throws for ASCII characters that are not typical for sql injection attack.
		/// May stop throwing once all legacy modules are removed.
		/// </summary>
		/// <param name="input">Value to check.</param>
		/// <returns>Checked value.</returns>
		/// <exception cref="InvalidNameException">Thrown if sql injection detected.</exception>
		public static string CheckForSqlInjectionLegacy(string input)
		{
			// Null and empty input skip the check and are returned unchanged, so callers still
			// receive null for null.
			if (input?.Length > 0)
			{
				// The legacy set is only semicolon, comma and single quote, plus any run of two
				// hyphens; a single hyphen passes.
				if (input.IndexOfAny(UnsupportedCharsLegacy) >= 0 || input.Contains("--"))
				{
					throw new InvalidNameException("Possible sql injection detected.");
				}
			}
			return input;
		}

		/// <summary>
		/// Check for SQL injection.
		/// </summary>
		/// <param name="input">Value to check.</param>
		/// <returns>Checked value.</returns>
		/// <exception cref="InvalidNameException">Thrown if sql injection detected.</exception>
		public static string CheckForSqlInjection(string input)
		{
			if (input != null)
			{
				// Unlike the legacy check, an empty string is accepted here, and any single
				// hyphen, period or slash is rejected.
				if (input.Any(UnsupportedChars.Contains))
				{
					throw new InvalidNameException("Possible sql injection detected.");
				}
			}
			return input;
		}

		private static readonly char [] UnsupportedCharsLegacy = new [] { ';', ',', '\'' };

		/// <summary>
		/// The doubled backslash in the literal yields two backslash characters, which the set
		/// stores once.
		/// </summary>
		private static readonly HashSet<char> UnsupportedChars = new HashSet<char>(":*?<>|!@#%^()-.$]+&{}',;=/~`\\\\\"".ToCharArray());
	}
}
