/*
 * Reads a project's own groups, instances and types through the variable management service. It
 * builds InstanceModel objects for the instances a device can use. GetInstances takes the device's
 * group ids from GetDeviceGroups, keeps instances parented by one of those groups that also
 * support the requested communication strategy, and pairs each with its type.
 */
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    internal static class InternalProjectHelper
    {
        #region Methods

        /// <summary>
        ///     Gets the project group id
        /// </summary>
        internal static GroupId GetProjectGroup(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, IParticipantProjectReference projectContext)
        {
            // Picks the first group whose parent is the project itself, and yields null when there
            // is no such group.
            return variableManagementService.GetAllGroups(projectReference, projectContext).FirstOrDefault(id => id.ParentId == projectReference.Id)?.Id;
        }

        /// <param name="deviceId">Device id</param>
        internal static IEnumerable<GroupId> GetDeviceGroups(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, DeviceId deviceId)
        {
            // Only groups directly under the device are returned; nested groups are not followed.
            return variableManagementService.GetAllGroups(projectReference).Where(g => g.ParentId.Equals(deviceId)).Select(g => g.Id);
        }

        internal static IEnumerable<InstanceModel> GetInstances(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, Device device, CommunicationStrategyId communicationStrategyId)
        {
            List<InstanceModel> result = new List<InstanceModel>();

            try
            {
                var groups = GetDeviceGroups(variableManagementService, projectReference, device.Id);

                // Each instance's own strategy list decides the match, and parent ids are compared
                // by Value.
                var res = variableManagementService.GetAllInstances(projectReference, projectReference).Where(i => i.SupportedCommunicationStrategies != null
                                                                                                  && i.SupportedCommunicationStrategies.Any(c => c.StrategyId == communicationStrategyId)
                                                                                                  && groups.Any(g => g.Value == i.ParentId.Value));

                var types = variableManagementService.GetAllTypes(projectReference, projectReference).ToList();

                foreach (var inst in res)
                {

                    // First throws if no type has this id. The exception is caught below, and the
                    // models added before it are returned.
                    var instanceBaseType = types.First(t => t.Id == inst.TypeId);

                    // New models start unbound, unresolved and selected.
                    InstanceModel ins = new InstanceModel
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

                    result.Add(ins);
                }
            }
            catch (Exception)
            {
            }


            return result;
        }

        internal static Instance GetInstance(IVariableManagementService variableManagementService, IParticipantProjectReference projectReference, InstanceId instanceId)
        {
            // The project reference serves both as the project and as its own context.
            return variableManagementService.GetInstance(projectReference, instanceId, projectReference);
        }

        #endregion
    }
}
