/*
 * These tests exercise drivers, equipment and PLC addresses on the shared fixture. Each test
 * creates a fresh project from the first en-US template. It then adds a Modbus TCP driver and one
 * equipment under it through the driver service of that project's store. It closes the project in
 * a finally block, so the next test on the shared container starts with no project open.
 */
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Drivers and equipment: created, read, patched and deleted; PLC addresses created, validated and split through
    /// the driver manager, and their definitions read, over the Modbus TCP driver the data ships.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class DriverJobTests
    {
        private readonly DomainFixture _fixture;
        private readonly IProjectService _projectService;

        public DriverJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            // The project service is resolved once and used for creating and closing the project
            // in every test.
            _projectService = fixture.Get<IProjectService>();
        }

        [Fact]
        public async Task ADriverAndItsEquipmentAreCreatedPatchedAndDeleted()
        {
            var (service, driver, equipment) = await CreateProjectWithEquipmentAsync();
            try
            {
                var patch = _fixture.Get<IPatchFactory>().CreatePatch<Equipment>(equipment.UniqueId);
                // The port is written as a long, and the assertion below compares the read value
                // against 503L. A stored value of another numeric type would fail that comparison.
                patch.Replace("EquipmentConfig.Port", 503L);
                await service.ApplyPatchAsync(patch);

                var read = await service.GetByIdAsync<Driver>(driver.UniqueId);
                Assert.Equal("ModbusTCPDriver", read.InternalName);
                Assert.Equal("ModbusTCP", read.ModuleName);
                var readEquipment = await service.GetEquipmentByName("PLC1").SingleAsync();
                Assert.Equal(driver.UniqueId, readEquipment.ParentId);
                Assert.Equal(503L, readEquipment.GetValue("EquipmentConfig.Port"));

                // The equipment is deleted before its parent driver, and the count is checked
                // after each deletion.
                await service.DeleteByIdAsync<Equipment>(equipment.UniqueId);
                Assert.Equal(0, await service.GetAllCountAsync<Equipment>());
                await service.DeleteByIdAsync<Driver>(driver.UniqueId);
                Assert.Equal(0, await service.GetAllCountAsync<Driver>());
            }
            finally
            {
                // Closing runs even when an assertion fails, so a failed test can't leave its
                // project open for the others.
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task PlcAddressesAreCreatedValidatedAndSplitThroughTheDriverManager()
        {
            var (_, driver, equipment) = await CreateProjectWithEquipmentAsync();
            try
            {
                var manager = _fixture.Get<IDriverManagerInterface>();

                // The area and offset parts are joined into "HR100", and SplitAddress is expected
                // to return the same two parts.
                Assert.Equal("HR100", manager.CreateAddress(equipment, new[] { "HR", "100" }, VariableTypes.INT, driver));
                Assert.Equal(new[] { "HR", "100" }, manager.SplitAddress(driver, equipment, "HR100", VariableTypes.INT));
                // The same text "C10" is expected to pass for BOOL but fail for INT. Likewise
                // "HR65535" passes for INT but is out of range for DINT, so validation depends on
                // the data type as well as the text.
                Assert.Equal(ResultCode.Ok, manager.ValidateAddress(driver, equipment, VariableTypes.BOOL, "C10"));
                Assert.Equal(ResultCode.InvalidAddress, manager.ValidateAddress(driver, equipment, VariableTypes.INT, "C10"));
                Assert.Equal(ResultCode.Ok, manager.ValidateAddress(driver, equipment, VariableTypes.INT, "HR65535"));
                Assert.Equal(ResultCode.OverRangeError, manager.ValidateAddress(driver, equipment, VariableTypes.DINT, "HR65535"));
                Assert.Equal(ResultCode.FormatError, manager.ValidateAddress(driver, equipment, VariableTypes.INT, "100HR"));

                var definitions = _fixture.Get<IDeviceAddressPropertyDefinitionReader>().GetDeviceAddressPropertyDefinition(
                    driver.ModuleName, driver.Id, equipment.Id, equipment.UniqueId, nameof(VariableTypes.INT));
                // For INT the definitions are expected in exactly this order: data type, area,
                // offset.
                Assert.Equal(new[] { "DeviceAddressDataType", "Area", "Offset" }, definitions.Select(d => d.PropertyName));
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        private async Task<(IDriverService Service, Driver Driver, Equipment Equipment)> CreateProjectWithEquipmentAsync()
        {
            await _projectService.CreateProjectAsync(_projectService.GetProjectTemplates("en-US").First());
            // The store id is read only after CreateProjectAsync, which the test relies on to set
            // the current project.
            var store = new StoreInfo { StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
            var service = _fixture.Get<IServiceFactory>().GetService<IDriverService>(store);
            var factory = _fixture.Get<IPropertyObjectFactory>();

            // The second argument, "ModbusTCPDriver", is the value the first test reads back as
            // InternalName.
            var driver = factory.CreatePropertyObject<Driver>(ObjectType.Driver, "ModbusTCPDriver", "ModbusTCP01", store);
            driver.PortName = "Ethernet1";
            await service.AddAsync(driver);
            var equipment = factory.CreatePropertyObject<Equipment>(ObjectType.Equipment, "ModbusTCPEquipment", "PLC1", store);
            // The parent link is set before AddAsync, and the first test reads it back to confirm
            // the equipment sits under the driver.
            equipment.ParentId = driver.UniqueId;
            await service.AddAsync(equipment);
            return (service, driver, equipment);
        }
    }
}
