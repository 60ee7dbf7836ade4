/*
 * Supplies completion suggestions for expression, int and real bindings from two fixed sets of
 * entries. A flat read-only catalogue of operators, math functions and type conversions is handed
 * out whole through GetSupportedItems. A separate tree rooted at "$Math" serves typed text:
 * GetAutoCompletionListAsync turns away method invocations and literals, then
 * GetAutoCompletionListImpl splits the identifier on dots, walks the tree one segment at a time
 * and filters the final level against the last segment. Both sets are static and shared by every
 * instance, and no call changes them.
 */
using Domain.Core.BindingSystem;
using System;
using System.Collections.Generic;
using Domain.Core.Common;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Domain.Core.Intellisense
{
    /// <summary>
    /// Suggests operators, math functions and type conversions for expression, int and real bindings,
    /// and resolves dotted paths such as "$Math.ab" through a small tree of members.
    /// </summary>
    public class FunctionsAutoCompletionProvider : IAutoCompletionProvider, IExpressionAutoCompletionProvider
    {
        /// <summary>
        /// Flat catalogue returned whole by GetSupportedItems and never searched by the dotted-path
        /// lookup. Math entries show the short name but carry the full path, e.g. "abs" carries
        /// "$Math.abs", while operators and conversions carry their own text. Because it is kept
        /// apart from the tree below, adding a function here does not make it reachable by typing
        /// "$Math.".
        /// </summary>
        private static readonly IList<AutoCompletionItem> AllItems = new ReadOnlyCollection<AutoCompletionItem>(new[]
        {
            CreateItem("From Data", "[FromData]", "Data"),
            CreateItem("~", group: "Operators"),
            CreateItem("*", group: "Operators"),
            CreateItem("/", group: "Operators"),
            CreateItem("%", group: "Operators"),
            CreateItem("+", group: "Operators"),
            CreateItem("-", group: "Operators"),
            CreateItem("()", group: "Operators"),
            CreateItem("<<", group: "Operators"),
            CreateItem(">>", group: "Operators"),
            CreateItem(">>>", group: "Operators"),
            CreateItem("<", group: "Operators"),
            CreateItem("<=", group: "Operators"),
            CreateItem(">", group: "Operators"),
            CreateItem(">=", group: "Operators"),
            CreateItem("==", group: "Operators"),
            CreateItem("!=", group: "Operators"),
            CreateItem("&", group: "Operators"),
            CreateItem("&&", group: "Operators"),
            CreateItem("^", group: "Operators"),
            CreateItem("|", group: "Operators"),
            CreateItem("||", group: "Operators"),
            CreateItem("abs", "$Math.abs", "Math"),
            CreateItem("sqrt", "$Math.sqrt", "Math"),
            CreateItem("log", "$Math.log", "Math"),
            CreateItem("ceil", "$Math.ceil", "Math"),
            CreateItem("floor", "$Math.floor", "Math"),
            CreateItem("round", "$Math.round", "Math"),
            CreateItem("rint", "$Math.rint", "Math"),
            CreateItem("pow", "$Math.pow", "Math"),
            CreateItem("Min", "$Math.min", "Math"),
            CreateItem("Max", "$Math.max", "Math"),
            CreateItem("sin", "$Math.sin", "Math"),
            CreateItem("cos", "$Math.cos", "Math"),
            CreateItem("tan", "$Math.tan", "Math"),
            CreateItem("asin", "$Math.asin", "Math"),
            CreateItem("acos", "$Math.acos", "Math"),
            CreateItem("atan", "$Math.atan", "Math"),
            CreateItem("atan2", "$Math.atan2", "Math"),
            CreateItem("exp", "$Math.exp", "Math"),
            CreateItem("IEEEremainder", "$Math.IEEEremainder()", "Math"),
            CreateItem("E", "$Math.Napier()", "Math"),
            CreateItem("PI", "$Math.PI()", "Math"),
            CreateItem("random", "$Math.Random()", "Math"),
            CreateItem("(sint)", "(sint)", "TypeConversion"),
            CreateItem("(usint)", "(usint)", "TypeConversion"),
            CreateItem("(byte)", "(byte)", "TypeConversion"),
            CreateItem("(int)", "(int)", "TypeConversion"),
            CreateItem("(uint)", "(uint)", "TypeConversion"),
            CreateItem("(word)", "(word)", "TypeConversion"),
            CreateItem("(dint)", "(dint)", "TypeConversion"),
        });

        /// <summary>
        /// Tree searched by GetAutoCompletionListImpl; its only top-level entry is "$Math", so a
        /// typed name without a dot can only match "$Math" itself.
        /// </summary>
        private static readonly IList<CustomAutoCompletionItem> Items = new ReadOnlyCollection<CustomAutoCompletionItem>(
            new[]
            {
                new CustomAutoCompletionItem("$Math", "Class", Kind.Variable, "$Math", "Math")
                {
                    // Children are offered once "$Math." is typed; those created with a null value
                    // carry their shown name, while the last four carry the name followed by "()".
                    Children = new ReadOnlyCollection<CustomAutoCompletionItem>(
                        new[]
                        {

                            CreateItem("abs", null, "Math"),
                            CreateItem("sqrt", null, "Math"),
                            CreateItem("log", null, "Math"),
                            CreateItem("ceil", null, "Math"),
                            CreateItem("floor", null, "Math"),
                            CreateItem("round", null, "Math"),
                            CreateItem("rint", null, "Math"),
                            CreateItem("pow", null, "Math"),
                            CreateItem("min", null, "Math"),
                            CreateItem("max", null, "Math"),
                            CreateItem("sin", null, "Math"),
                            CreateItem("cos", null, "Math"),
                            CreateItem("tan", null, "Math"),
                            CreateItem("asin", null, "Math"),
                            CreateItem("acos", null, "Math"),
                            CreateItem("atan", null, "Math"),
                            CreateItem("atan2", null, "Math"),
                            CreateItem("exp", null, "Math"),
                            CreateItem("IEEEremainder", "IEEEremainder()", "Math"),
                            CreateItem("E", "E()", "Math"),
                            CreateItem("PI", "PI()", "Math"),
                            CreateItem("random", "random()", "Math"),
                        }
                        )
                }
            });

        public string ProviderName => "Functions";

        /// <summary>
        /// Builds a leaf entry whose value falls back to the text when none is given, so
        /// CreateItem("+", group: "Operators") carries "+" in both places; every entry made here is
        /// labelled "Function" with Kind.Variable and has no children.
        /// </summary>
        private static CustomAutoCompletionItem CreateItem(string text, string? value = null, string? group = null, AutoCompleteActionType autoCompleteActionType = AutoCompleteActionType.Insert)
        {
            return new CustomAutoCompletionItem(value ?? text, "Function", Kind.Variable, text, null, group, autoCompleteActionType);
        }

        public Task<ICollection<AutoCompletionItem>> GetAutoCompletionListAsync(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest, CancellationToken cancellationToken = default)
        {
            if (autoCompletionInfo == null)
            {
                throw new ArgumentNullException(nameof(autoCompletionInfo));
            }

            if (autoCompletionRequest == null)
            {
                throw new ArgumentNullException(nameof(autoCompletionRequest));
            }

            // Invocations yield null rather than an empty collection, which is how this provider
            // reports having nothing to offer.
            if (AutoCompletionHelper.IsMethodInvocation(autoCompletionInfo.NormalizedIdentifier))
            {
                return Task.FromResult((ICollection<AutoCompletionItem>)null);
            }

            // String and numeric literals get the same null result.
            return AutoCompletionHelper.IsStringOrNumericLiteral(autoCompletionInfo.NormalizedIdentifier)
                ? Task.FromResult((ICollection<AutoCompletionItem>)null)
                : GetAutoCompletionListImpl(autoCompletionInfo);
        }

        private static Task<ICollection<AutoCompletionItem>> GetAutoCompletionListImpl(AutoCompletionInfo autoCompletionInfo)
        {
            // E.g. "$Math.ab" splits into ["$Math", "ab"]: every segment but the last names a tree
            // level, and the last is the partial text to match.
            var parts = autoCompletionInfo.IdentifierName.Split('.');

            var items = Items;
            // Each pass moves one level down; with no dot the loop does not run and the top level
            // is searched.
            for (var idx = 0; idx < parts.Length - 1; idx++)
            {
                if (string.IsNullOrEmpty(parts[idx]) && idx == parts.Length - 1)
                {
                    break;
                }
                // Segments are compared ordinally and case-sensitively, so "$math.ab" finds no
                // "$Math" node and ends with null.
                var part = items.FirstOrDefault(i => i.DisplayText.Equals(parts[idx], StringComparison.Ordinal));

                // A segment that is missing or has no children stops the walk with no result, e.g.
                // "$Math.abs.x" fails at "abs".
                if (part?.Children?.Count > 0)
                {
                    items = part.Children;
                }
                else
                {
                    items = null;
                    break;
                }
            }

            ICollection<AutoCompletionItem> result = null;

            if (items != null)
            {
                // Matching itself is left to AutoCompletionHelper.IsMatching; ToList copies the
                // matches so the caller gets its own list typed as the base item.
                var childs =  items.Where(i => AutoCompletionHelper.IsMatching(i.DisplayText, parts[parts.Length - 1])).OfType<AutoCompletionItem>().ToList();

                // An empty match list becomes null, keeping the same no-suggestions signal as the
                // early returns.
                if (childs.Any())
                {
                    result = childs;
                }
            }

            // The work is synchronous and no cancellation token is passed in, so the result is
            // wrapped in a completed task.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Available in every store type and needs no screen context, since the entries are fixed.
        /// </summary>
        public bool CanUseInStore(StoreType storeType)
        {
            return true;
        }

        public bool RequireScreenContext()
        {
            return false;
        }

        /// <summary>
        /// Only expression, int and real bindings get these suggestions; string bindings are handled
        /// by the language provider.
        /// </summary>
        public bool CanUseWithBindingType(BindingType bindingType)
        {
            if (bindingType == BindingType.Expression || bindingType == BindingType.Int || bindingType == BindingType.Real)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the shared read-only catalogue itself, so callers cannot add to or change it.
        /// </summary>
        public IList<AutoCompletionItem> GetSupportedItems()
        {
            return AllItems;
        }
    }
}
