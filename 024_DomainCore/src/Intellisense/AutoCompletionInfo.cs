using System;
using Domain.Core.PropertySystem;

namespace Domain.Core.Intellisense
{
	/// <summary>
	/// Stores auto completion parameters.
	/// </summary>
	public class AutoCompletionInfo
	{
		/// <summary>
		/// Gets the trimmed identifier name ahead of typed '.' character.
		/// </summary>
		/// <value>
		/// The identifier name.
		/// </value>
		public string IdentifierName { get; }

		/// <summary>
		/// Gets the position of the text caret as indicated by the selection start character index.
		/// </summary>
		/// <value>
		/// The completion position.
		/// </value>
		public int CompletionPosition { get; }

		/// <summary>
		/// Gets the current identifier before cursor converted settings to '0' index.
		/// </summary>
		/// <value>
		/// The normalized identifier.
		/// </value>
		public string NormalizedIdentifier { get; }

        /// <summary>
        /// Gets the current identifier before cursor.
        /// </summary>
        /// <value>
        /// The normalized identifier.
        /// </value>
        public string NonZeroBasedIndexIdentifier { get; }

        /// <summary>
        /// Both identifier forms come from the same argument: NonZeroBasedIndexIdentifier keeps it
        /// as passed, and NormalizedIdentifier replaces each ArrayIndirectChar with '0'. A null
        /// argument gives null for both.
        /// </summary>
        public AutoCompletionInfo(string identifierName, string normalizedIdentifier, int completionPosition)
		{
			IdentifierName = identifierName;
			CompletionPosition = completionPosition;
            NonZeroBasedIndexIdentifier = normalizedIdentifier;
			NormalizedIdentifier = normalizedIdentifier?.Replace(PropertyExtensions.ArrayIndirectChar, '0');
		}
	}
}
