/*
 * Tests linking the variables of a device shared from another project to a device of this project,
 * using the in-memory services from HostServices. The constructor puts the shared source group,
 * types and instances in the store's External lists, and the target's groups and types in its
 * local lists. The first test calls BindingUtility directly: it applies a device link, then reads
 * back, resolves and deletes the instance links. The second drives the view model through a
 * "Create" button event. Each test gets new stores, because xUnit builds a new instance of the
 * class for each test.
 */
using System.Collections.Generic;
using System.Linq;
using MELSALIO.Swf.SharedKernel;
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using MELSALIO.Swf.VariableManagement;
using Xunit;

namespace MELSALIO.Swf.UI.Tests
{
    /// <summary>
    /// A source device shared from another project (instances Speed: INT and Motor: MotorData) and a
    /// target device of this project, each with one group; the target project knows INT and REAL.
    /// </summary>
    public class VariableBindingTests
    {
        /// <summary>
        /// Both devices and every instance support this one strategy, whose id the binding entity
        /// and the view model model both name.
        /// </summary>
        private static readonly CommunicationStrategy Strategy = new CommunicationStrategy(new CommunicationStrategyId("CODESYS_Strategy"), "CODESYS", "");

        /// <summary>
        /// The target project reference and the source project id are new for each test instance.
        /// </summary>
        private readonly IParticipantProjectReference _target = new ParticipantProjectReference(
            new SystemProjectReference(new Repository("repository"), SystemProjectId.NewId(), "copy"), ParticipantProjectId.NewId());
        private readonly ParticipantProjectId _sourceProjectId = ParticipantProjectId.NewId();
        private readonly VariableStore _variables = new VariableStore();
        private readonly BindingStore _bindings = new BindingStore();
        private readonly Device _sourceDevice;
        private readonly Device _targetDevice;
        private readonly Group _targetGroup;
        private readonly Group _projectGroup;

        public VariableBindingTests()
        {
            // The source device carries no ProjectId; the target device belongs to _target.
            _sourceDevice = new Device { Id = Ids.New<DeviceId>("source device"), Name = "PLC", SupportedCommunicationStrategies = new[] { Strategy } };
            _targetDevice = new Device { Id = Ids.New<DeviceId>("target device"), Name = "HMI", ProjectId = _target.Id, SupportedCommunicationStrategies = new[] { Strategy } };

            // The source group's parent is the source device's id, which is how
            // GetAllExternalGroups finds it.
            var sourceGroup = NewGroup("source group", _sourceDevice.Id);
            _variables.ExternalGroups.Add(new SystemData<Group> { ExternalParticipantProjectId = _sourceProjectId, SharedContent = sourceGroup });
            var motorData = new StructType { Name = "MotorData", Id = Ids.New<StructTypeId>("MotorData") };
            // The shared INT uses the same ElementaryDataTypeId as the target's INT, so it already
            // exists in the target; MotorData has no target counterpart, so binding Motor needs a
            // copy of it.
            _variables.ExternalTypes.Add(new SystemData<BaseType> { ExternalParticipantProjectId = _sourceProjectId, SharedContent = NewElementary("INT", ElementaryDataTypeIds.INT) });
            _variables.ExternalTypes.Add(new SystemData<BaseType> { ExternalParticipantProjectId = _sourceProjectId, SharedContent = motorData });
            foreach (var source in new[] { NewInstance("source Speed", "Speed", ElementaryDataTypeIds.INT, sourceGroup.Id), NewInstance("source Motor", "Motor", motorData.Id, sourceGroup.Id) })
            {
                _variables.ExternalInstances.Add(new SystemData<Instance> { ExternalParticipantProjectId = _sourceProjectId, SharedContent = source });
            }

            _targetGroup = NewGroup("target group", _targetDevice.Id);
            // A group whose parent is the project itself; the first test expects the copied
            // MotorData type to land here.
            _projectGroup = NewGroup("project group", _target.Id);
            _variables.Groups.AddRange(new[] { _targetGroup, _projectGroup });
            // The target project knows only INT and REAL.
            _variables.Types.AddRange(new[] { NewElementary("INT", ElementaryDataTypeIds.INT), NewElementary("REAL", ElementaryDataTypeIds.REAL) });
        }

        [Fact]
        public void DeviceLinkCreatesInstanceLinksThatResolveAndDelete()
        {
            var entity = new BindingEntity
            {
                SourceProjectId = _sourceProjectId,
                SourceDevice = new DeviceBindingVariables { DeviceId = _sourceDevice.Id, Device = _sourceDevice },
                TargetProjectReference = _target,
                TargetDevice = _targetDevice,
                CommunicationStrategyId = Strategy.StrategyId
            };
            var exchange = new DataExchange(_variables);

            // Applies the device link and, through it, the instance links; Instances is empty
            // before this call, so every instance found afterwards was created by it.
            BindingUtility.ApplyBinding(exchange, _bindings, entity);

            // One device link, and each source instance got a new auto instance in the target
            // device's group; the missing MotorData type was copied into the project group.
            var deviceLink = Assert.Single(_bindings.GetBindings(_target, "BindingStrategyEntityCollection"));
            Assert.Equal(_sourceDevice.Id, deviceLink.SourceId);
            Assert.Equal(_targetDevice.Id, deviceLink.DestId);
            // Every created instance is marked auto and placed in the target device's group.
            Assert.All(_variables.Instances, i => Assert.True(i.IsAuto && i.ParentId == _targetGroup.Id));
            Assert.Contains(_variables.Types, t => t.Name == "MotorData" && t.ParentId == _projectGroup.Id);
            // Each source instance gives one row; FlagBind marks the rows that have a link, and
            // the destination name equals the source name.
            var rows = BindingUtility.GetInstancesWithBinding(exchange, _bindings, entity).ToList();
            Assert.Equal(new[] { "Motor", "Speed" }, rows.Where(r => r.FlagBind).Select(r => r.DestinationBinding.DestName).OrderBy(n => n));

            var motorLink = rows.Single(r => r.Name == "Motor").DestinationBinding.Id;
            // Marking the link invalid makes the next read report it as not valid, as a failed
            // validation would.
            _bindings.Invalid.Add(motorLink);
            rows = BindingUtility.GetInstancesWithBinding(exchange, _bindings, entity).ToList();
            Assert.False(rows.Single(r => r.Name == "Motor").DestinationBinding.IsValid);
            // Only the invalid rows are resolved, after which every row reads as valid again.
            BindingUtility.ResolveBinding(_bindings, _target, rows.Where(r => !r.DestinationBinding.IsValid).Select(r => r.DestinationBinding.BindingInfo));
            rows = BindingUtility.GetInstancesWithBinding(exchange, _bindings, entity).ToList();
            Assert.All(rows, r => Assert.True(r.DestinationBinding.IsValid));

            // Deleting the instance links together with the device link leaves the store empty and
            // no row bound.
            BindingUtility.DeleteBinding(_bindings, _target, rows.Select(r => r.DestinationBinding.Id), deviceLink.Id);
            Assert.Empty(_bindings.Bindings);
            Assert.All(BindingUtility.GetInstancesWithBinding(exchange, _bindings, entity), r => Assert.False(r.FlagBind));
        }

        [Fact]
        public void NamesakeOfAnotherTypeIsNotOfferedAndGetsANewInstance()
        {
            // Target instances that share the source names but have other types: Speed is REAL
            // instead of INT, and Motor is INT instead of MotorData.
            var realSpeed = NewInstance("target Speed", "Speed", ElementaryDataTypeIds.REAL, _targetGroup.Id);
            var intMotor = NewInstance("target Motor", "Motor", ElementaryDataTypeIds.INT, _targetGroup.Id);
            _variables.Instances.AddRange(new[] { realSpeed, intMotor });
            // AnswerYes accepts any confirmation the view model asks for during Create.
            var holder = new CommonObjectHolder { ParticipantProjectReference = _target, DataExchangeService = new DataExchange(_variables), DataBindingService = _bindings, MessageDialogService = new AnswerYes() };
            var viewModel = new VariableBindingViewModel(holder, new VariableBindingModel
            {
                SourceProjectId = _sourceProjectId,
                TargetProjectReference = _target,
                SourceDevice = new DeviceBindingVariables { DeviceId = _sourceDevice.Id, Device = _sourceDevice },
                TargetDevice = _targetDevice,
                CommunicationStrategy = Strategy
            });
            // The view model handles button events raised through EventsManager; unsubscribing in
            // finally stops it from handling later clicks even when an assertion fails.
            try
            {
                // Speed (INT) on the target is REAL, Motor (MotorData) is INT: neither is offered.
                Assert.All(viewModel.SourceInstanceVariables, s => Assert.Empty(s.SelectedDestInstances));

                // Raises the "Create" button event of "VariableBindingView", which the view model
                // handles in place of a real click.
                EventsManager.InvokeButtonClickEvent("VariableBindingView", "Create");

                var speed = viewModel.SourceInstanceVariables.Single(s => s.Name == "Speed");
                Assert.True(speed.FlagBind);
                // Speed is bound to a new INT instance, not to the REAL namesake, and neither
                // namesake appears in any link.
                var destination = _variables.Instances.Single(i => i.Id == speed.DestinationBinding.DestId);
                Assert.NotEqual(realSpeed.Id, destination.Id);
                Assert.Equal(ElementaryDataTypeIds.INT, destination.TypeId);
                Assert.DoesNotContain(_bindings.Bindings, b => b.DestId == realSpeed.Id || b.DestId == intMotor.Id);
            }
            finally
            {
                viewModel.UnsubscribeEvents();
            }
        }

        private static Group NewGroup(string id, Id parentId)
        {
            var group = new Group { ParentId = parentId };
            ((IdentifiedObject)group).Id = Ids.New<GroupId>(id);
            return group;
        }

        /// <summary>
        /// The type takes the given id, so a source type and a target type built with the same
        /// ElementaryDataTypeId count as the same type.
        /// </summary>
        private static ElementaryDataType NewElementary(string name, ElementaryDataTypeId id)
        {
            var type = new ElementaryDataType { Name = name };
            ((IdentifiedObject)type).Id = id;
            return type;
        }

        /// <summary>
        /// Every instance supports Strategy and gets a reflection-made id from the given string.
        /// </summary>
        private static Instance NewInstance(string id, string name, BaseTypeId typeId, GroupId groupId)
        {
            return new Instance
            {
                Id = Ids.New<InstanceId>(id), Name = name, TypeId = typeId, ParentId = groupId,
                SupportedCommunicationStrategies = new[] { Strategy }
            };
        }
    }
}
