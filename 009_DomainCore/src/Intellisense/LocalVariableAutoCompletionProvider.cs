/*
 * Supplies auto-completion suggestions for local variables in screen-bound expressions, starting
 * from the "$Local" keyword. The outer provider states which binding types it serves and, for each
 * request, creates a core object that does the work. The core splits the normalized identifier
 * into parts and decides whether to offer the keyword, matching variable names, or the properties
 * of one named variable. Variable lookups go through a local-variable service and property status
 * through a condition checker, both obtained for the request's store and screen. Array variables
 * also contribute their element entries, grouped under the parent's name.
 */
using static Bellero.Shared.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;

namespace Domain.Core.Intellisense
{
	internal partial class LocalVariableAutoCompletionProvider: AutoCompletionProviderBase
	{
		#region Constructors

		public LocalVariableAutoCompletionProvider(IServiceFactory serviceFactory)
		{
			_serviceFactory = serviceFactory ?? throw ArgumentNull(nameof(serviceFactory));
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Each call builds a fresh core bound to this request and info, so no per-request state is
		/// kept on the provider itself.
		/// </summary>
		protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
				=> new LocalVariableAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);

		public override bool CanUseInStore(StoreType storeType) => true;

		public override string ProviderName => "LocalVariable";

		public override bool RequireScreenContext() => true;

		/// <summary>
		/// Only the six binding types listed below are accepted; any other type returns false.
		/// </summary>
		public override bool CanUseWithBindingType(Core.BindingSystem.BindingType bindingType)
		{
			switch (bindingType)
			{
				case Core.BindingSystem.BindingType.LanguageTableLocalId:
				case Core.BindingSystem.BindingType.LocalVariable:
				case Core.BindingSystem.BindingType.Variable:
				case Core.BindingSystem.BindingType.Expression:
				case Core.BindingSystem.BindingType.IFrame:
				case Core.BindingSystem.BindingType.Execute:
					return true;
				default:
					return false;
			}
		}
		#endregion

		#region Private Section

		private readonly IServiceFactory _serviceFactory;
		/// <summary>
		/// IsLocalVariableIdentifier compares parts only against the first entry here.
		/// </summary>
		private static readonly string[] Keywords = { "$Local" };

		private sealed partial class LocalVariableAutoCompletionProviderCore: AutoCompletionProviderCore
		{
			#region Fields

			private readonly ILocalVariableService _service;
			private readonly IConditionChecker _conditionChecker;
			private readonly Guid _screenId;

			#endregion

			#region Constructors

			public LocalVariableAutoCompletionProviderCore(IServiceFactory serviceFactory,
				AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
				: base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
			{
				_service = serviceFactory.GetService<ILocalVariableService>(autoCompletionRequest.StoreInfo, autoCompletionRequest.ScreenId);
				_conditionChecker = serviceFactory.GetService<IConditionChecker>(autoCompletionRequest.StoreInfo, autoCompletionRequest.ScreenId);
				// The screen id is needed later to build the ObjectInfo for property lookups; a
				// null id makes construction fail with InvalidOperationException after both
				// services have already been fetched.
				if (autoCompletionRequest.ScreenId == null)
					throw new InvalidOperationException("Screen Id is required.");
				_screenId = autoCompletionRequest.ScreenId.Value;
			}

			#endregion

			#region Public Methods

			public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
			{
				// Suggestions are produced only when the request allows LocalVariable-binding items;
				// otherwise null means this provider contributes nothing.
				if (!AutoCompletionHelper.CanIncludeItems(AutoCompletionRequest, Core.BindingSystem.BindingType.LocalVariable))
					return null;
				// With nothing typed yet, the keyword list is offered unfiltered (null search
				// text).
				if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
					return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, null, AutoCompletionRequest.IdentifiersToInclude);
				// A null parse result means the text does not start with a prefix of the keyword
				// or has too many parts, so no suggestions are given.
				var parseResult = ParseText(AutoCompletionInfo.NormalizedIdentifier);
				if (parseResult == null)
					return null;
				if (parseResult.ShowKeyword)
					return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, parseResult.SearchText, AutoCompletionRequest.IdentifiersToInclude);
				if (parseResult.ShowProperties)
					return AutoCompletionRequest.ExcludeProperties ? null : await GetPropertyItems(parseResult, cancellationToken).ConfigureAwait(false);
				return await GetLocalVariableAutoCompletionListAsync(parseResult, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
			}

			#endregion

			#region Private Methods

			/// <summary>
			/// Maps the part count to an intent: one part gives keyword completion over the whole
			/// text; two parts, such as "$Local" and "co", search variable names starting with
			/// "co"; three parts, such as "$Local", "x" and "le", list properties of x filtered by
			/// "le"; four parts, such as "$Local", "arr", "2" and "le", target the variable named
			/// "arr[2]".
			/// </summary>
			private static LocalVariableParseResult ParseText(string searchText)
			{
				var items = searchText.SplitPropertyNames();
				if (items.Length == 1)
					return new LocalVariableParseResult { ShowKeyword = true, SearchText = searchText, };
				// Any prefix of the keyword passes here, so "$Lo" is treated like "$Local".
				if (!IsLocalVariableIdentifier(items[0]) || items.Length > 4)
					return null;
				if (items.Length == 2)
					return new LocalVariableParseResult { ObjectType = ObjectType.Variable, SearchText = items[1] };
				var variableName = items.Length == 4 ? $"{items[1]}[{items[2]}]" : items[1];
				return new LocalVariableParseResult { ObjectType = ObjectType.Variable, VariableName = variableName, SearchText = items.Last(), ShowProperties = true };
			}

			private async Task<ICollection<AutoCompletionItem>> GetPropertyItems(LocalVariableParseResult parseResult, CancellationToken cancellationToken)
			{
				// Takes the first variable whose name matches exactly; a missing variable or an
				// array yields null, so properties are listed only for non-array variables.
				var variable = await _service.GetByFilterAsync<LocalVariable>(e => e.Name == parseResult.VariableName, cancellationToken: cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
				if (variable == null || variable.IsArray)
					return null;
				var info = new ObjectInfo(ObjectType.Variable,  null, variable.UniqueId, _screenId);
				var properties = await _conditionChecker.GetPropertiesWithStatusAsync(info, AutoCompletionRequest.StoreInfo).ConfigureAwait(false);
				return AutoCompletionHelper.FilterAndCreatePropertyItems(PropertyDefinitionStore, ObjectType.Variable, null, parseResult.SearchText, properties);
			}

			/// <summary>
			/// Runs in two passes: first the top-level variables (no parent) whose names match the
			/// search text as a prefix, remembering which are arrays, then the elements of those
			/// arrays.
			/// </summary>
			private async IAsyncEnumerable<AutoCompletionItem> GetLocalVariableAutoCompletionListAsync(ParseResult parseResult, [EnumeratorCancellation] CancellationToken cancellationToken = default)
			{
				var type = ObjectType.Variable.ToString();
				// Maps each matched array's id to its name so every element can be tagged with its
				// parent's name; Add throws if an id repeats.
				var listOfArrays = new Dictionary<Guid, string>();
				await foreach (var info in _service.GetByFilterAsync<LocalVariable, VInfo>(e => e.ParentId == null && EF.Functions.LikeEx(e.Name, parseResult.SearchText + "%"), e => new VInfo { Id = e.UniqueId, IsArray = e.IsArray, Name = e.Name }, cancellationToken: cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
				{
					yield return new AutoCompletionItem(info.Name, type);
					if (info.IsArray)
						listOfArrays.Add(info.Id, info.Name);
				}
				// When no arrays matched, the second query is skipped.
				if (listOfArrays.Count <= 0)
					yield break;
				var ids = listOfArrays.Keys;
				// Elements are not filtered by the search text, so every element of each matched
				// array is returned, ordered first by the parent's name and then by its own Order.
				await foreach (var info in _service.GetByFilterAsync<LocalVariable, VInfo>(e => e.ParentId != null && ids.Contains(e.ParentId.Value), e => new VInfo {Id = e.ParentId.Value, Name = e.Name, Order = e.Order }, cancellationToken: cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
					yield return new AutoCompletionItem(info.Name, type) { PrimaryOrderKey = listOfArrays[info.Id], SecondaryOrder = info.Order };
			}

			/// <summary>
			/// Ordinal prefix test against the keyword: "$Lo" matches, "$local" does not.
			/// </summary>
			private static bool IsLocalVariableIdentifier(string part) => Keywords[0].StartsWith(part, StringComparison.Ordinal);
			
			#endregion
		}

		private sealed class LocalVariableParseResult : ParseResult
		{
			public string VariableName { get; set; }
		}

		/// <summary>
		/// Projection target for both queries; Id holds the variable's own id in the first query
		/// but the parent's id in the second.
		/// </summary>
		private sealed class VInfo
		{
			public Guid Id { get; set; }
			
			public bool IsArray { get; set; }
			
			public string Name { get; set; }
			
			public long Order { get; set; }
		}

		#endregion
	}
}
