/*
 * Ids.New builds the id objects that the other classes assign to created instances and copied
 * types. VariableStore exposes plain public lists that the tests fill before a run and inspect
 * afterwards, while the binding code reads them through the interface. BindingStore keeps the
 * links and reports as invalid any link whose id the test has put in Invalid. DataExchange wraps
 * one VariableStore, so a type it copies shows up in that store's Types. None of these classes
 * looks at the project reference arguments, so every call sees the same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MELSALIO.Swf.DataBinding;
using MELSALIO.Swf.DataExchangeBrick;
using MELSALIO.Swf.SharedKernel;
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableManagement;

namespace MELSALIO.Swf.UI.Tests
{
    // Small in-test versions of the services the host tool hands to the binding UI: one target
    // project with its own groups, instances and types, plus what the source project shares into it.
    // Only the members the binding code calls do anything.

    internal static class Ids
    {
        /// <summary>
        /// The id classes leave their construction to the services, so the in-test ones use
        /// the non-public constructor as well.
        /// </summary>
        public static T New<T>(string value) where T : Id
        {
            // Finds a constructor that takes a single string, public or not, and casts the new
            // object to T; a type without such a constructor makes CreateInstance throw.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { value }, null);
        }
    }

    /// <summary>
    /// Members the binding code calls read or add to the public lists; each member from
    /// GetInstances onward throws NotSupportedException, so a call to any of them fails the test
    /// instead of returning made-up data.
    /// </summary>
    internal sealed class VariableStore : IVariableManagementService
    {
        public readonly List<Group> Groups = new List<Group>();
        public readonly List<Instance> Instances = new List<Instance>();
        public readonly List<BaseType> Types = new List<BaseType>();
        public readonly List<SystemData<Group>> ExternalGroups = new List<SystemData<Group>>();
        public readonly List<SystemData<Instance>> ExternalInstances = new List<SystemData<Instance>>();
        public readonly List<SystemData<BaseType>> ExternalTypes = new List<SystemData<BaseType>>();
        /// <summary>
        /// Counter behind created instance ids, giving "created1", "created2" and so on, unique
        /// within one store.
        /// </summary>
        private int _next;

        /// <summary>
        /// Each getter returns a copy made with ToList, so a caller can enumerate the result while
        /// CreateInstance adds to the list without the enumeration failing.
        /// </summary>
        public IEnumerable<Group> GetAllGroups(IParticipantProjectReference p, IParticipantProjectReference c = null) => Groups.ToList();
        public IEnumerable<Instance> GetAllInstances(IParticipantProjectReference p, IParticipantProjectReference c = null) => Instances.ToList();
        /// <summary>
        /// Returns null when no instance has the id.
        /// </summary>
        public Instance GetInstance(IParticipantProjectReference p, InstanceId instanceId, IParticipantProjectReference c = null) => Instances.FirstOrDefault(i => i.Id == instanceId);
        public IEnumerable<BaseType> GetAllTypes(IParticipantProjectReference p, IParticipantProjectReference c = null) => Types.ToList();
        public BaseType GetBaseType(IParticipantProjectReference p, BaseTypeId baseTypeId, IParticipantProjectReference c = null) => Types.FirstOrDefault(t => t.Id == baseTypeId);
        public IEnumerable<SystemData<BaseType>> GetAllExternalTypes(IParticipantProjectReference p) => ExternalTypes.ToList();

        /// <summary>
        /// Keeps only shared groups whose parent is one of the given ids, for example the groups
        /// under a source device.
        /// </summary>
        public IEnumerable<SystemData<Group>> GetAllExternalGroups(IParticipantProjectReference p, IEnumerable<Id> parentIds)
        {
            return ExternalGroups.Where(g => parentIds.Contains(g.SharedContent.ParentId)).ToList();
        }

        public IEnumerable<SystemData<Instance>> GetAllExternalInstances(IParticipantProjectReference p, IEnumerable<GroupId> groupIds)
        {
            // Matches with the == operator, keeping shared instances whose parent is one of the
            // given groups.
            return ExternalInstances.Where(i => groupIds.Any(g => g == i.SharedContent.ParentId)).ToList();
        }

        /// <summary>
        /// Overwrites any id the caller set, then adds the instance to Instances, where the tests
        /// look for it.
        /// </summary>
        public Instance CreateInstance(IParticipantProjectReference p, Instance instance)
        {
            instance.Id = Ids.New<InstanceId>("created" + ++_next);
            Instances.Add(instance);
            return instance;
        }

        public IEnumerable<Instance> GetInstances(IParticipantProjectReference p, IEnumerable<InstanceId> ids, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public IEnumerable<Instance> CreateInstances(IParticipantProjectReference p, IEnumerable<Instance> instances) => throw new NotSupportedException();
        public bool DeleteInstances(IParticipantProjectReference p, IEnumerable<InstanceId> ids) => throw new NotSupportedException();
        public bool DeleteInstance(IParticipantProjectReference p, InstanceId id) => throw new NotSupportedException();
        public Instance UpdateInstance(IParticipantProjectReference p, Instance instance) => throw new NotSupportedException();
        public IEnumerable<SystemData<Instance>> GetAllExternalInstances(IParticipantProjectReference p) => throw new NotSupportedException();
        public InstanceData CreateInstanceData(IParticipantProjectReference p, InstanceData data) => throw new NotSupportedException();
        public IEnumerable<InstanceData> CreateInstanceData(IParticipantProjectReference p, InstanceId id, string path, BaseTypeId typeId, IEnumerable<Tuple<string, string>> values) => throw new NotSupportedException();
        public string GetInstanceData(IParticipantProjectReference p, InstanceId id, string path, string element, InstanceAttribute attribute, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public IEnumerable<InstanceData> GetInstancesData(IParticipantProjectReference p, InstanceId id, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public bool UpdateInstanceData(IParticipantProjectReference p, InstanceData data) => throw new NotSupportedException();
        public IEnumerable<InstanceDataId> DeleteInstancesData(IParticipantProjectReference p, IEnumerable<InstanceDataId> ids) => throw new NotSupportedException();
        public bool DeleteInstanceData(IParticipantProjectReference p, InstanceId id, BaseTypeId typeId, string element, string path = null) => throw new NotSupportedException();
        public IEnumerable<BaseType> GetAllTypeFields(IParticipantProjectReference p, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public IEnumerable<BaseType> GetBaseTypes(IParticipantProjectReference p, IEnumerable<BaseTypeId> ids, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public BaseType CreateType(IParticipantProjectReference p, BaseType type) => throw new NotSupportedException();
        public BaseType CreateStructType(IParticipantProjectReference p, StructType type, IEnumerable<TypeField> fields) => throw new NotSupportedException();
        public IEnumerable<BaseType> CreateTypes(IParticipantProjectReference p, IEnumerable<BaseType> types) => throw new NotSupportedException();
        public BaseType UpdateType(IParticipantProjectReference p, BaseType type) => throw new NotSupportedException();
        public IEnumerable<BaseTypeId> DeleteBaseTypes(IParticipantProjectReference p, IEnumerable<BaseTypeId> ids) => throw new NotSupportedException();
        public bool DeleteBaseType(IParticipantProjectReference p, BaseTypeId id) => throw new NotSupportedException();
        public Group GetGroup(IParticipantProjectReference p, GroupId id, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public IEnumerable<Group> GetGroups(IParticipantProjectReference p, IEnumerable<GroupId> ids, IParticipantProjectReference c = null) => throw new NotSupportedException();
        public Group CreateGroup(IParticipantProjectReference p, Group group) => throw new NotSupportedException();
        public IEnumerable<Group> CreateGroups(IParticipantProjectReference p, IEnumerable<Group> groups) => throw new NotSupportedException();
        public IEnumerable<GroupId> DeleteGroups(IParticipantProjectReference p, IEnumerable<GroupId> ids) => throw new NotSupportedException();
        public bool DeleteGroup(IParticipantProjectReference p, GroupId id) => throw new NotSupportedException();
        public Group UpdateGroup(IParticipantProjectReference p, Group group) => throw new NotSupportedException();
        public IEnumerable<SystemData<Group>> GetAllExternalGroups(IParticipantProjectReference p) => throw new NotSupportedException();
    }

    /// <summary>
    /// Keeps the links in a list; a link whose id is in Invalid fails validation until resolved.
    /// </summary>
    internal sealed class BindingStore : IDataBindingService
    {
        /// <summary>
        /// Public so a test can inspect the stored links directly and add ids to Invalid.
        /// </summary>
        public readonly List<DataBinding.DataBinding> Bindings = new List<DataBinding.DataBinding>();
        public readonly HashSet<DataBindingId> Invalid = new HashSet<DataBindingId>();
        /// <summary>
        /// Counter behind link ids, giving "link1", "link2" and so on.
        /// </summary>
        private int _next;

        /// <summary>
        /// Only links recorded under the same strategy name are returned; links of other strategies
        /// are invisible to this call.
        /// </summary>
        public IEnumerable<DataBinding.DataBinding> GetBindings(IParticipantProjectReference p, string bindingStrategyName, IParticipantProjectReference c = null)
        {
            return Bindings.Where(b => b.BindingStrategyName == bindingStrategyName).ToList();
        }

        public DataBinding.DataBinding CreateBinding(IParticipantProjectReference p, DataBinding.DataBinding dataBinding)
        {
            dataBinding.Id = new DataBindingId("link" + ++_next);
            Bindings.Add(dataBinding);
            return dataBinding;
        }

        public IDictionary<DataBinding.DataBinding, ValidationResult> ValidateBindings(IParticipantProjectReference p, string bindingStrategyName)
        {
            // Every link of the strategy is reported as valid unless its id is in Invalid.
            return GetBindings(p, bindingStrategyName).ToDictionary(b => b, b => new ValidationResult { IsValid = !Invalid.Contains(b.Id) });
        }

        /// <summary>
        /// Resolving takes the id out of Invalid, so the next ValidateBindings reports the link as
        /// valid; it returns false when the link was not marked invalid.
        /// </summary>
        public bool ResolveBinding(IParticipantProjectReference p, DataBindingId dataBindingId) => Invalid.Remove(dataBindingId);

        /// <summary>
        /// Returns true when at least one link had the id.
        /// </summary>
        public bool DeleteBinding(IParticipantProjectReference p, DataBindingId dataBindingId) => Bindings.RemoveAll(b => b.Id == dataBindingId) > 0;
    }

    /// <summary>
    /// Gives the variable store and copies a shared type into the target project.
    /// </summary>
    internal sealed class DataExchange : IDataExchangeService, IDataExchangeUtilities
    {
        /// <summary>
        /// The test passes in its own store, so types and instances this service adds are visible
        /// to the test's assertions.
        /// </summary>
        public DataExchange(VariableStore variables)
        {
            Variables = variables;
        }

        public VariableStore Variables { get; }

        /// <summary>
        /// The same object serves as its own utilities, so CloneTypeRecursively below is what the
        /// binding code reaches through Utilities.
        /// </summary>
        public IDataExchangeUtilities Utilities => this;

        public IVariableManagementService VariableService => Variables;

        /// <summary>
        /// The binding jobs tested here ask for no devices.
        /// </summary>
        public ITopologyManagementService TopologyService => null;

        /// <summary>
        /// Looks up the shared type by id among ExternalTypes (Single throws unless exactly one
        /// matches), then adds one StructType with the source's name to Types under the target
        /// group. The copy gets the id "copy of " plus the source id's value and no fields. The
        /// source project id is not consulted.
        /// </summary>
        public BaseTypeId CloneTypeRecursively(IParticipantProjectReference targetProjectReference, GroupId targetGroupId, ParticipantProjectId sourceProjectId, BaseTypeId sourceTypeId)
        {
            var source = Variables.ExternalTypes.Single(t => t.SharedContent.Id == sourceTypeId).SharedContent;
            var copy = new StructType { Name = source.Name, ParentId = targetGroupId };
            ((IdentifiedObject)copy).Id = Ids.New<StructTypeId>("copy of " + source.Id.Value);
            Variables.Types.Add(copy);
            return copy.Id;
        }
    }

    /// <summary>
    /// Every question is answered Positive and the other dialogs do nothing, so a flow that asks
    /// for confirmation goes on without any UI.
    /// </summary>
    internal sealed class AnswerYes : IMessageDialogService
    {
        public ResultMessageDialog QuestionDialog(string title, string message) => ResultMessageDialog.Positive;
        public void WarningDialog(string title, string message) { }
        public void InformationDialog(string title, string message) { }
        public void ErrorDialog(string title, string message) { }
    }
}
