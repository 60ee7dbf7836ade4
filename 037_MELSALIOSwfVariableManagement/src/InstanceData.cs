using System;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Represents a single element of a type or instance at
    /// potentially any level of nesting.
    /// 
    /// This class is currently not IComparing, because we would end up creating wrong data when comparing
    /// The ElementRelativePath is a hierarchy representation for this record
    /// any overloads or interpretations of the ID would break that
    /// </summary>
    public class InstanceData
    {
        /// <summary>
        /// Instantiates a new instance of this class with proper InstanceId, ElementTypeId and not null
        /// ElementName.
        /// </summary>
        /// <param name="instanceId">
        /// A valid <see cref="InstanceId"/>
        /// </param>
        /// <param name="elementTypeId">
        /// A valid <see cref="BaseTypeId"/>
        /// </param>
        /// <param name="elementName">
        /// Name of the element. 
        /// </param>
        public InstanceData(InstanceId instanceId, BaseTypeId elementTypeId, string elementName)
        {
            // The instance id and the element type id are mandatory. A null for either throws.
            InstanceId = instanceId ?? throw new ArgumentNullException("instanceId");
            ElementTypeId = elementTypeId ?? throw new ArgumentNullException("elementTypeId");
            // An empty name is rejected as well as a null one.
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentNullException("Element name cannot be empty");
            }

            ElementTypeId = elementTypeId;
            ElementName = elementName;
            // Optional text fields start as empty strings, never null, so callers can append or
            // compare without null checks.
            ElementValue = string.Empty;
            ElementAddress = string.Empty;
            ElementComment = string.Empty;
            // An empty relative path marks an element at the top level of the instance.
            ElementRelativePath = string.Empty;
        }

        /// <summary>
        /// Required for serialization 
        /// </summary>
        internal InstanceData()
        {
            // ElementRelativePath is left null here, unlike the public constructor, so
            // deserialized records carry whatever the payload sets.
            ElementValue = string.Empty;
            ElementAddress = string.Empty;
            ElementComment = string.Empty;
        }

        public InstanceDataId Id { get; set; }

        /// <summary>
        /// ID of the instance in which this element is located. 
        /// </summary>
        public InstanceId InstanceId { get; set; }

        /// <summary>
        /// The relative path of this element in respect to the container type or instance.
        /// For example EnterPositionTaskInstance.TaskControlData.EnablePositioning
        /// </summary>
        public string ElementRelativePath { get; set; }

        /// <summary>
        /// Type ID of this element.
        /// </summary>
        public BaseTypeId ElementTypeId { get; set; }

        /// <summary>
        /// The name of this element. For example "TaskControlData".
        /// </summary>
        public string ElementName { get; set; }

        public string ElementValue { get; set; }

        public string ElementAddress { get; set; }

        public string ElementComment { get; set; }
    }
}
