/*
 * Checks what the agent gives the editor page: the init message built from the global script's
 * sections and stored errors, and the answers to typed requests. Each request goes through
 * TextScriptRequestMessageProvider.GetRequestResultAsync, and the answer is then posted through an
 * InteropCommunicationManager to a PageCallback. The tests therefore read the JSON the page itself
 * would receive. Each test works on the project the base class creates, and the collection makes
 * the tests run one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.TextScriptAgent.Common;
using Bellero.TextScriptAgent.Internals;
using Domain.Core.Scripting;
using Domain.Core.Tests;
using Domain.Core.TextScripting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TextScriptAgent.Tests
{
    /// <summary>
    /// What the editor page gets from the agent: the init message of its script, and the answers to its requests,
    /// posted back through the interop communication manager to the callback the page handed over.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class EditorRequestTests : AgentTestBase
    {
        public EditorRequestTests(DomainFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task InitMessageCarriesTheScriptsSectionsWithTheirErrors()
        {
            // The script service is scoped to the global script's id and the test project's store,
            // so the sections written here are the ones the init message reads.
            var scriptService = Domain.GetService<IScriptBlockServiceFactory>().GetService(ScreenId, Store);
            // Section 0 is left with an empty right-hand side and section 1 is complete, keyed by
            // index with their text under TextInfo, in the same dictionary shape the page sends.
            await scriptService.AddOrUpdateTextScriptSectionsAsync(new AddOrUpdateTextScriptSectionsInfo(new List<Dictionary<string, object>>
            {
                new() { ["SectionIndex"] = 0, ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = "x = " } },
                new() { ["SectionIndex"] = 1, ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = "y = 2" } }
            }, false));
            // An error is stored only for section 0 (ScriptIndices and SectionId both 0), and
            // ErrorsToRemoveAndAdd is empty, so only the first section should come back with
            // feedback.
            await Domain.GetService<Domain.Core.ValidationSystem.IValidationServiceFactory>().CreateValidationService(Store)
                .RemoveAndAddTextScriptErrorsAsync(new Domain.Core.Common.TextScriptValidationInfo
                {
                    ScreenId = ScreenId,
                    ScriptIndices = new List<int> { 0 },
                    ErrorsToAdd = new List<TextScriptValidationItemInfo> { new() { ErrorKey = "EDITOR_GENERIC_ERROR", SectionId = 0, StartLineNumber = 1 } },
                    ErrorsToRemoveAndAdd = new List<Domain.Core.ValidationSystem.ErrorInfo>()
                });

            // The helper reads sections and errors through the service client factory, as the
            // agent does, rather than from the domain directly.
            var message = await TextScriptEditorInitMessageHelper.GetScreenScriptDetailsMessageAsync(
                ScreenContext, Services.GetInstance<IScriptBlockServiceFactory>(), Services.GetInstance<ITextScriptService>());

            Assert.Equal("BlocklyDetails", message.MessageType);
            Assert.Equal(ScreenId, message.Context.ScreenId);
            // The payload is a JSON string holding the section array, not an object, so it is
            // parsed again before it is read.
            var sections = JArray.Parse((string)message.Payload);
            Assert.Equal(new[] { "x = ", "y = 2" }, sections.Select(section => (string)section["TextInfo"]["TextScript"]));
            Assert.Equal(new[] { 0, 1 }, sections.Select(section => (int)section["SectionIndex"]));
            Assert.Equal("EDITOR_GENERIC_ERROR", (string)sections[0]["FeedbackInfo"].Single()["ErrorKey"]);
            // A section with no stored errors has no FeedbackInfo property at all; a JSON null
            // there would be a JValue and fail this assertion.
            Assert.Null(sections[1]["FeedbackInfo"]);
        }

        [Fact]
        public async Task RequestsAreAnsweredUnderTheirIdThroughThePagesCallback()
        {
            // An empty string payload is enough for the requests that take no argument.
            var configurations = await RequestAsync("Configurations", string.Empty);
            Assert.Equal(1000, (int)configurations["ActionPerScreen"]);
            Assert.Equal(100, (int)configurations["OperationPerSection"]);
            Assert.Equal(100, (int)configurations["ValuesPerOperation"]);
            Assert.True((bool)configurations["IsGlobal"]);

            var project = await RequestAsync("ProjectDetails", string.Empty);
            Assert.Equal("3.5.100.0", (string)project["Version"]);
            Assert.True((bool)project["ProjectSettings"]["AutoFormat"]);

            // The trigger and operation definitions are the script's tokens; the value definitions are not.
            var tokens = await RequestAsync("SupportedTokens", string.Empty);
            // Names are sorted before the comparison, so the order of the answer doesn't matter,
            // but any extra or missing token fails.
            Assert.Equal(new[] { "ChangeValue", "Touch" }, tokens.Select(token => (string)token["Name"]).OrderBy(name => name));

            // A screen's local variable takes the elementary types only.
            var types = await RequestAsync("VariableType", "{\"IsLocal\":true}");
            // The count and the first entry together pin the list of local types, so a type added,
            // removed or moved to the front fails here.
            Assert.Equal(21, types["VariableTypes"].Count());
            Assert.Equal("BOOL", (string)types["VariableTypes"][0]);

            // Speed isn't defined in the fresh project, so its single detail entry is marked
            // IsUndefined.
            var details = await RequestAsync("ObjectDetailsList", "{\"Objects\":[\"Speed\"]}");
            Assert.True((bool)details["Speed"].Single()["ObjectInfo"]["IsUndefined"]);
        }

        [Fact]
        public async Task AnUnknownRequestIsRefused()
        {
            // A message type that no provider knows makes GetRequestResultAsync throw
            // InvalidOperationException instead of producing an answer.
            await Assert.ThrowsAsync<InvalidOperationException>(() => TextScriptRequestMessageProvider.GetRequestResultAsync(
                new TextScriptMessage { MessageType = "Undefined", Id = Guid.NewGuid(), Context = ScreenContext, Payload = string.Empty }, Services));
        }

        /// <summary>
        /// Answers the request as the agent does and returns the payload the page's callback receives, after checking
        /// that the answer carries the request's id and type.
        /// </summary>
        private async Task<JToken> RequestAsync(string messageType, string payload)
        {
            // A new Guid per request lets the id check below prove that the answer belongs to this
            // request.
            var request = new TextScriptMessage { MessageType = messageType, Id = Guid.NewGuid(), Context = ScreenContext, Payload = payload };
            var callback = new PageCallback();

            var answer = await TextScriptRequestMessageProvider.GetRequestResultAsync(request, Services);
            // The manager invokes the callback's default member Call with the serialized answer,
            // and Single below requires exactly one call per post.
            await new InteropCommunicationManager(callback).PostMessageAsync(answer);

            var received = JObject.Parse(callback.Messages.Single());
            Assert.Equal(request.Id, (Guid)received["Id"]);
            Assert.Equal(messageType, (string)received["MessageType"]);
            // The payload comes back as a JToken, so callers index into it as an object or an
            // array as each request needs.
            return received["Payload"];
        }
    }
}
