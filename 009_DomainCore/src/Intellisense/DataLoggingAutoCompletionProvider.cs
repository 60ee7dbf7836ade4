/*
 * Suggests the $DataLogging keyword, logging group names and logging group properties for
 * identifiers typed in project-store bindings of the Logging or Expression type. The outer
 * provider holds the service factory and builds a per-request core that resolves an
 * ILoggingService for the request's store. ParseText splits the normalized identifier into parts
 * and picks one of three paths: filtering the keyword, a prefix query on group names, or property
 * items for the data logging object type once a group segment is present and that group exists. A
 * null list is returned when the keyword is rejected or properties are excluded.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.Internals;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Intellisense
{
    internal class DataLoggingAutoCompletionProvider : AutoCompletionProviderBase
    {
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// The single allowed root keyword, used both to offer completions and to validate the
        /// first identifier part.
        /// </summary>
        private static readonly string[] Keywords = new string[] { "$DataLogging" };

        public override string ProviderName
        {
            get
            {
                return "DataLogging";
            }
        }

        internal DataLoggingAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return (storeType == StoreType.Project);
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            return bindingType == BindingType.Logging || bindingType == BindingType.Expression;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            return new DataLoggingAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed class DataLoggingAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            private readonly ILoggingService _service;

            public DataLoggingAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
                : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                _service = serviceFactory.GetService<ILoggingService>(autoCompletionRequest.StoreInfo);
            }

            /// <summary>
            /// An empty identifier offers the keyword unfiltered (null search text), limited by the
            /// request's identifiers to include.
            /// </summary>
            public async override Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(
                        Keywords,
                        null,
                        AutoCompletionRequest.IdentifiersToInclude);
                }

                var parseResult = ParseText(AutoCompletionInfo.NormalizedIdentifier);
                if (parseResult == null)
                {
                    return null;
                }

                // Checked before branching, so a property path with ExcludeProperties set yields
                // null without any database query.
                if (parseResult.ShowProperties && AutoCompletionRequest.ExcludeProperties)
                {
                    return null;
                }

                if (parseResult.ShowKeyword)
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(
                        Keywords,
                        parseResult.SearchText,
                        AutoCompletionRequest.IdentifiersToInclude);
                }
                else if (parseResult.ShowProperties)
                {
                    if (AutoCompletionRequest.ExcludeProperties)
                    {
                        return null;
                    }

                    return await GetLoggingGroupPropertyItems(parseResult, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    return await GetLoggingGroupNames(parseResult, cancellationToken).ConfigureAwait(false);
                }
            }

            /// <summary>
            /// Examples by part count: one part, e.g. "$Data", shows the keyword filtered by the
            /// whole text. Two parts, the keyword then "Gr", searches for group names starting with
            /// "Gr". Three or more parts, the keyword then "G1" and "Va", set GroupName to "G1" and
            /// rejoin the parts from index 2 as the property search text. When more than one part
            /// exists and the first part is not an allowed keyword, the result is null.
            /// </summary>
            private LoggingParseResult ParseText(string text)
            {
                var parts = text.SplitPropertyNames();
                // parts[0] is read before the length check, so SplitPropertyNames must return at
                // least one element.
                var keyword = parts[0];
                if (parts.Length == 1)
                {
                    return new LoggingParseResult
                    {
                        ShowKeyword = true,
                        SearchText = text,
                    };
                }
                else if (!IsValidKeyword(keyword))
                {
                    return null;
                }

                var result = new LoggingParseResult();
                if (parts.Length > 2)
                {
                    result.GroupName = parts[1];
                    result.ShowProperties = true;
                    result.SearchText = parts.CombinePropertyNames(2);
                }
                else
                {
                    result.SearchText = parts[1];
                }

                return result;
            }

            private bool IsValidKeyword(string keyword)
            {
                return AutoCompletionHelper.IsKeywordAllowed(Keywords, keyword, AutoCompletionRequest);
            }

            /// <summary>
            /// Runs a prefix query on group names with a trailing % wildcard and projects only the
            /// Name column. Each name becomes an object-kind item typed as DataLogging.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetLoggingGroupNames(LoggingParseResult parseResult, CancellationToken cancellationToken)
            {
                var typeName = ObjectType.DataLogging.ToString();
                return await _service
                    .GetByFilterAsync<LoggingGroup, string>(
                        a => EF.Functions.LikeEx(a.Name, parseResult.SearchText + '%'),
                        a => a.Name,
                        cancellationToken)
                    .Select(name => new AutoCompletionItem(name, typeName, Kind.Obj))
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            /// <summary>
            /// The group name must match exactly, and the query projects a constant true, so
            /// AnyAsync only tests existence. The offered properties come from the definition store
            /// for the DataLogging object type, not from the named group, so every existing group
            /// gets the same list. A missing group yields null.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetLoggingGroupPropertyItems(LoggingParseResult parseResult, CancellationToken cancellationToken)
            {
                var itemNameExist = await _service
                    .GetByFilterAsync<LoggingGroup, bool>(
                        g => g.Name == parseResult.GroupName,
                        g => true,
                        cancellationToken)
                    .AnyAsync(cancellationToken)
                    .ConfigureAwait(false);

                return !itemNameExist
                    ? null
                    : AutoCompletionHelper.FilterAndCreatePropertyItems(
                        PropertyDefinitionStore, ObjectType.DataLogging, null, parseResult.SearchText);
            }
        }

        /// <summary>
        /// Adds the group segment to the shared parse result; GroupName is set only when the
        /// identifier has three or more parts.
        /// </summary>
        internal class LoggingParseResult : ParseResult
        {
            public string GroupName { get; set; }
        }
    }
}
