/*
 * Reads and writes data bindings from a source project's device and instances to a target
 * project's device. GetInstancesWithBinding loads the source device's instances for one strategy.
 * It then attaches existing instance bindings for this device pair whose destination sits in a
 * group of the target device, adds placeholder rows for bindings whose source instance is missing,
 * and marks validity. ApplyBinding creates the device binding once, then, for each selected
 * unbound instance, clones its type when needed, creates or reuses a destination instance, and
 * records a binding tagged with both device ids. DeleteBinding and ResolveBinding pass ids on to
 * the binding service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELSALIO.Swf.DataExchangeBrick;
using MELSALIO.Swf.DataBinding;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableManagement;
using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    internal static class BindingUtility
    {
        /// <summary>
        /// Strategy names separate device-level from instance-level bindings; the same names are
        /// used both to query and to create bindings, so changing one breaks the lookup of existing
        /// links.
        /// </summary>
        private const string DeviceBindingStrategyName = "BindingStrategyEntityCollection";
        private const string InstanceBindingStrategyName = "BindingStrategyEntity";

        internal static IEnumerable<InstanceModel> GetInstancesWithBinding(IDataExchangeService dataExchangeService, IDataBindingService dataBindingService, BindingEntity bindingEntity)
        {
            var sourceInstanceVariables = ExternalProjectHelper.GetExternalInstances(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, bindingEntity.SourceDevice.Device, bindingEntity.CommunicationStrategyId);
            // Loading comes first because the update step marks, and appends to, the rows this
            // call returns.
            sourceInstanceVariables = UpdateInstanceBindingsInformation(dataExchangeService, dataBindingService, bindingEntity, sourceInstanceVariables);
            return sourceInstanceVariables;
        }

        private static IEnumerable<InstanceModel> UpdateInstanceBindingsInformation(IDataExchangeService dataExchangeService, IDataBindingService dataBindingService, BindingEntity bindingEntity, IEnumerable<InstanceModel> sourceInstanceVariables)
        {
            IEnumerable<InstanceModel> sourceInstances = sourceInstanceVariables;

            // Keeps only instance-level bindings from this entity's source project; narrowing to
            // this device pair happens in FilterDataBindings.
            var bindings = dataBindingService.GetBindings(bindingEntity.TargetProjectReference, InstanceBindingStrategyName, null).Where(b => b.SourceProjectId.Value.Equals(bindingEntity.SourceProjectId.Value));

            var deviceLevelBindings = FilterDataBindings(dataExchangeService, bindingEntity, bindings);

            sourceInstances = UpdateBindingInformation(dataExchangeService, bindingEntity.TargetProjectReference, sourceInstances, deviceLevelBindings);
            // Validation runs last because it finds rows through the DestinationBinding that the
            // update step attaches.
            return ValidateBindings(dataBindingService, bindingEntity.TargetProjectReference, sourceInstances);
        }

        private static IEnumerable<DataBinding.DataBinding> FilterDataBindings(IDataExchangeService dataExchangeService, BindingEntity bindingEntity, IEnumerable<DataBinding.DataBinding> projectLevelBindings)
        {
            // Matches the tags ApplyBinding writes. A binding with no tags yields null and is
            // dropped unless the compared id is also null; one with tags but missing either key
            // makes First throw.
            var deviceLevelBindings = projectLevelBindings.Where(b => 
                b.Tag?.First(t => t.Key.Equals("SourceDeviceId")).Value == bindingEntity.SourceDevice.Device.Id.Value &&
                b.Tag?.First(t => t.Key.Equals("DestDeviceId")).Value == bindingEntity.TargetDevice.Id.Value);

            // Groups of the target device decide which destination instances still count as part
            // of this device pair.
            var groups = InternalProjectHelper.GetDeviceGroups(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, bindingEntity.TargetDevice.Id).ToList();
            return GetValidBindings(dataExchangeService, bindingEntity, deviceLevelBindings, groups);
        }

        private static List<DataBinding.DataBinding> GetValidBindings(IDataExchangeService dataExchangeService, BindingEntity bindingEntity, IEnumerable<DataBinding.DataBinding> deviceLevelBindings, List<GroupId> groups)
        {
            var validBindings = new List<DataBinding.DataBinding>();
            foreach (var deviceLevelBinding in deviceLevelBindings)
            {
                var destInstance = InternalProjectHelper.GetInstance(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, deviceLevelBinding.DestId as InstanceId);
                // A binding is kept only when its destination instance exists and its parent is
                // one of the target device's groups. For example, a destination moved to another
                // device's group is dropped here.
                if (destInstance != null && !groups.Any(d => d.Value.Equals(destInstance.ParentId.Value)))
                    destInstance = null;

                if (destInstance != null)
                    validBindings.Add(deviceLevelBinding);
            }
            return validBindings;
        }

        private static IEnumerable<InstanceModel> UpdateBindingInformation(IDataExchangeService dataExchangeService, IParticipantProjectReference targetProjectReference, IEnumerable<InstanceModel> sourceInstanceVariables, IEnumerable<DataBinding.DataBinding> dataBindings)
        {
            // Materialized so rows can be flagged in place and placeholder rows appended.
            var instances = sourceInstanceVariables.ToList();
            foreach (var dataBinding in dataBindings)
            {
                // Rows with a null InstanceId never match, so placeholder rows added earlier in
                // the loop are skipped.
                var instance = instances.FirstOrDefault(d => d.InstanceId != null && d.InstanceId.Value == dataBinding.SourceId.Value);

                if (instance != null)
                {
                    var instanceBinding = new DestinationBindingModel
                    {
                        Id = dataBinding.Id,
                        DestId = dataBinding.DestId,
                        BindingInfo = dataBinding,
                        DestName = InternalProjectHelper.GetInstance(dataExchangeService.VariableService, targetProjectReference,dataBinding.DestId as InstanceId)?.Name
                    };

                    // Marking the row bound and selected keeps ApplyBinding from creating a second
                    // binding for it.
                    instance.FlagBind = true;
                    instance.FlagSelected = true;
                    instance.DestinationBinding = instanceBinding;
                }
                else
                {
                    // The source instance is no longer among the loaded rows, so a row named "*
                    // Deleted *" is added. It has FlagBind set, no InstanceId and FlagSelected
                    // false, so the binding stays visible but ApplyBinding ignores it.
                    var newInstance = new InstanceModel();
                    var instanceBinding = new DestinationBindingModel
                    {
                        Id = dataBinding.Id,
                        DestId = dataBinding.DestId,
                        BindingInfo = dataBinding,
                        DestName = InternalProjectHelper.GetInstance(dataExchangeService.VariableService, targetProjectReference, dataBinding.DestId as InstanceId).Name
                    };

                    newInstance.Name = "* Deleted *";
                    newInstance.FlagBind = true;
                    newInstance.FlagSelected = false;
                    newInstance.DestinationBinding = instanceBinding;
                    instances.Add(newInstance);
                }
            }

            return instances;
        }

        private static IEnumerable<InstanceModel> ValidateBindings(IDataBindingService dataBindingService, IParticipantProjectReference targetProjectReference, IEnumerable<InstanceModel> sourceInstanceVariables)
        {
            var instances = sourceInstanceVariables.ToList();
            // The service returns pairs keyed by binding; a key's Id is matched to a row's
            // DestinationBinding.Id, and rows without a match keep IsValid true.
            var results = dataBindingService.ValidateBindings(targetProjectReference, InstanceBindingStrategyName);

            foreach (var kvPair in results)
            {
                // Only the first row carrying that binding Id is updated.
                var instance = instances.FirstOrDefault(e => e.DestinationBinding != null && e.DestinationBinding.Id == kvPair.Key.Id);
                if (instance != null)
                    instance.DestinationBinding.IsValid = kvPair.Value.IsValid;
            }
            return instances;
        }

        /// <summary>
        /// Links a whole device: the device link if needed, then a link for every source instance
        /// that the loader selects.
        /// </summary>
        internal static void ApplyBinding(IDataExchangeService dataExchangeService, IDataBindingService dataBindingService, BindingEntity bindingEntity)
        {
            ApplyBinding(dataExchangeService, dataBindingService, bindingEntity, null);
        }

        /// <summary>
        /// When sourceInstances is null, the instances are reloaded from the source device, and
        /// only rows the loader marks as selected and unbound are linked.
        /// </summary>
        internal static void ApplyBinding(IDataExchangeService dataExchangeService, IDataBindingService dataBindingService, BindingEntity bindingEntity, IEnumerable<InstanceModel> sourceInstances)
        {
            // The device binding is created before any instance binding, which mirrors
            // DeleteBinding removing instance bindings first.
            if (IsDeviceBindingRequired(dataBindingService, bindingEntity))
            {
                var dataBinding1 = new DataBinding.DataBinding
                {
                    SourceProjectId = bindingEntity.SourceProjectId,
                    SourceId = (Id)bindingEntity.SourceDevice.DeviceId,
                    BindingStrategyName = DeviceBindingStrategyName,
                    DestProjectId = bindingEntity.TargetProjectReference.Id,
                    DestId = (Id)bindingEntity.TargetDevice.Id
                };
                dataBindingService.CreateBinding(bindingEntity.TargetProjectReference, dataBinding1);
            }

            if (sourceInstances == null)
            {
                sourceInstances = ExternalProjectHelper.GetExternalInstances(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, bindingEntity.SourceDevice.Device, bindingEntity.CommunicationStrategyId);
            }

            // New destination instances go into the first group of the target device, so the
            // device must have at least one group, or First throws.
            var groups = InternalProjectHelper.GetDeviceGroups(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, bindingEntity.TargetDevice.Id).ToList();
            // Cloned types are placed in the target project's group rather than in a device group.
            var projectGroup = InternalProjectHelper.GetProjectGroup(dataExchangeService.VariableService, bindingEntity.TargetProjectReference, bindingEntity.TargetProjectReference);
            // For example, with rows for one bound and selected instance, one selected and unbound
            // instance, and one unselected instance, only the selected unbound instance is
            // processed.
            var selectedSourceInstances = sourceInstances.Where(i => i.FlagSelected && !i.FlagBind).ToList();
            // The list grows as types are cloned, so later instances of the same type reuse the
            // clone instead of cloning again.
            var listTypes = dataExchangeService.VariableService.GetAllTypes(bindingEntity.TargetProjectReference, bindingEntity.TargetProjectReference).ToList();

            // One tag list is shared by every binding created in this call; FilterDataBindings
            // reads these keys back to select bindings for this device pair.
            var tagKeyValuePairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("SourceDeviceId", bindingEntity.SourceDevice.DeviceId.Value),
                new KeyValuePair<string, string>("DestDeviceId", bindingEntity.TargetDevice.Id.Value)
            };

            foreach (var instance in selectedSourceInstances)
            {
                // Types are matched by name only; a missing type is cloned recursively from the
                // source project, then fetched and cached in listTypes.
                if (listTypes.All(t => t.Name != instance.InstanceBaseType.Name))
                {
                    var instanceTypeId = dataExchangeService.Utilities.CloneTypeRecursively(bindingEntity.TargetProjectReference, projectGroup, bindingEntity.SourceProjectId, instance.InstanceBaseType.Id);

                    var type = dataExchangeService.VariableService.GetBaseType(bindingEntity.TargetProjectReference, instanceTypeId, bindingEntity.TargetProjectReference);
                    listTypes.Add(type);
                }

                Id instanceId;
                // With no selected destination, a new instance is created; otherwise the first
                // selected destination is reused and no new instance is made.
                if (instance.SelectedDestInstances == null || !instance.SelectedDestInstances.Any(i => i.FlagSelected))
                {
                    // The new instance copies the source instance's fields, is marked IsAuto, and
                    // keeps only the strategy matching this entity's CommunicationStrategyId.
                    var newInstance = new MELSALIO.Swf.VariableManagement.Instance
                    {
                        ParentId = (Id)groups.First(),
                        Name = instance.OriginalInstance.Name,
                        NameSpacePrefix = instance.OriginalInstance.NameSpacePrefix,
                        TypeId = listTypes.First(t => t.Name == instance.InstanceBaseType.Name).Id,
                        VarType = instance.OriginalInstance.VarType,
                        Description = instance.OriginalInstance.Description,
                        Address = instance.OriginalInstance.Address,
                        IsAuto = true,
                        SupportedCommunicationStrategies = instance.OriginalInstance.SupportedCommunicationStrategies.Where(c => c.StrategyId.Value.Equals(bindingEntity.CommunicationStrategyId.Value))
                    };
                    instanceId = dataExchangeService.VariableService.CreateInstance(bindingEntity.TargetProjectReference, newInstance).Id;
                }
                else
                {
                    instanceId = instance.SelectedDestInstances.First(i => i.FlagSelected).InstanceId;
                }

                // Links the source row's InstanceId to the created or reused destination instance,
                // within the target project.
                var dataBinding2 = new DataBinding.DataBinding
                {
                    SourceProjectId = bindingEntity.SourceProjectId,
                    SourceId = (Id)instance.InstanceId,
                    BindingStrategyName = InstanceBindingStrategyName,
                    DestProjectId = bindingEntity.TargetProjectReference.Id,
                    DestId = instanceId,
                    Tag = tagKeyValuePairs,
                };
                dataBindingService.CreateBinding(bindingEntity.TargetProjectReference, dataBinding2);
            }
        }

        /// <summary>
        /// Returns false when a device binding from the same source project already joins this
        /// source device to this target device, so ApplyBinding never creates it twice.
        /// </summary>
        private static bool IsDeviceBindingRequired(IDataBindingService dataBindingService, BindingEntity bindingEntity)
        {
            var bindings = dataBindingService.GetBindings(bindingEntity.TargetProjectReference, DeviceBindingStrategyName, null).Where(b => b.SourceProjectId.Value.Equals(bindingEntity.SourceProjectId.Value));

            if (bindings.Any(dataBinding => dataBinding.SourceId.Value.Equals(bindingEntity.SourceDevice.DeviceId.Value) && dataBinding.DestId.Value.Equals(bindingEntity.TargetDevice.Id.Value)))
                return false;

            return true;
        }

        /// <summary>
        /// Sends one resolve call per binding, in the order given.
        /// </summary>
        internal static void ResolveBinding(IDataBindingService dataBindingService, IParticipantProjectReference targetProjectReference, IEnumerable<DataBinding.DataBinding> bindings)
        {
            foreach (var binding in bindings)
            {
                dataBindingService.ResolveBinding(targetProjectReference, binding.Id);
            }
        }

        /// <summary>
        /// Removes only instance bindings and leaves the device binding in place.
        /// </summary>
        internal static void DeleteBinding(IDataBindingService dataBindingService, IParticipantProjectReference targetProjectReference, IEnumerable<DataBindingId> instanceBindings)
        {
            DeleteBinding(dataBindingService, targetProjectReference, instanceBindings, null);
        }

        internal static void DeleteBinding(IDataBindingService dataBindingService, IParticipantProjectReference targetProjectReference, IEnumerable<DataBindingId> instanceBindings, DataBindingId deviceBindingId)
        {
            // instance/variable level bindings need to be deleted before device level bindings.
            // otherwise, while deleting device level binding, instances under that device level binding are deleted.
            foreach (var instanceBind in instanceBindings)
            {
                dataBindingService.DeleteBinding(targetProjectReference, instanceBind);
            }

            // The device binding is removed last, and only when an id is given.
            if (deviceBindingId != null)
                dataBindingService.DeleteBinding(targetProjectReference, deviceBindingId);
        }
    }

    /// <summary>
    /// Value type that carries both sides of one device pairing: source project and device, target
    /// project and device, and the strategy used to pick source instances.
    /// </summary>
    internal struct BindingEntity
    {
        internal ParticipantProjectId SourceProjectId { get; set; }
        internal DeviceBindingVariables SourceDevice { get; set; }
        internal IParticipantProjectReference TargetProjectReference { get; set; }
        internal Device TargetDevice { get; set; }
        internal CommunicationStrategyId CommunicationStrategyId  { get; set; }
    }
}
