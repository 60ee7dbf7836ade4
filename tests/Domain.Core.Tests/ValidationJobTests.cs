using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Validation of a project's screens: an invalid name is reported as the change is made and cleared when mended,
    /// a set of changes and the whole project are validated on request, the errors are queried from the project's
    /// Validations.db and removed by object type.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class ValidationJobTests : ScreenJobTestBase
    {
        private static readonly string BadName = "Screen/Name/ERROR_INVALIDCHARACTERS/" + (int)ErrorLevel.Error;

        public ValidationJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private IValidationService Validation => Fixture.Get<IValidationServiceFactory>().CreateValidationService(Store);

        private IValidationDataProviderService Errors => Fixture.Get<IValidationDataProviderService>();

        [Fact]
        public async Task AnInvalidScreenNameIsReportedAndListedAndClearedWhenMended()
        {
            var screen = await AddScreenAsync(1);

            await SetScreenValueAsync(screen, "Name", "bad name");
            Assert.Equal(new[] { BadName }, await ErrorsAsync(screen));
            Assert.True(File.Exists(Path.Combine(Fixture.Get<IAppEnvService>().ProjectTempPath, "Validations.db")));
            var page = await Errors.GetByPageAsync(new PageRequest(0, 10, null, (IEnumerable<PageFilterItem>)null)).ToListAsync();
            Assert.Contains(page, e => e.ObjectUniqueId == screen && e.ErrorMessageKey == "ERROR_INVALIDCHARACTERS");

            await SetScreenValueAsync(screen, "Name", "Screen1");
            Assert.Empty(await ErrorsAsync(screen));
        }

        [Fact]
        public async Task ASearchTextSetOnTheFiltersOfOneRequestWithoutFiltersDoesNotNarrowAnother()
        {
            var screen = await AddScreenAsync(1);
            await SetScreenValueAsync(screen, "Name", "bad name");

            // As a paged list sets its search text on the filters of the request it is given.
            new PageRequest(0, 10, null, (IEnumerable<PageFilterItem>)null).Filters.SearchText = "NO_SUCH_ERROR";

            var page = await Errors.GetByPageAsync(new PageRequest(0, 10, null, (IEnumerable<PageFilterItem>)null)).ToListAsync();
            Assert.Contains(page, e => e.ObjectUniqueId == screen);
        }

        [Fact]
        public async Task ASetOfChangesIsValidatedAndItsErrorsRemovedByObjectType()
        {
            var screen = await AddScreenAsync(1);
            var model = await Screens.GetScreenAsync(screen);
            model.Name = "bad name";
            Assert.Empty(await ErrorsAsync(screen));

            // Recorded as the change collection builder records each object of a set it validates.
            var changes = new ChangeInfoCollection(Store, screen);
            changes.Add(ChangeType.Update, new ChangeInfo(ObjectType.Screen, null, screen, model.Name, screen));
            await Validation.ValidateAsync(new ValidationOptions(new List<ChangeInfoCollection> { changes }));
            Assert.Equal(new[] { BadName }, await ErrorsAsync(screen));

            await Validation.RemoveErrorsAsync(new RemoveErrorOptions { ObjectTypes = { ObjectType.Screen } });
            Assert.Empty(await ErrorsAsync(screen));
        }

        /// <summary>
        /// The script's blocks are all linked (Touch, its ScreenObject source, ChangeValue with a Variable target and a
        /// Constant value), so none is warned as not connected.
        /// </summary>
        [Fact]
        public async Task TheWholeProjectWithAScriptIsValidatedAndAnInvalidScreenReported()
        {
            var screen = await AddScreenAsync(1);
            (await Screens.GetScreenAsync(screen)).Name = "bad name";
            var scripts = Fixture.Get<IScriptBlockServiceFactory>().GetService(screen, Store);
            var trigger = Factory.CreateScriptObject(ScriptBlockType.Trigger, "Touch");
            var operation = Factory.CreateScriptObject(ScriptBlockType.Operation, "ChangeValue");
            var values = new[] { "ScreenObject", "Variable", "Constant" }.Select(v => Factory.CreateScriptObject(ScriptBlockType.Value, v)).ToArray();
            await scripts.AddAsync(trigger);
            foreach (var block in values.Prepend(operation))
            {
                await scripts.AddAsync(block, new BlockAddOptions { SectionIndex = 0 });
            }

            Assert.True(await scripts.ConnectAsync(trigger, values[0], new ConnectionData(0, 0, "Source", null)));
            Assert.True(await scripts.ConnectAsync(trigger, operation, new ConnectionData(0, 0, null, null)));
            Assert.True(await scripts.ConnectAsync(operation, values[1], new ConnectionData(0, 0, "Target", null)));
            Assert.True(await scripts.ConnectAsync(operation, values[2], new ConnectionData(0, 0, "Value", null)));

            await Validation.ValidateAsync(new ValidationOptions());

            Assert.Equal(new[] { BadName }, await ErrorsAsync(screen));
            foreach (var block in values.Prepend(operation).Prepend(trigger))
            {
                Assert.DoesNotContain(await ErrorsAsync(block.UniqueId), e => e.Contains("/" + Scripting.LocalizationTexts.BlockNotConnectedToActionWarning + "/"));
            }
        }
    }
}
