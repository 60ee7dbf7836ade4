/*
 * Builds the action model for script blocks that act on an on-screen graphic object: a picture
 * display, slide display, data display, trend graph, block trend or web browser. The operation
 * type passed at construction selects one builder. Each builder reads a BindingValue property from
 * the block, requires at least one binding source, and addresses the first source's ObjectFullName
 * under "Container" in PathParts. Missing required properties and empty binding sources raise
 * code-generation exceptions tied to the block, while some of the name mappings below throw
 * NotSupportedException on unknown values. No script info is produced.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
	[SuppressMessage("ReSharper", "CA1812", Justification = "Instantiated by the Autofac Configuration")]
	internal class GraphicObjectOperationGenerator : IScriptGenerator
	{
		/// <summary>
		/// Matched exactly against the six names in GetActionInfoInternalAsync. An unmatched value,
		/// null included, fails only when an action is requested.
		/// </summary>
		private readonly string _graphicObjectOperationType;

		public GraphicObjectOperationGenerator(string graphicObjectOperationType)
		{
			_graphicObjectOperationType = graphicObjectOperationType;
		}

		public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null)
			{
				throw new ArgumentNullException(nameof(scriptBlock));
			}

			if (screenOutput == null)
			{
				throw new ArgumentNullException(nameof(screenOutput));
			}

			// The completed task carries null, so this generator gives its caller no class or file
			// name.
			return Task.FromResult((object)null);
		}

		public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null)
			{
				throw new ArgumentNullException(nameof(scriptBlock));
			}

			if (screenOutput == null)
			{
				throw new ArgumentNullException(nameof(screenOutput));
			}

			// The null checks run here, outside any task, so they throw directly to the caller.
			// GetActionInfoInternalAsync is not async and its builders are synchronous, so their
			// exceptions also reach the caller directly rather than as a faulted task.
			return GetActionInfoInternalAsync(scriptBlock, screenOutput);
		}

		private Task<object> GetActionInfoInternalAsync(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			switch (_graphicObjectOperationType)
			{
				case "ChangePictureDisplay":
					return Task.FromResult(GetPictureDisplayOperationInfo(scriptBlock, screenOutput));

				case "ChangeSlideContentDisplay":
					return Task.FromResult(GetSlideContentDisplayOperationInfo(scriptBlock, screenOutput));

				case "ToggleDataDisplayKeypadVisibility":
					return Task.FromResult(GetDataDisplayOperationInfo(scriptBlock, screenOutput));

				case "ChangeTrendGraph":
					return Task.FromResult(GetTrendGraphOperationInfo(scriptBlock, screenOutput));

				case "RefreshBlockTrend":
					return Task.FromResult(GetBlockTrendOperationInfo(scriptBlock, screenOutput));

				case "PerformBrowserOperation":
					return Task.FromResult(GetWebBrowserOperationInfo(scriptBlock, screenOutput));

				default:
					throw CodeGenerationExceptionHelper.CreateException(_graphicObjectOperationType + " is not a valid Graphic Object Operation", scriptBlock as ScriptBlock, screenOutput);
			}
		}

		/// <summary>
		/// NavigationType is passed through as the function name unchanged, unlike the slide
		/// display, which maps it to a fixed method name.
		/// </summary>
		private static object GetPictureDisplayOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("PictureDisplay", out BindingValue pictureDisplayBindingValue))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "PictureDisplay", screenOutput);
			}

			if (!scriptBlock.TryGetValue("NavigationType", out string navigationType))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "NavigationType", screenOutput);
			}

			// A null or empty source list is rejected because the path needs an object name to
			// address.
			var bindingSources = pictureDisplayBindingValue.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			// Only the first binding source is used to build the path.
			var bindingSource = bindingSources.First();

			return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { FunctionName = navigationType }, OperationType = "ChangePictureDisplay" };
		}

		private static object GetSlideContentDisplayOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("SlideContentDisplay", out BindingValue slideContentDisplayBindingValue))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "SlideContentDisplay", screenOutput);
			}

			if (!scriptBlock.TryGetValue("NavigationType", out string navigationType))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "NavigationType", screenOutput);
			}

			var bindingSources = slideContentDisplayBindingValue.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			var bindingSource = bindingSources.First();

			return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { FunctionName = GetMatchingLuaMethodForNavigationType(navigationType) }, OperationType = "ChangeSlideContentDisplay" };
		}

		/// <summary>
		/// Only "Next" and "Previous" are accepted, giving "nextContent" and "previousContent"; any
		/// other value throws NotSupportedException rather than a code-generation exception.
		/// </summary>
		private static string GetMatchingLuaMethodForNavigationType(string navigationType)
		{
			switch (navigationType)
			{
				case "Next":
					return "nextContent";

				case "Previous":
					return "previousContent";

				default:
					throw new NotSupportedException("navigationType is not of the expected type");
			}
		}

		/// <summary>
		/// Needs only the DataDisplay binding; the action is always a "ModeChange" call reported as
		/// "DisplayInputModeChange".
		/// </summary>
		private static object GetDataDisplayOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("DataDisplay", out BindingValue dataDisplayValue))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "DataDisplay", screenOutput);
			}

			var bindingSources = dataDisplayValue.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			var bindingSource = bindingSources.First();

			return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { FunctionName = "ModeChange" }, OperationType = "DisplayInputModeChange" };
		}

		private static object GetTrendGraphOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("TrendGraph", out BindingValue trendGraphProperty))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "TrendGraph", screenOutput);
			}

			if (!scriptBlock.TryGetValue("ModeChangeAction", out string trendGraphModeChangeAction))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "ModeChangeAction", screenOutput);
			}

			var bindingSources = trendGraphProperty.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			var bindingSource = bindingSources.First();

			// The direction argument is 1 for the "new" variants and -1 for the "past" ones. For
			// example, "MoveToPastDataPoint" with Point 5 gives moveCursor with Direction -1 and
			// Index 5. Any other action value, null included, becomes a plain ModeChange that
			// reads neither Point nor Time.
			switch (trendGraphModeChangeAction)
			{
				case "MoveToNewDataPoint":
					return GetTrendGraphInfoForMoveCursor(scriptBlock, bindingSource.ObjectFullName, 1, screenOutput);

				case "MoveToPastDataPoint":
					return GetTrendGraphInfoForMoveCursor(scriptBlock, bindingSource.ObjectFullName, -1, screenOutput);

				case "MovePlotToNewTime":
					return GetTrendGraphInfoForMovePlot(scriptBlock, bindingSource.ObjectFullName, 1, screenOutput);

				case "MovePlotToPastTime":
					return GetTrendGraphInfoForMovePlot(scriptBlock, bindingSource.ObjectFullName, -1, screenOutput);

				default:
					return GetTrendGraphInfoForModeChange(bindingSource.ObjectFullName);
			}
		}

		private static object GetTrendGraphInfoForModeChange(string trendGraphName)
		{
			return new { PathParts = new[] { "Container", trendGraphName }, Action = new { FunctionName = "ModeChange" }, OperationType = "TrendGraph" };
		}

		private static object GetTrendGraphInfoForMoveCursor(PropertyObject scriptBlock, string trendGraphName, int direction, ScreenOutput screenOutput)
		{
			// Point must be present as an int, and its value goes straight into Index with no
			// range check.
			if (!scriptBlock.TryGetValue("Point", out int trendGraphDataPoint))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Point", screenOutput);
			}

			return new { PathParts = new[] { "Container", trendGraphName }, Action = new { FunctionName = "moveCursor", Direction = direction, Index = trendGraphDataPoint }, OperationType = "TrendGraph" };
		}

		private static object GetTrendGraphInfoForMovePlot(PropertyObject scriptBlock, string trendGraphName, int direction, ScreenOutput screenOutput)
		{
			// Time and TimeUnit are both required; Time is sent as given and TimeUnit as its
			// integer constant.
			if (!scriptBlock.TryGetValue("Time", out int trendGraphTime))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Time", screenOutput);
			}

			if (!scriptBlock.TryGetValue("TimeUnit", out string trendGraphTimeUnit))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "TimeUnit", screenOutput);
			}

			var intTrendGraphTimeUnit = GetIntegerTimeUnitEquivalent(trendGraphTimeUnit);

			return new { PathParts = new[] { "Container", trendGraphName }, Action = new { FunctionName = "movePlot", Direction = direction, Time = trendGraphTime, TimeUnit = intTrendGraphTimeUnit }, OperationType = "TrendGraph" };
		}

		/// <summary>
		/// The match is exact: "Second", "Minutes" and "Hour" pick their constants, and every other
		/// string, null included, yields the day constant instead of an error.
		/// </summary>
		private static int GetIntegerTimeUnitEquivalent(string timeUnit)
		{
			switch (timeUnit)
			{
				case "Second":
					return ScriptBlockConstants.GraphicObjectOperation.IntSecond;

				case "Minutes":
					return ScriptBlockConstants.GraphicObjectOperation.IntMinute;

				case "Hour":
					return ScriptBlockConstants.GraphicObjectOperation.IntHour;

				default:
					return ScriptBlockConstants.GraphicObjectOperation.IntDay;
			}
		}

		private static object GetBlockTrendOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("BlockTrend", out BindingValue blockTrendBindingValue))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "BlockTrend", screenOutput);
			}

			// An absent or empty Channels value is treated as "0", which sends the call down the
			// no-channel-list branch below.
			if (!scriptBlock.TryGetValue("Channels", out string blockTrendChannels) || string.IsNullOrEmpty(blockTrendChannels))
			{
				blockTrendChannels = "0";
			}

			if (!scriptBlock.TryGetValue("DrawMode", out string blockTrendDrawMode))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "DrawMode", screenOutput);
			}

			// "ClearAndDraw" is the only draw mode that gets renamed; any other value is used as
			// the function or method name as it stands.
			if (blockTrendDrawMode == "ClearAndDraw")
			{
				blockTrendDrawMode = "ClearDraw";
			}

			var bindingSources = blockTrendBindingValue.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			var bindingSource = bindingSources.First();

			// Split keeps each piece as written, so "1,2" yields {"1","2"} while "1, 2" yields
			// {"1"," 2"}. The "0" test compares whole pieces only.
			var splitBlockTrendChannels = blockTrendChannels.Split(',');

			// Any piece equal to "0" overrides the rest. For example, "2,0" emits just the
			// draw-mode call under FunctionName, while "1,3" goes on to send channels 1 and 3 with
			// the draw mode under MethodName.
			if (splitBlockTrendChannels.Contains("0"))
			{
				return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { FunctionName = blockTrendDrawMode }, OperationType = "BlockTrend" };
			}

			var intBlockTrendChannels = GetIntegerEquivalentOfChannels(splitBlockTrendChannels);
			return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { MethodName = blockTrendDrawMode, Channels = intBlockTrendChannels }, OperationType = "BlockTrend" };
		}

		/// <summary>
		/// Being an iterator, this method parses nothing when called. Each piece is parsed only
		/// when whoever consumes the returned Channels sequence enumerates it, so a bad piece such
		/// as "x" throws NotSupportedException at that point, after any earlier pieces have been
		/// yielded.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<int> GetIntegerEquivalentOfChannels(string[] splitChannels)
		{
			foreach (var str in splitChannels)
			{
				if (!str.TryParseToInt32(out var result))
				{
					throw new NotSupportedException("Channels property is not of the required format");
				}

				yield return result;
			}
		}

		private static object GetWebBrowserOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("WebBrowser", out BindingValue webBrowserBindingValue))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "WebBrowser", screenOutput);
			}

			if (!scriptBlock.TryGetValue("Operation", out string operation))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Operation", screenOutput);
			}

			var bindingSources = webBrowserBindingValue.BindingSources;
			if (bindingSources == null ||
				bindingSources.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			}

			var bindingSource = bindingSources.First();

			// A null Operation value falls back to "Refresh".
			var actualOperation = operation ?? "Refresh";
			// "Refresh" becomes "reload"; any other operation is only lower-cased, so "Forward"
			// becomes "forward". The comparison is case-sensitive, so "refresh" stays "refresh"
			// rather than becoming "reload".
			var finalOperation = actualOperation == "Refresh" ? "reload" : actualOperation.ToLowerInvariant();

			return new { PathParts = new[] { "Container", bindingSource.ObjectFullName }, Action = new { FunctionName = finalOperation }, OperationType = "WebBrowser" };
		}
	}
}
