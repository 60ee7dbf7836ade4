using System;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Lifecycle flags of an <see cref="ElementBase"/>, combined in one field.
	/// </summary>
	[Flags]
	internal enum ElementStates
	{
		/// <summary>Initialize has run and Cleanup has not run since.</summary>
		Initialized = 1,

		/// <summary>The element is arranged; cleared when it must be arranged again.</summary>
		Arranged = 2,

		/// <summary>The transforms have been seeded by the first arrange.</summary>
		ArrangedOnce = 4,

		/// <summary>An arrange is running.</summary>
		Arranging = 8,
	}
}
