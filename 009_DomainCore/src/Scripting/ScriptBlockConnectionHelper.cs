/*
 * Describes which connection points each script block type, subtype and named part exposes, and
 * uses those tables to tell which blocks start a chain and which blocks are reachable from a
 * trigger. Static tables are built once at type initialization. One maps (type, subtype) pairs to
 * part names, and the other maps (type, subtype, part) keys to point collections;
 * GetConnectionPoints resolves a key through fallbacks, and IsRootBlock builds on it. The graph
 * walks start from the root blocks of a section and follow each connection's Target through the
 * section collection, sharing a set of visited ids so each block is visited once per walk.
 * UpdateConnectedToTriggerProperty writes its results onto the blocks, while GetOrphanBlocksIds
 * only reads them.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Scripting
{
	internal static class ScriptBlockConnectionHelper
	{
		// [SYSTEM]
		// 	 [SUB_TYPE]
		// 		 [PART_NAME] -> ConnectionPointCollection
		private static readonly Dictionary<(Common.ScriptBlockType ScriptBlockType, string SubType), IList<string>> PartNames = GetPartNames();

		/// <summary>
		/// Parts list used when a (type, subtype) pair has no entry: only the unnamed whole-block
		/// part, written as the empty string.
		/// </summary>
		private static readonly IList<string> DefaultParts = ToReadOnlyCollection(string.Empty);
		/// <summary>
		/// Keyed by type, subtype and part; key equality treats null and empty strings alike, so
		/// entries registered without a subtype or part match lookups that pass either.
		/// </summary>
		private static readonly Dictionary<ConnectionCollectionKey, ConnectionPointCollection> DefaultConnectionPoints = CreateDefaultConnectionPoints();
		/// <summary>
		/// Point set returned for a named part that has no entry of its own: a single Bottom point.
		/// </summary>
		private static readonly ConnectionPointCollection PropertyPoints = CreatePropertyPoints();

		static Dictionary<ConnectionCollectionKey, ConnectionPointCollection> CreateDefaultConnectionPoints()
		{
			// Entries with only a type act as the fallback for every subtype of that type; entries
			// with a subtype or part take precedence.
			Dictionary<ConnectionCollectionKey, ConnectionPointCollection> defaultConnectionPoints = new();

			// TRIGGER
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Trigger), CreatePointCollection(Point(ConnectionPointPosition.Right)));

			// OPERATION
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Operation), CreatePointCollection(Point(ConnectionPointPosition.Left, true), Point(ConnectionPointPosition.Right)));
			// Only the "Operation" part of SetOperationResult has its own entry; the whole block
			// has none and resolves to the plain Operation entry (inward Left, then Right).
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Operation, "SetOperationResult", "Operation"), CreatePointCollection(Point(ConnectionPointPosition.Right, true)));

			// EXPRESSION
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Expression), CreatePointCollection(Point(ConnectionPointPosition.Bottom)));

			// LOGIC
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic), CreatePointCollection(Point(ConnectionPointPosition.Bottom)));
			// If and IfElse have the same block-level shape as Operation, and each of their action
			// parts gets a single outward Right point.
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic, "If"), CreatePointCollection(Point(ConnectionPointPosition.Left, true), Point(ConnectionPointPosition.Right)));
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic, "If", "IfActions"), CreatePointCollection(Point(ConnectionPointPosition.Right)));
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic, "IfElse"), CreatePointCollection(Point(ConnectionPointPosition.Left, true), Point(ConnectionPointPosition.Right)));
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic, "IfElse", "IfActions"), CreatePointCollection(Point(ConnectionPointPosition.Right)));
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Logic, "IfElse", "ElseActions"), CreatePointCollection(Point(ConnectionPointPosition.Right)));

			// VALUE
			defaultConnectionPoints.Add(Key(Common.ScriptBlockType.Value), CreatePointCollection(Point(ConnectionPointPosition.Bottom)));

			return defaultConnectionPoints;
		}

		static Dictionary<(Common.ScriptBlockType ScriptBlockType, string SubType), IList<string>> GetPartNames()
		{
			// The first name in each list is the empty string, which stands for the whole block,
			// so GetParts lists the block itself before its named parts.
			return new Dictionary<(Common.ScriptBlockType ScriptBlockType, string SubType), IList<string>>
			{
				{ (Common.ScriptBlockType.Operation, "SetOperationResult"), ToReadOnlyCollection(string.Empty, "Operation") },
				{ (Common.ScriptBlockType.Logic, "If"), ToReadOnlyCollection(string.Empty, "IfActions") },
				{ (Common.ScriptBlockType.Logic, "IfElse"), ToReadOnlyCollection(string.Empty, "IfActions", "ElseActions") }
			};
		}

		static IList<string> ToReadOnlyCollection(params string[] args) => Array.AsReadOnly(args);
		/// <summary>
		/// A null or empty part always counts as known; otherwise the part must be listed for the
		/// exact (type, subType) pair, so (Logic, "If", "ElseActions") is rejected while "IfElse"
		/// accepts that part.
		/// </summary>
		public static bool IsKnownPart(Common.ScriptBlockType type, string subType, string partName) => string.IsNullOrEmpty(partName) || PartNames.TryGetValue((type, subType), out var parts) && parts.Contains(partName);

		/// <summary>
		/// Example: (Logic, "IfElse") yields "", "IfActions", "ElseActions"; an unlisted pair such
		/// as (Trigger, "X") yields just "".
		/// </summary>
		public static IList<string> GetParts(Common.ScriptBlockType type, string subType) => subType == null
			? throw new ArgumentNullException(nameof(subType))
			: PartNames.TryGetValue((type, subType), out var parts)
				? parts
				: DefaultParts;

		static ConnectionCollectionKey Key(Common.ScriptBlockType type, string typeName = null, string partName = null) => new(type, typeName, partName);
		static ConnectionPoint Point(ConnectionPointPosition position, bool inward = false) => new(position, inward);

		static ConnectionPointCollection CreatePointCollection(params ConnectionPoint[] points)
		{
			var collection = new ConnectionPointCollection();

			// The same instance is returned to every caller that asks for this key, so the points
			// are added before Freeze is called.
			collection.AddRange(points);
			collection.Freeze();

			return collection;
		}

		static ConnectionPointCollection CreatePropertyPoints() => CreatePointCollection(Point(ConnectionPointPosition.Bottom));

		// --- PUBLIC ---

		public static ConnectionPointCollection GetConnectionPoints(Common.ScriptBlockType type, string typeName = null, string partName = null)
		{
			// Lookup order is the exact key, then the key with the subtype dropped, then a
			// default. Example: (Logic, "While") has no entry, so it falls back to the Logic entry
			// and gets one Bottom point. An unmatched part gets PropertyPoints, and an unmatched
			// whole block gets Empty.
			var isWholeBlock = string.IsNullOrEmpty(partName);

			if (isWholeBlock)
			{
				if (DefaultConnectionPoints.TryGetValue(Key(type, typeName), out var points)) { return points; }
				// The fallback is skipped when typeName is already empty, because the first lookup
				// was then the plain type key.
				if (!string.IsNullOrEmpty(typeName) && DefaultConnectionPoints.TryGetValue(Key(type), out points)) { return points; }
			}
			else
			{
				if (DefaultConnectionPoints.TryGetValue(Key(type, typeName, partName), out var points)) { return points; }
				// This key drops only the subtype; no such entry is registered here, so unmatched
				// parts end in PropertyPoints.
				if (!string.IsNullOrEmpty(typeName) && DefaultConnectionPoints.TryGetValue(Key(type, partName: partName), out points)) { return points; }
			}

			return isWholeBlock ? ConnectionPointCollection.Empty : PropertyPoints;
		}

		public static bool IsRootBlock(ScriptBlock scriptBlock)
		{
			if (scriptBlock == null)
			{
				throw new ArgumentNullException(nameof(scriptBlock));
			}

			// Triggers are always roots, and so are blocks with no connections at all.
			if (scriptBlock.ScriptObjectType == Common.ScriptBlockType.Trigger)
			{
				return true;
			}

			if (scriptBlock.Connections.Count == 0)
			{
				return true;
			}

			var connectionPoints = GetConnectionPoints(scriptBlock.ScriptObjectType, scriptBlock.ScriptTypeName);
			var hasConnectionPoints = connectionPoints.Count != 0;

			if (hasConnectionPoints)
			{
				// Only the first point decides. A Top or Right first point means the block is
				// treated as having no incoming point, so it is a root. A Left or Bottom first
				// point makes it a root only when nothing is connected at point index 0 of the
				// whole block. Example: an Operation block, whose first point is an inward Left,
				// stops being a root once something is attached at index 0.
				var firstPoint = connectionPoints[0];

				if (firstPoint.Position is ConnectionPointPosition.Top or ConnectionPointPosition.Right)
				{
					hasConnectionPoints = false;
				}
			}

			return !hasConnectionPoints || scriptBlock.Connections.GetByPointIndex(0, string.Empty) == null;
		}

		static IEnumerable<ScriptBlock> GetBlocksNotConnectedWithTrigger(IScriptSectionCollection sections, IScriptSection section)
		{
			if (sections == null)
			{
				throw new ArgumentNullException(nameof(sections));
			}

			if (section == null)
			{
				throw new ArgumentNullException(nameof(section));
			}

			// The arguments are checked in this plain method so the exceptions are thrown at the
			// call, because the iterator it calls runs only when it is enumerated.
			return GetBlocksNotConnectedWithTriggerCore(sections, section);
		}

		static IEnumerable<ScriptBlock> GetBlocksNotConnectedWithTriggerCore(IScriptSectionCollection sections, IScriptSection section)
		{
			// Shared across all roots of the section, so a block reachable from two roots is
			// yielded once.
			var processedIds = new HashSet<Guid>();

			// Check all script blocks in the script, find roots
			foreach (var rootBlock in section.Where(IsRootBlock))
			{
				processedIds.Add(rootBlock.UniqueId);

				// Trigger roots are recorded as processed but are neither yielded nor walked; only
				// non-trigger roots and the blocks they reach are reported.
				if (rootBlock.ScriptObjectType != Common.ScriptBlockType.Trigger)
				{
					yield return rootBlock;

					// Rule is not connected with trigger directly, but has connections
					// Check all connected rules and find rules, which are not connected with trigger but have connected rule
					if (rootBlock.Connections?.Count > 0)
					{
						foreach (var connectedBlock in GetBlocksNotConnectedWithTriggerCore(sections, rootBlock.Connections, processedIds))
						{
							yield return connectedBlock;
						}
					}
				}
			}
		}

		static IEnumerable<ScriptBlock> GetBlocksNotConnectedWithTriggerCore(IScriptSectionCollection sections, IConnectionsCollection connections, ISet<Guid> processedIds)
		{
			// Check all connected rules and find rules, which are not connected with trigger but have connected rule
			foreach (var targetId in connections.Select(c => c.Target))
			{
				// Add returns false for an id already seen, which both removes duplicates and
				// stops cycles.
				if (processedIds.Add(targetId))
				{
					var connectedBlock = sections[targetId];

					yield return connectedBlock;

					// Rule is not connected with trigger directly, but has connections
					// Check all connected rules and find rules, which are not connected with trigger but have connected rule
					if (connectedBlock.Connections?.Count > 1)
					{
						// Targets are followed further only when the connected block has more than
						// one connection; a block with exactly one connection is yielded, but its
						// connection is not walked from here.
						foreach (var block in GetBlocksNotConnectedWithTriggerCore(sections, connectedBlock.Connections, processedIds))
						{
							yield return block;
						}
					}
				}
			}
		}

		/// <summary>
		/// From root block (usually a condition) find all blocks (action sequence), that are connected with operation
		/// </summary>
		public static void UpdateConnectedToTriggerProperty(ScriptSectionCollection sections, IScriptSection section)
		{
			if (sections == null)
			{
				throw new ArgumentNullException(nameof(sections));
			}

			if (section == null)
			{
				throw new ArgumentNullException(nameof(section));
			}

			// Each root resets its own flag to false and is marked as a root; the computed flag
			// goes only to the blocks it reaches, so a trigger root itself keeps false.
			var processedIds = new HashSet<Guid>();

			foreach (var rootBlock in section.Where(IsRootBlock))
			{
				processedIds.Add(rootBlock.UniqueId);

				rootBlock.IsConnectedToTriggerWithOperation = false;
				rootBlock.IsRootBlock = true;

				// True only for a trigger whose "Actions" value can be read as a Guid.
				var isConnectedToTriggerWithOperation = rootBlock.ScriptObjectType == Common.ScriptBlockType.Trigger
														&& rootBlock.TryGetValue<Guid>("Actions", out _);

				if (rootBlock.Connections?.Count > 0)
				{
					UpdateConnectedToTriggerProperty(sections, rootBlock.Connections, processedIds, isConnectedToTriggerWithOperation);
				}
			}
		}

		static void UpdateConnectedToTriggerProperty(
			ScriptSectionCollection sections,
			IConnectionsCollection connections,
			ISet<Guid> processedIds,
			bool isConnectedToTriggerWithOperation
		)
		{
			foreach (var targetId in connections.Select(c => c.Target))
			{
				// The first root to reach a block decides its flag, because later roots find its
				// id already processed; blocks reached by no root keep their previous values.
				if (processedIds.Add(targetId))
				{
					var connectedBlock = sections[targetId];

					connectedBlock.IsConnectedToTriggerWithOperation = isConnectedToTriggerWithOperation;

					connectedBlock.IsRootBlock = false;

					// Rule is not connected with trigger directly, but has connections
					// Check all connected rules and find rules, which are not connected with trigger but have connected rule
					if (connectedBlock.Connections?.Count > 1)
					{
						// As in the enumerating walk, a block is followed further only when it has
						// more than one connection.
						UpdateConnectedToTriggerProperty(
							sections,
							connectedBlock.Connections,
							processedIds,
							isConnectedToTriggerWithOperation
						);
					}
				}
			}
		}
		/// <summary>
		/// Checks whether the strings are equal; null and empty strings are treated as equal.
		/// </summary>
		public static bool IsStringEquals(string str1, string str2) =>
			string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2) || string.Equals(str1, str2, StringComparison.Ordinal);

		/// <summary>
		/// unconnected block is a block that is not connected to a trigger, e.g. conditions that are not connected to any triggers. 
		/// </summary>
		public static bool HasAnyDisconnectedBlock(IScriptSection scriptSection) => scriptSection
			.Where(scriptBlock => scriptBlock.ScriptObjectType != Common.ScriptBlockType.Trigger)
			.Select(scriptBlock => scriptBlock.Connections.GetByPointIndex(0, null))
			.Any(previousObjConnection => previousObjConnection == null);

		public static ICollection<Guid> GetOrphanBlocksIds(IScriptSectionCollection sections)
		{
			if (sections == null)
			{
				throw new ArgumentNullException(nameof(sections));
			}

			// Each section is walked with its own visited set, and the ids from all sections are
			// gathered here through ToHashedSet. A null section in the collection makes
			// GetBlocksNotConnectedWithTrigger throw ArgumentNullException.
			return sections.SelectMany(section => GetBlocksNotConnectedWithTrigger(sections, section))
				.Select(b => b.UniqueId)
				.ToHashedSet();
		}

		internal static IList<ScriptBlock> GetActions(IScriptSectionCollection sections, ScriptBlock rootBlock)
		{
			// The root block is always the first entry, even when it has no "Actions" value.
			// Example: A→B→C with C lacking "Actions" gives [A, B, C]; if C pointed back to A, the
			// result would still be [A, B, C].
			List<ScriptBlock> actions = [rootBlock];
			var action = rootBlock;

			// This follows the "Actions" Guid chain and stops at the first missing value, non-Guid
			// value or unknown id. A chain that loops back stops before the repeated block.
			var visitedIds = new HashSet<Guid> { rootBlock.UniqueId };
			// action is reassigned inside the condition; when TryGetObject returns null the loop
			// ends, and that null is not used afterwards.
			while (action.GetValue("Actions") is Guid actionId
				&& visitedIds.Add(actionId)
				&& (action = sections.TryGetObject(actionId)) != null)
			{
				actions.Add(action);
			}

			return actions;
		}

		/// <summary>
		/// Lookup key for DefaultConnectionPoints; the Dictionary compares keys with the IEquatable
		/// Equals below, where a null and an empty subtype or part are equal.
		/// </summary>
		readonly struct ConnectionCollectionKey(Common.ScriptBlockType type, string subType = null, string partName = null) : IEquatable<ConnectionCollectionKey>
		{
			Common.ScriptBlockType Type { get; } = type;
			string SubType { get; } = subType;
			string PartName { get; } = partName;

			public override bool Equals(object obj) => base.Equals(obj);

			public bool Equals(ConnectionCollectionKey other) =>
				Type == other.Type
				&& ScriptBlockConnectionHelper.IsStringEquals(SubType, other.SubType)
				&& ScriptBlockConnectionHelper.IsStringEquals(PartName, other.PartName);

			/// <summary>
			/// Null is mapped to the empty string before hashing, so keys that compare equal
			/// through IsStringEquals also hash alike.
			/// </summary>
			public override int GetHashCode() => HashCode.Combine(Type, SubType ?? string.Empty, PartName ?? string.Empty);
		}
	}
}
