/*
 * Sends SaveData messages through SaveDataMessageHandler as the page would, then reads the results
 * back from the domain's script and text-script services. The payload's Type selects the
 * operation: EditorWithCode writes sections, Update replaces the text of the sections it names,
 * Arrange moves them, Delete removes them, and NoSave stores only the feedback as errors. Each
 * SaveAsync builds a new handler and communication manager, so the only state carried from one
 * message to the next is what the domain stores.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.TextScriptAgent.Common;
using Bellero.TextScriptAgent.Internals;
using Bellero.TextScriptAgent.MessageHandlers;
using Domain.Core.Scripting;
using Domain.Core.Tests;
using Domain.Core.TextScripting;
using Xunit;

namespace TextScriptAgent.Tests
{
    /// <summary>
    /// The editor's SaveData messages, as the page sends them through the interop communication manager: the script's
    /// sections and their text are written through the domain's script service, and the page's feedback becomes the
    /// script's errors.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class SaveDataTests : AgentTestBase
    {
        public SaveDataTests(DomainFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task TheEditorsTextIsSavedAsTheScriptsSections()
        {
            await SaveAsync("EditorWithCode", Section(0, "a = 1"), Section(1, "b = 2"));

            // The texts come back in section index order, as they were sent.
            Assert.Equal(new[] { "a = 1", "b = 2" }, await TextsAsync());
        }

        [Fact]
        public async Task UpdateReplacesArrangeMovesAndDeleteRemovesSections()
        {
            await SaveAsync("EditorWithCode", Section(0, "a = 1"), Section(1, "b = 2"), Section(2, "c = 3"));

            // Only section 1 is sent, and sections 0 and 2 keep their text.
            await SaveAsync("Update", Section(1, "b = 20"));
            Assert.Equal(new[] { "a = 1", "b = 20", "c = 3" }, await TextsAsync());

            // Moving index 0 to index 2 shifts the later sections up: b, c, a.
            await SaveAsync("Arrange", new { RearrangedIndex = new[] { new { OldIndex = 0, NewIndex = 2 } } });
            Assert.Equal(new[] { "b = 20", "c = 3", "a = 1" }, await TextsAsync());

            // Index 1 of the rearranged list is c = 3, so indices refer to the current order and b
            // then a remain.
            await SaveAsync("Delete", new { DeletedIndex = new[] { 1 } });
            Assert.Equal(new[] { "b = 20", "a = 1" }, await TextsAsync());
        }

        [Fact]
        public async Task TheEditorsFeedbackReplacesTheSectionsErrors()
        {
            await SaveAsync("EditorWithCode", Section(0, "a = "), Section(1, "b = 2"));

            // A parser message becomes the generic editor error; the operation limit error takes the limit from the
            // app settings.
            await SaveAsync("NoSave",
                Feedback(0, "Unexpected token (1:4)", 1),
                Feedback(1, "EDITOR_MAX_OPERATION", 1));
            // GetErrorsInfoAsync returns the errors keyed by section index.
            var errors = await Services.GetInstance<ITextScriptService>().GetErrorsInfoAsync(null, ScreenContext);
            // The parser text is not kept as the key: it is stored as EDITOR_GENERIC_ERROR, with
            // the line taken from the feedback.
            Assert.Equal("EDITOR_GENERIC_ERROR", errors[0].Single().ErrorKey);
            Assert.Equal(1, errors[0].Single().StartLineNumber);
            Assert.Equal("EDITOR_MAX_OPERATION", errors[1].Single().ErrorKey);
            // The extra info carries the operation limit as the string 100, the same value the
            // Configurations request reports for OperationPerSection.
            Assert.Equal("100", errors[1].Single().ErrorMessageExtraInfo.Single()?.ToString());

            // Feedback for section 0 alone replaces that section's errors and keeps the others.
            await SaveAsync("NoSave", new Dictionary<string, object> { ["SectionIndex"] = 0, ["FeedbackInfo"] = new object[0] });
            errors = await Services.GetInstance<ITextScriptService>().GetErrorsInfoAsync(null, ScreenContext);
            // Empty feedback for section 0 removes its key entirely instead of leaving an empty
            // list, and section 1's error is untouched.
            Assert.False(errors.ContainsKey(0));
            Assert.Equal("EDITOR_MAX_OPERATION", errors[1].Single().ErrorKey);
        }

        [Fact]
        public async Task DeleteWithoutDataRemovesTheSectionAndRebuildsTheErrors()
        {
            await SaveAsync("EditorWithCode", Section(0, "a = 1"), Section(1, "b = "));
            await SaveAsync("NoSave", Feedback(1, "Unexpected token (1:4)", 1));

            // The handler is called directly here because this payload has no Data, which
            // SaveAsync would add. Delete must still remove section 1 and drop that section's
            // error.
            var handler = new SaveDataMessageHandler(Domain, Services, new ScriptViewManager(Ui));
            await handler.ProcessMessageAsync(new InteropCommunicationManager(new PageCallback()),
                PageMessage("SaveData", ScreenContext, new { Type = "Delete", DeletedIndex = new[] { 1 } }));

            Assert.Equal(new[] { "a = 1" }, await TextsAsync());
            // Once the erroneous section is gone, no error entry remains for any section.
            Assert.Empty(await Services.GetInstance<ITextScriptService>().GetErrorsInfoAsync(null, ScreenContext));
        }

        private Task SaveAsync(string type, params Dictionary<string, object>[] data) =>
            SaveAsync(type, new { Data = data });

        private Task SaveAsync(string type, object payload)
        {
            // Type is set after the conversion, so anonymous payloads don't need to declare it,
            // and an existing Type would be overwritten.
            var payloadWithType = Newtonsoft.Json.Linq.JObject.FromObject(payload);
            payloadWithType["Type"] = type;
            // The ??= adds an empty Data array only when the payload lacks one, as the Arrange and
            // Delete payloads do.
            payloadWithType["Data"] ??= new Newtonsoft.Json.Linq.JArray();
            var handler = new SaveDataMessageHandler(Domain, Services, new ScriptViewManager(Ui));
            return handler.ProcessMessageAsync(new InteropCommunicationManager(new PageCallback()), PageMessage("SaveData", ScreenContext, payloadWithType));
        }

        private async Task<string[]> TextsAsync()
        {
            var sections = await Domain.GetService<IScriptBlockServiceFactory>().GetService(ScreenId, Store).GetSectionsAsync();
            // A section without ExtraInfo yields a null text, which makes the equality assertions
            // fail.
            return sections.Select(section => section.ExtraInfo?.TextScript).ToArray();
        }

        /// <summary>
        /// Builds a section in the shape the page sends: text with no error, no bindings and no
        /// blocks.
        /// </summary>
        private static Dictionary<string, object> Section(int index, string text) => new()
        {
            ["SectionIndex"] = index,
            ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = text, ["HasError"] = false, ["Bindings"] = new object[0] },
            ["BlockInfo"] = new object[0]
        };

        private static Dictionary<string, object> Feedback(int index, string errorKey, int line) => new()
        {
            ["SectionIndex"] = index,
            ["FeedbackInfo"] = new object[]
            {
                new Dictionary<string, object>
                {
                    // Severity and columns stay fixed, and only the section, key and line vary
                    // between tests.
                    ["ErrorKey"] = errorKey, ["Severity"] = 3, ["StartLineNumber"] = line, ["EndLineNumber"] = line,
                    ["StartColumn"] = 1, ["EndColumn"] = 4
                }
            }
        };
    }
}
