/*
 * Bundles what a binding script generator needs for one binding: the target property name, the
 * target object's name, type, id and subtype, the binding sources, an optional converter, and the
 * shared generation context and service factory. One constructor takes these values explicitly.
 * The other derives them from a BindingValue and the target PropertyObject and also records that
 * object's parent.
 */
using System;
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.CodeGeneration
{
    internal class BindingGeneratorContext
    {
        public string PropertyFullName { get; }
        public ICollection<BindingSource> Sources { get; }
        public Guid? ConverterId { get; }
        public CodeGenerationContext Context { get; }
        public string TargetObjectName { get; }
        public ObjectType TargetObjectType { get; }
        public Guid TargetObjectId { get; }
        /// <summary>
        /// Neither constructor sets this, so it stays TwoWay unless a caller changes it.
        /// </summary>
        public BindingMode BindingMode { get; set; } = BindingMode.TwoWay;
        public string BindingText { get; set; }
        public IServiceFactory ServiceFactory { get; }
        /// <summary>
        /// Neither constructor sets this either; it remains null until assigned.
        /// </summary>
        public Guid? ScreenId { get; set; }
        public string SubType { get; }
        /// <summary>
        /// Only the constructor that takes a PropertyObject sets this; the explicit constructor
        /// leaves it null.
        /// </summary>
        public PropertyObject? TargetParent { get; }

        /// <summary>
        /// Leaves TargetParent null, so generators relying on the parent get nothing from contexts
        /// built this way.
        /// </summary>
        internal BindingGeneratorContext(IServiceFactory serviceFactory, string propertyFullName,
            ICollection<BindingSource> sources, Guid? converterId,
            CodeGenerationContext context, string targetObjectName, ObjectType targetObjectType, Guid targetObjectId, string targetObjectSubType)
        {
            ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            PropertyFullName = propertyFullName;
            Sources = sources;
            ConverterId = converterId;
            Context = context;
            TargetObjectName = targetObjectName;
            TargetObjectType = targetObjectType;
            TargetObjectId = targetObjectId;
            SubType = targetObjectSubType;
        }

        internal BindingGeneratorContext(IServiceFactory serviceFactory, CodeGenerationContext context, string propertyFullName, BindingValue bindingValue, PropertyObject targetPropertyObject)
        {
            ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            Context = context;
            PropertyFullName = propertyFullName;

            // The sources and converter id are taken from the binding value, while the identity
            // fields come from the target object.
            var value = bindingValue ?? throw new ArgumentNullException(nameof(bindingValue));
            Sources = value.BindingSources;
            ConverterId = value.ConverterId;

            TargetObjectName = targetPropertyObject.Name;
            TargetObjectType = targetPropertyObject.Type;
            TargetObjectId = targetPropertyObject.UniqueId;
            SubType = targetPropertyObject.SubType;
            TargetParent = targetPropertyObject.Parent;
        }
    }
}
