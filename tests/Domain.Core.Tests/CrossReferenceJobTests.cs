using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.CrossReferenceManagement;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Cross references: a direct text is found in the screens and replaced there, a binding source is found in the
    /// variables bound to it and replaced by another.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class CrossReferenceJobTests : ScreenJobTestBase
    {
        public CrossReferenceJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private ICrossReferenceService CrossReferences => Fixture.Get<ICrossReferenceService>();

        private Task<List<IReferenceItem>> SearchAsync(SearchInfoBase searchInfo, TargetScope scope)
        {
            searchInfo.StoreInfo = Store;
            searchInfo.ScopeParameters = new List<ScopeParameterItem> { new ScopeParameterItem { TargetScope = scope } };
            return CrossReferences.SearchAsync(searchInfo, default).ToListAsync().AsTask();
        }

        [Fact]
        public async Task ADirectTextIsFoundInAScreenDescriptionAndReplaced()
        {
            var screen = await AddScreenAsync(1);
            await AddScreenAsync(2);
            await SetScreenValueAsync(screen, "Description", "pump start");

            var found = (await SearchAsync(new NonBindingSearchInfo { SearchType = NonBindingSourceType.DirectText, SearchText = "*pump*" }, TargetScope.AllScreens))
                .Cast<NonBindingReferenceItem>().ToList();
            var item = Assert.Single(found);
            Assert.Equal(screen, item.TargetId);
            Assert.Equal("Description", item.TargetPropertyName);

            var replaced = await CrossReferences.ReplaceAsync(new NonBindingReplaceInfo
            {
                StoreInfo = Store, SourceType = NonBindingSourceType.DirectText, ReplaceText = "fan start", TargetInfo = found
            }, null);
            Assert.Equal(1, replaced);
            Assert.Equal("fan start", (await Screens.GetScreenAsync(screen)).GetValue("Description"));
        }

        [Fact]
        public async Task AScanRateBindingIsFoundOnItsVariableAndReplacedByAnotherScanRate()
        {
            foreach (var name in new[] { "Slow", "Fast" })
            {
                await Service<IScanRateService>().AddAsync(Factory.CreatePropertyObject<ScanRate>(ObjectType.ScanRate, null, name));
            }

            var variable = Factory.CreatePropertyObject<Variable>(ObjectType.Variable, null, "Temp");
            variable.DataType = "INT";
            await Service<IVariableService>().AddAsync(variable);
            await Service<IBindingService>().SetBindingAsync(new BindingValue(BindingType.ScanRate, "Slow")
                .CreateBindingInfo(ObjectType.Variable, null, variable.UniqueId, variable.FullName, nameof(Variable.ScanRate), variable.ParentIds));

            var found = (await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Slow" }, TargetScope.Variables))
                .Cast<BindingReferenceItem>().ToList();
            var item = Assert.Single(found);
            Assert.Equal("Variable", item.TargetType);
            Assert.Equal("Temp.ScanRate", item.TargetPath);

            var replaced = await CrossReferences.ReplaceAsync(new BindingReplaceInfo
            {
                StoreInfo = Store, BindingIds = new[] { item.BindingId }, TargetInfo = found, ReplaceText = "Fast",
                ObjectNameToReplace = "Slow", SearchedObjectType = BindingType.ScanRate, ReplaceOption = ReplaceOption.FullReplace
            }, new ReplaceAdditionalOption());
            Assert.Equal(1, replaced);
            Assert.Single(await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Fast" }, TargetScope.Variables));
            Assert.Empty(await SearchAsync(new BindingSearchInfo { BindingType = BindingType.ScanRate, SearchText = "Slow" }, TargetScope.Variables));
        }
    }
}
