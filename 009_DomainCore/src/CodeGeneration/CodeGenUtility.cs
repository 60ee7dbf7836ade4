/*
 * Gives each variable Guid a stable integer id, kept in a shared static map until ClearIds empties
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.CodeGeneration
{
	internal static class CodeGenUtility
	{
		private static readonly Dictionary<Guid, int> Variables = new Dictionary<Guid, int>();

		internal static int GetVariableId(Guid variableUniqueId)
		{
			if (Variables.TryGetValue(variableUniqueId, out var id))
				return id;

			var variableId = 0;
			// New ids are the current maximum plus one: the first gets 1, and after ids 1 to 3 the
			// next is 4.
			if (Variables.Any())
				variableId = Variables.Max(x => x.Value);

			Variables.Add(variableUniqueId, ++variableId);
			return variableId;
		}

		internal static void ClearIds()
		{
			Variables.Clear();
		}
	}
}
