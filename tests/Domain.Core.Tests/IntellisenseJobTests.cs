/*
 * Runs the editor's completion and text-script services against the project open in the shared
 * fixture. Each test first adds screens, INT variables or variable folders through the project's
 * own services. It then asks for the identifier under the caret, highlight tokens, completion
 * lists or object details, and compares the returned names. The base class supplies Store, Factory
 * and AddScreenAsync. The collection attribute puts these tests in the same xUnit collection as
 * the other fixture users, so they never run alongside them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Domain.Core.TextScripting;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Intellisense and the text-script backend the text-script editor calls: the identifier under the caret, the
    /// highlight tokens from the syntax parser, completion lists from the providers (a variable folder path lists its
    /// own variables when another branch has a folder of the same name), and the text-script object details and
    /// completion over the project's variables.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class IntellisenseJobTests : ScreenJobTestBase
    {
        public IntellisenseJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private IAutoCompletionService Completion => Fixture.Get<IAutoCompletionService>();

        private ITextScriptService TextScripts => Fixture.Get<ITextScriptService>();

        /// <summary>
        /// Adds each name as an INT variable and then one screen. The returned Context ties later
        /// text-script calls to this store and to that screen's id.
        /// </summary>
        private async Task<Context> AddVariablesAsync(params string[] names)
        {
            foreach (var name in names)
            {
                var variable = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, name);
                variable.DataType = "INT";
                await Service<IVariableService>().AddAsync(variable);
            }

            return new Context { StoreInfo = Store, ScreenId = await AddScreenAsync(1) };
        }

        [Fact]
        public async Task TheIdentifierBeforeTheCaretIsFoundAndAScriptIsCutIntoHighlightTokens()
        {
            // The caret sits at 15, the end of the 15-character text, so the identifier is the
            // dotted run before it. Its completion position 12 is where "Can" starts: 4 characters
            // for "a = " plus 8 for "$Screen.".
            var identifier = await Completion.GetIdentifierForCompletionAsync("a = $Screen.Can", 15);
            Assert.Equal("$Screen.Can", identifier.IdentifierName);
            Assert.Equal(12, identifier.CompletionPosition);

            var tokens = await Completion.GetSyntaxTokensForHighlight("if (a > 1) { b = \"x\"; }");
            // Only identifiers and literals come back as tokens (a, 1, b, "x"). The keyword,
            // operators and braces yield no highlight token.
            Assert.Equal(new[] { "IdentifierToken", "NumericLiteral", "IdentifierToken", "StringLiteral" }, tokens.Select(t => t.TokenType.ToString()));
        }

        [Fact]
        public async Task AGraphicObjectBindingListsItsScreenAndTheScreenProperties()
        {
            await AddScreenAsync(1);
            var screen = await AddScreenAsync(2);

            // The request passes the second screen as the current one, with GraphicObject as the
            // only allowed binding type.
            Task<AutoCompletionCollection> CompleteAsync(string text) => Completion.GetAutoCompletionListAsync(new AutoCompletionRequest(text, text.Length,
                new BindingTypeCollection { BindingType.GraphicObject }, BindingType.GraphicObject, false, Store, screen));

            // Only Screen2 is listed even though Screen1 exists, so the "$Screen." list of a
            // graphic-object binding holds just the request's screen.
            Assert.Equal(new[] { "Screen2" }, (await CompleteAsync("$Screen.")).Select(i => i.Value));
            Assert.Contains("Description", (await CompleteAsync("$Screen.Screen2.")).Select(i => i.Value));
        }

        [Fact]
        public async Task AFolderPathListsItsOwnVariablesWhenAnotherBranchHasAFolderOfTheSameName()
        {
            async Task<Guid> AddFolderAsync(string name, Guid? parentId = null)
            {
                var folder = Factory.CreatePropertyObject<VariableFolder>(ObjectType.VariableFolder, null, name);
                folder.ParentId = parentId;
                await Service<IVariableService>().AddAsync(folder);
                return folder.UniqueId;
            }

            // Branches A and B each hold a folder X with a variable of its own.
            foreach (var branch in new[] { "A", "B" })
            {
                var variable = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, "In" + branch);
                variable.DataType = "INT";
                // The inner call runs first and creates the branch folder at the root (no parent).
                // The outer call then creates X under it, and the variable is filed in that X.
                variable.FolderId = await AddFolderAsync("X", await AddFolderAsync(branch));
                await Service<IVariableService>().AddAsync(variable);
            }

            async Task<string[]> CompleteAsync(string text) => (await Completion.GetAutoCompletionListAsync(new AutoCompletionRequest(text, text.Length,
                new BindingTypeCollection { BindingType.Variable }, BindingType.Variable, false, Store))).Select(i => i.Value).ToArray();

            // The two X folders share a name but not a path, so each full path must resolve to its
            // own folder's variable only.
            Assert.Equal(new[] { "InA" }, await CompleteAsync("A.X."));
            Assert.Equal(new[] { "InB" }, await CompleteAsync("B.X."));
        }

        [Fact]
        public async Task ATextScriptNamesTheVariablesAndScreenItUsesAndLeavesOthersUndefined()
        {
            var context = await AddVariablesAsync("Temp", "Level");

            // A single name yields exactly one detail, typed Variable and not marked undefined.
            var temp = Assert.Single(await TextScripts.GetObjectDetailsAsync("Temp", context));
            Assert.Equal("Variable", temp.ObjectInfo.ObjectType);
            Assert.False(temp.ObjectInfo.IsUndefined);
            // Both names in one expression are reported. They are sorted here because the returned
            // order is not part of what is checked.
            Assert.Equal(new[] { "Level", "Temp" }, (await TextScripts.GetObjectDetailsAsync("Temp + Level", context)).Select(d => d.ObjectInfo.ObjectFullName).OrderBy(n => n));
            // A name matching no project object still yields one entry, flagged as undefined
            // rather than dropped.
            Assert.True(Assert.Single(await TextScripts.GetObjectDetailsAsync("Nothing", context)).ObjectInfo.IsUndefined);
            Assert.Equal("Screen", Assert.Single(await TextScripts.GetObjectDetailsAsync("$Screen.Screen1.Width", context)).ObjectInfo.ObjectType);
        }

        [Fact]
        public async Task TextScriptCompletionListsTheVariablesAndTheAlarmObjects()
        {
            var context = await AddVariablesAsync("Temp", "Level");

            // The prefix "Te" with the caret at 2 matches Temp only, not Level.
            Assert.Equal(new[] { "Temp" }, (await TextScripts.GetIntellisenseInfoAsync("Te", 2, context)).Select(i => i.Label));
            // Ordinal sorting fixes the expected order: "$Ala" precedes "$All" because 'a' (97) is
            // below 'l' (108).
            Assert.Equal(new[] { "$Alarm", "$AlarmGroup", "$AllAlarm" },
                (await TextScripts.GetIntellisenseInfoAsync("$Al", 3, context)).Select(i => i.Label).OrderBy(l => l, System.StringComparer.Ordinal));
        }
    }
}
