/*
 * Collects the groups and instances an external project holds for one device and turns those
 * instances into InstanceModel objects for binding. GetExternalDeviceGroups fetches the device's
 * own groups, then GetGroups walks down through their child groups level by level. Both rely on
 * the service kept in a shared static field, so GetExternalDeviceGroups must run before GetGroups.
 * GetExternalInstances reads the instances in all of those groups, keeps the ones matching the
 * requested communication strategy and pairs each with its type.
 */
using MELSALIO.Swf.SharedKernel;
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    internal static class ExternalProjectHelper
    {
        /// <summary>
        /// Set on every GetExternalDeviceGroups call and read by GetGroups while it recurses.
        /// </summary>
        private static IVariableManagementService _variableManagementService = null;

        /// <summary>
        ///      Queries data service to retrieve all sharedGroups of type application of a external project given device id
        /// </summary>
        internal static IEnumerable<GroupId> GetExternalDeviceGroups(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, DeviceId deviceId)
        {
            _variableManagementService = variableManagementService;

            var res = (variableManagementService.GetAllExternalGroups(projectReference, new List<DeviceId> { deviceId }));

            // GetGroups is only called when the first query returned something, so the null check
            // here also guards the concatenation below.
            var gr = res != null ? GetGroups(projectReference, res) : null;

            // Returns the ids of the device's own groups followed by all their descendants, or
            // null when the first query returns null. For example, device groups [A], with A
            // holding B and B holding nothing, gives [A, B].
            return (res != null ? res.Concat(gr) : null)?.Select(g => g.SharedContent.Id);
        }

        private static IEnumerable<SystemData<Group>> GetGroups(IParticipantProjectReference projectReference, IEnumerable<SystemData<Group>> baseGroups)
        {
            List<SystemData<Group>> result = new List<SystemData<Group>>();

            // Fetches every group whose parent is any group in baseGroups in one call. A null
            // entry passes a null id.
            var child = _variableManagementService.GetAllExternalGroups(projectReference, baseGroups.Select(g => g?.SharedContent?.Id));

            // Recursion ends at the first level whose query returns null or no groups.
            if (child != null && child.Any())
            {
                result.AddRange(child);
                // Each deeper level is appended after its parents, so the result is ordered level
                // by level.
                result.AddRange(GetGroups(projectReference, child));
            }

            return result;
        }

        /// <summary>
        ///      Gets instances
        /// </summary>
        internal static IEnumerable<InstanceModel> GetExternalInstances(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, Device device, CommunicationStrategyId communicationStrategyId)
        {
            List<InstanceModel> result = new List<InstanceModel>();

            try
            {
                var deviceGroupIds = GetExternalDeviceGroups(variableManagementService, projectReference, device.Id);

                var ins = GetExternalInstances(variableManagementService, projectReference, deviceGroupIds);

                foreach (var i in ins)
                {
                    // Every instance gets the same strategy list from the device, so the filter
                    // below keeps either all instances or none.
                    i.SharedContent.SupportedCommunicationStrategies = device.SupportedCommunicationStrategies;
                }

                var res = ins?.Where(i => i.SharedContent.SupportedCommunicationStrategies != null && i.SharedContent.SupportedCommunicationStrategies.Any(c => c.StrategyId == communicationStrategyId))
                             .Select(i => i.SharedContent);


                var types = variableManagementService.GetAllExternalTypes(projectReference).ToList();

                foreach (var inst in res)
                {
                    // First throws when no external type has this id. The catch below then returns
                    // only the models built so far.
                    var instanceBaseType = types.First(t => t.SharedContent.Id == inst.TypeId).SharedContent;

                    InstanceModel instanceModel = new InstanceModel
                    {
                        FlagBind = false,
                        FlagMarkResolved = false,
                        FlagSelected = true,
                        InstanceId = inst.Id,
                        ParentId = inst.ParentId,
                        TypeId = inst.TypeId,
                        Name = inst.Name,
                        OriginalInstance = inst,
                        InstanceBaseType = instanceBaseType
                    };

                    result.Add(instanceModel);
                }
            }
            catch (Exception)
            {
            }


            return result;
        }

        internal static IEnumerable<SystemData<Instance>> GetExternalInstances(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, IEnumerable<GroupId> deviceGroupIds)
        {
            return variableManagementService.GetAllExternalInstances(projectReference, deviceGroupIds);
        }
    }
}
