using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;
using JaldeMex.SymbolSharing;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// A variable import from a symbol file: the variable service's importer reads it through the symbol
    /// reader the start registers, which asks the symbol-sharing engine for the file; the engine refuses its modules
    /// (their descriptions can't be verified here), and the importer reports that as the file not being supported.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class SymbolImportJobTests : ProjectJobTestBase
    {
        public SymbolImportJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task ASymbolFileImportStopsAtTheEnginesGateAndIsReportedAsNotSupported()
        {
            var drivers = Service<IDriverService>();
            var driver = Create<Driver>(ObjectType.Driver, "ModbusTCPDriver", "Drv");
            await drivers.AddAsync(driver);
            var equipment = Create<Equipment>(ObjectType.Equipment, "ModbusTCPEquipment", "PLC1");
            equipment.ParentId = driver.UniqueId;
            await drivers.AddAsync(equipment);
            var file = NewFile("plant.xsy");
            File.WriteAllText(file, "");

            var result = await Service<IVariableService>().Import(
                new SymbolImportParams(file, ImportFileType.CompactSymbol, Store, Reporter()) { EquipmentName = "PLC1" });

            Assert.False(SymbolsSharingManager.SecurityPassed);
            Assert.False(result.Imported);
            Assert.Equal("INFO_SYMBOLFILE_NOTSUPPORTED", result.InformationKey);
            Assert.Empty(await Service<IVariableService>().GetByFilterAsync<Variable>().ToListAsync());
        }
    }
}
