using System.Collections.Generic;
using MELSALIO.Swf.SharedKernel;
using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Every operation is scoped to the project given by participantProjectReference. The optional
    /// participantProjectContext names the calling project when it differs.
    /// </summary>
    public interface IVariableManagementService
    {
        #region Instance

        /// <summary>
        /// Gets all <see cref="Instance">instances</see>, or the specified ones. 
        /// </summary>
        /// <param name="participantProjectReference">
        /// The caller <see cref="IParticipantProjectReference"/> that identifies the project on which
        /// the operation should be executed
        /// </param>
        /// <param name="participantProjectContext">A valid instance of type <see cref="IParticipantProjectReference"/>. 
        /// </param>
        /// <returns>
        /// Returns all instances defined -- even if the call is made from a child project to the master project. 
        /// </returns>
        IEnumerable<Instance> GetAllInstances(IParticipantProjectReference participantProjectReference,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Fetches one instance by id in the given project.
        /// </summary>
        Instance GetInstance(IParticipantProjectReference participantProjectReference, InstanceId instanceId,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Batch form of GetInstance.
        /// </summary>
        IEnumerable<Instance> GetInstances(IParticipantProjectReference participantProjectReference,
            IEnumerable<InstanceId> instanceIds, IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns the created instance, which carries the id the service assigned.
        /// </summary>
        Instance CreateInstance(IParticipantProjectReference participantProjectReference, Instance instance);

        /// <summary>
        /// Batch create. It returns the created instances.
        /// </summary>
        IEnumerable<Instance> CreateInstances(IParticipantProjectReference participantProjectReference,
            IEnumerable<Instance> instances);

        /// <summary>
        /// Batch delete. It returns a single success flag for the whole batch.
        /// </summary>
        bool DeleteInstances(IParticipantProjectReference participantProjectReference,
            IEnumerable<InstanceId> instanceIds);

        /// <summary>
        /// Deletes one instance and reports success.
        /// </summary>
        bool DeleteInstance(IParticipantProjectReference participantProjectReference, InstanceId instanceId);

        /// <summary>
        /// Returns the instance as stored after the update.
        /// </summary>
        Instance UpdateInstance(IParticipantProjectReference participantProjectReference, Instance instance);

        /// <summary>
        /// All <see cref="Instance">instances</see> supported for the gateway location from the
        /// external project belonging to this library are returned. See <c>Instances and Instance Data</c>
        /// setion in the <c>VMS.pd_design.md</c> document for how the capabilities are determined.
        /// </summary>
        /// <param name="sourceParticipantProjectReference">
        /// <see cref="IParticipantProjectReference"/> that specifies which project from which
        /// <c>Instance</c>s are desired
        /// </param>
        /// <returns>An <see cref="IEnumerable{SystemData}"/> type consisting of
        /// <see cref="MELSALIO.Swf.SharedKernel.SystemData{T}"/> with T here being <see cref="Instance"/></returns>
        IEnumerable<SystemData<Instance>> GetAllExternalInstances(IParticipantProjectReference sourceParticipantProjectReference);

        /// <summary>
        /// The <c>groupIds</c> specify the <see cref="IdentifiedObject"/>s from external project that have at some
        /// point in the life time of the project been added to this library. If a parent object is
        /// specified, all its descendants, and if they are also parents, their descendants etc. are included as well.
        /// See <c>Instances and Instance Data</c>
        /// setion in the <c>VMS.pd_design.md</c> document for how the capabilities are determined.
        /// </summary>
        /// <param name="sourceParticipantProjectReference">
        /// <see cref="IParticipantProjectReference"/> that specifies which project from which
        /// <see cref="BaseType"/>s are desired
        /// </param>
        /// <param name="groupIds">A non empty <see cref="IEnumerable{IdentifiedObjectId}"/>. You can pass
        /// <see cref="Group"/>, <see cref="Instance"/>, <see cref="BaseType"/> here.</param>
        /// <returns>An <see cref="IEnumerable{SystemData}"/> type consisting of
        /// <see cref="MELSALIO.Swf.SharedKernel.SystemData{T}"/> with T here being <see cref="Instance"/></returns>
        IEnumerable<SystemData<Instance>> GetAllExternalInstances(IParticipantProjectReference sourceParticipantProjectReference,
            IEnumerable<GroupId> groupIds);
        #endregion

        #region InstanceData

        /// <summary>
        /// Returns the stored record with its assigned InstanceDataId.
        /// </summary>
        InstanceData CreateInstanceData(IParticipantProjectReference participantProjectReference,
            InstanceData instanceData);

        /// <summary>
        /// Creates one record per tuple under relativePath of the given instance, all of type
        /// typeId.
        /// </summary>
        IEnumerable<InstanceData> CreateInstanceData(IParticipantProjectReference participantProjectReference,
            InstanceId instanceId, string relativePath, BaseTypeId typeId,
            IEnumerable<System.Tuple<string, string>> valueTuples);

        /// <summary>
        /// Reads a single attribute of an element as a string. The InstanceAttribute argument picks
        /// whether value, comment or address is returned.
        /// </summary>
        string GetInstanceData(IParticipantProjectReference participantProjectReference,
            InstanceId instanceId, string relativePath, string elementName, InstanceAttribute instanceAttribute, 
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns all element records of one instance.
        /// </summary>
        IEnumerable<InstanceData> GetInstancesData(IParticipantProjectReference participantProjectReference,
            InstanceId instanceId, IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Reports success as a bool instead of returning the record.
        /// </summary>
        bool UpdateInstanceData(IParticipantProjectReference participantProjectReference, InstanceData instanceData);

        /// <summary>
        /// Returns the ids that were deleted, which may be fewer than those requested.
        /// </summary>
        IEnumerable<InstanceDataId> DeleteInstancesData(IParticipantProjectReference participantProjectReference,
            IEnumerable<InstanceDataId> instanceDataIds);

        /// <summary>
        /// Identifies the record by instance, type, name and optional path rather than by
        /// InstanceDataId.
        /// </summary>
        bool DeleteInstanceData(IParticipantProjectReference participantProjectReference,
            InstanceId instanceId, BaseTypeId typeId, string elementName, string relativePath = null);

        #endregion

        #region BaseType

        /// <summary>
        /// Returns every type in the project, including type fields.
        /// </summary>
        IEnumerable<BaseType> GetAllTypes(IParticipantProjectReference participantProjectReference,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns only TypeField entries, as BaseType.
        /// </summary>
        IEnumerable<BaseType> GetAllTypeFields(IParticipantProjectReference participantProjectReference,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Fetches one type by id.
        /// </summary>
        BaseType GetBaseType(IParticipantProjectReference participantProjectReference, BaseTypeId baseTypeId,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Batch form of GetBaseType.
        /// </summary>
        IEnumerable<BaseType> GetBaseTypes(IParticipantProjectReference participantProjectReference,
            IEnumerable<BaseTypeId> baseTypeIds, IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns the created type with its assigned id.
        /// </summary>
        BaseType CreateType(IParticipantProjectReference participantProjectReference, BaseType baseType);

        /// <summary>
        /// Creates the struct together with its fields in one call.
        /// </summary>
        BaseType CreateStructType(IParticipantProjectReference participantProjectReference, StructType structType,
            IEnumerable<TypeField> fields);

        /// <summary>
        /// Batch create for types.
        /// </summary>
        IEnumerable<BaseType> CreateTypes(IParticipantProjectReference participantProjectReference,
            IEnumerable<BaseType> baseTypes);

        /// <summary>
        /// Returns the type as stored after the update.
        /// </summary>
        BaseType UpdateType(IParticipantProjectReference participantProjectReference, BaseType baseType);

        /// <summary>
        /// Returns the ids that were deleted.
        /// </summary>
        IEnumerable<BaseTypeId> DeleteBaseTypes(IParticipantProjectReference participantProjectReference,
            IEnumerable<BaseTypeId> baseTypeIds);

        /// <summary>
        /// Deletes one type and reports success.
        /// </summary>
        bool DeleteBaseType(IParticipantProjectReference participantProjectReference, BaseTypeId baseTypeId);
        
        /// <summary>
        /// All <see cref="BaseType"/>s supported for the gateway location from the
        /// external project belonging to this library are returned. See <c>Types</c>
        /// setion in the <c>VMS.pd_design.md</c> document for how the capabilities are determined.
        /// </summary>
        /// <param name="sourceParticipantProjectReference">
        /// <see cref="IParticipantProjectReference"/> that specifies which project from which
        /// <see cref="BaseType"/>s are desired
        /// </param>
        /// <returns>An <see cref="IEnumerable{SystemData}"/> type consisting of
        /// <see cref="MELSALIO.Swf.SharedKernel.SystemData{T}"/> with T here being <see cref="BaseType"/></returns>
        IEnumerable<SystemData<BaseType>> GetAllExternalTypes(IParticipantProjectReference sourceParticipantProjectReference);
        #endregion

        #region Group

        /// <summary>
        /// Returns every group in the project.
        /// </summary>
        IEnumerable<Group> GetAllGroups(IParticipantProjectReference participantProjectReference,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Fetches one group by id.
        /// </summary>
        Group GetGroup(IParticipantProjectReference participantProjectReference, GroupId groupId,
            IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Batch form of GetGroup.
        /// </summary>
        IEnumerable<Group> GetGroups(IParticipantProjectReference participantProjectReference,
            IEnumerable<GroupId> groupIds, IParticipantProjectReference participantProjectContext = null);

        /// <summary>
        /// Returns the group with its assigned id. GroupId has no public constructor, so the
        /// service supplies ids.
        /// </summary>
        Group CreateGroup(IParticipantProjectReference participantProjectReference, Group group);

        /// <summary>
        /// Batch create for groups.
        /// </summary>
        IEnumerable<Group> CreateGroups(IParticipantProjectReference participantProjectReference,
            IEnumerable<Group> groups);

        /// <summary>
        /// Returns the ids that were deleted.
        /// </summary>
        IEnumerable<GroupId> DeleteGroups(IParticipantProjectReference participantProjectReference,
            IEnumerable<GroupId> groupIds);

        /// <summary>
        /// Deletes one group and reports success.
        /// </summary>
        bool DeleteGroup(IParticipantProjectReference participantProjectReference, GroupId groupId); 

        /// <summary>
        /// Returns the group as stored after the update.
        /// </summary>
        Group UpdateGroup(IParticipantProjectReference participantProjectReference, Group group);

        /// <summary>
        /// All <see cref="Group"/> supported for the gateway location from the
        /// external project belonging to this library are returned. See <c>Groups</c>
        /// section in the <c>VMS.pd_design.md</c> document for how the capabilities are determined.
        /// </summary>
        /// <param name="sourceParticipantProjectReference">
        /// <see cref="IParticipantProjectReference"/> that specifies which project from which
        /// <see cref="Group"/>s are desired
        /// </param>
        /// <returns>An <see cref="IEnumerable{SystemData}"/> type consisting of
        /// <see cref="MELSALIO.Swf.SharedKernel.SystemData{T}"/> with T here being <see cref="Group"/></returns>
        IEnumerable<SystemData<Group>> GetAllExternalGroups(IParticipantProjectReference sourceParticipantProjectReference);


        /// <summary>
        /// Get the <see cref="Group"/>s identified by the <code>parentIds</code> from the project identified
        /// by <code>sourceParticipantProjectReference</code>. If the <see cref="Group"/> is a result of linking a 
        /// model library to the VMS component, walking up the parents results in an Id
        /// of the element from the desktop.
        /// </summary>
        IEnumerable<SystemData<Group>> GetAllExternalGroups(IParticipantProjectReference sourceParticipantProjectReference, IEnumerable<Id> parentIds);
        #endregion
    }
}
