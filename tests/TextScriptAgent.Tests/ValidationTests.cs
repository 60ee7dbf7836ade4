using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Serialization;
using Bellero.TextScriptAgent.Common;
using Bellero.TextScriptAgent.MessageHandlers;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.Tests;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TextScriptAgent.Tests
{
    /// <summary>
    /// Validation of text scripts: the agent sends a script's sections to the hidden editor page, which checks them and
    /// answers with its feedback; the answer is handled as a SaveData message, so the feedback becomes the script's
    /// errors.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class ValidationTests : AgentTestBase
    {
        public ValidationTests(DomainFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task TheRequestedSectionsAreValidatedByThePageAndItsFeedbackStored()
        {
            await Domain.GetService<IScriptBlockServiceFactory>().GetService(ScreenId, Store).AddOrUpdateTextScriptSectionsAsync(
                new AddOrUpdateTextScriptSectionsInfo(new List<Dictionary<string, object>>
                {
                    new() { ["SectionIndex"] = 0, ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = "a = 1" } },
                    new() { ["SectionIndex"] = 1, ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = "b = " } }
                }, false));
            var page = new ValidatingPage(new SaveDataMessageHandler(Domain, Services, new ScriptViewManager(Ui)));
            var sections = new SectionIndices();
            sections.AddSectionIndex(ScreenId, 1);

            await CreateHelper(page).ValidateSectionsAsync(sections, Store);

            var request = page.Requests.Single();
            Assert.Equal("Validate", request.MessageType);
            Assert.Equal(ScreenId, request.Context.ScreenId);
            Assert.Equal(new[] { 1 }, JArray.Parse((string)request.Payload).Select(section => (int)section["SectionIndex"]));
            var errors = await Services.GetInstance<ITextScriptService>().GetErrorsInfoAsync(null, ScreenContext);
            Assert.Equal(new[] { 1 }, errors.Keys);
            Assert.Equal("EDITOR_GENERIC_ERROR", errors[1].Single().ErrorKey);
        }

        // The store's shared validation context is kept until the page has answered for every script, so the
        // validation its answer leads to reads the one cache.
        [Fact]
        public async Task TheSharedValidationContextLastsUntilThePageHasAnswered()
        {
            await Domain.GetService<IScriptBlockServiceFactory>().GetService(ScreenId, Store).AddOrUpdateTextScriptSectionsAsync(
                new AddOrUpdateTextScriptSectionsInfo(new List<Dictionary<string, object>>
                {
                    new() { ["SectionIndex"] = 0, ["TextInfo"] = new Dictionary<string, object> { ["TextScript"] = "a = 1" } }
                }, false));
            var answer = new TaskCompletionSource();
            var page = new ValidatingPage(new SaveDataMessageHandler(Domain, Services, new ScriptViewManager(Ui))) { Answer = answer.Task };

            var validation = CreateHelper(page).ValidateAllTextScriptsAsync(
                new List<ScriptMessageManager.ScriptInfo> { new(ScriptMessageManager.ScriptCategory.Global, ScreenId, 0) }, Store);

            Assert.NotNull(ContextFactoryType.GetMethod("GetShared").Invoke(Domain.GetService(ContextFactoryType), new object[] { Store }));
            answer.SetResult();
            await validation;
        }

        private static readonly Type ContextFactoryType = typeof(IValidationServiceFactory).Assembly.GetType("Domain.Core.ValidationSystem.IValidationContextFactory", true);

        /// <summary>
        /// IValidationContextFactory is internal to Domain.Core, which shows it to the agent, not to its tests: the
        /// helper gets the domain's instance as the agent's script message manager gives it.
        /// </summary>
        private ScriptValidationHelper CreateHelper(ICommunicationManager page)
        {
            return (ScriptValidationHelper)Activator.CreateInstance(typeof(ScriptValidationHelper),
                Services, Domain.GetService<IValidationServiceFactory>(), Domain.GetService(ContextFactoryType), page);
        }

        /// <summary>
        /// The hidden editor page: it answers Validate with the feedback of its check (an empty right-hand side is an
        /// unexpected token), and its answer reaches the agent's SaveData handler as every message of the page does.
        /// </summary>
        private sealed class ValidatingPage : ICommunicationManager
        {
            private readonly SaveDataMessageHandler _handler;

            public ValidatingPage(SaveDataMessageHandler handler) => _handler = handler;

            public List<TextScriptMessage> Requests { get; } = new List<TextScriptMessage>();

            public Task Answer { get; set; } = Task.CompletedTask;

            public Task<bool> PostMessageAsync(TextScriptMessage message) => throw new NotSupportedException();

            public async Task<TextScriptMessage<T>> InvokeAsync<T>(TextScriptMessage message) where T : class
            {
                Requests.Add(message);
                await Answer;
                var data = JArray.Parse((string)message.Payload).Select(section => new
                {
                    SectionIndex = (int)section["SectionIndex"],
                    FeedbackInfo = ((string)section["TextInfo"]["TextScript"]).TrimEnd().EndsWith("=", StringComparison.Ordinal)
                        ? new[] { new { ErrorKey = "Unexpected token (1:4)", Severity = 3, StartLineNumber = 1, EndLineNumber = 1 } }
                        : Array.Empty<object>()
                });
                var answer = Serializer.Serialize(new TextScriptMessage
                {
                    MessageType = "SaveData",
                    Id = message.Id,
                    Context = message.Context,
                    Payload = new { Type = "NoSave", RefreshEditor = false, Data = data }
                });
                await _handler.ProcessMessageAsync(this, answer);
                return Serializer.Deserialize<TextScriptMessage<T>>(answer, true);
            }
        }
    }
}
