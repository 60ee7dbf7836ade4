/*
 * Checks that the page's VariableCreation message adds a variable to the project. The name is
 * first looked up with a PreVariableCreationInfo request. The handler then creates the variable,
 * and the same lookup and the project's variable service confirm it exists with the requested
 * type. The handler resolves the variable action from the UI container the base class fills.
 */
using System.Linq;
using System.Threading.Tasks;
using Bellero.TextScriptAgent.Common;
using Bellero.TextScriptAgent.Internals;
using Bellero.TextScriptAgent.MessageHandlers;
using Domain.Core.Tests;
using Domain.Core.TextScripting;
using Domain.Core.VariableManagement;
using Xunit;

namespace TextScriptAgent.Tests
{
    /// <summary>
    /// The page asks whether a name it doesn't know is a variable, then has the agent create it.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class VariableCreationTests : AgentTestBase
    {
        public VariableCreationTests(DomainFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task TheVariableThePageNamesIsAddedToTheProject()
        {
            // Before creation the lookup classifies the name as None.
            Assert.Equal("None", await KindOfNameAsync("Speed"));

            var handler = new VariableCreationMessageHandler(Ui, new ScriptViewManager(Ui));
            await handler.ProcessMessageAsync(new InteropCommunicationManager(new PageCallback()),
                PageMessage("VariableCreation", ScreenContext, new { VariableName = "Speed", VariableType = "DINT", IsLocal = false }));

            // After creation the same lookup reports Variable.
            Assert.Equal("Variable", await KindOfNameAsync("Speed"));
            // The list is read through the store-scoped variable service, and Single fails if the
            // name appears twice.
            var variables = await Services.GetInstance<IVariableService>(Store).GetByFilterAsync<Variable>().ToListAsync();
            Assert.Equal("DINT", variables.Single(variable => variable.FullName == "Speed").DataType);
        }

        private async Task<string> KindOfNameAsync(string name)
        {
            // The payload is built by concatenation, so the name must need no JSON escaping.
            var answer = await TextScriptRequestMessageProvider.GetRequestResultAsync(new TextScriptMessage
            {
                MessageType = "PreVariableCreationInfo",
                Id = System.Guid.NewGuid(),
                Context = ScreenContext,
                Payload = "{\"Text\":\"" + name + "\",\"IsLocal\":false}"
            }, Services);
            // The provider's answer keeps a typed payload, so it is cast here rather than parsed
            // from JSON.
            return ((TextScriptPreVariableCreationInfo)answer.Payload).Type;
        }
    }
}
