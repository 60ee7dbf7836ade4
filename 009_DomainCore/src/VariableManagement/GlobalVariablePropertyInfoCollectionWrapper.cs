/*
 * Wraps a global Variable's properties. On top of the shared base values, it adds the symbol,
 * external-children, UDT, folder, root-parent and element-count fields, each with an explicit
 * primitive type. Its metadata is ordered: it carries the variable's Order alongside the type,
 * subtype, unique id, full name and parent ids.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal class GlobalVariablePropertyInfoCollectionWrapper : VariablePropertyInfoCollectionWrapperBase
    {
        /// <summary>
        /// Global variables pass no screen id to the base constructor.
        /// </summary>
        public GlobalVariablePropertyInfoCollectionWrapper(Variable variable)
                  : base(variable, null)
        {
            SetValue("IsSymbolVariable", variable.IsSymbolVariable, PrimitiveType.Boolean);
            SetValue("HasExternalChildren", variable.HasExternalChildren, PrimitiveType.Boolean);
            SetValue("UdtType", variable.UdtType, PrimitiveType.String);
            SetValue("IsUdtArray", variable.IsUdtArray, PrimitiveType.Boolean);
            SetValue("IsUdtStructure", variable.IsUdtStructure, PrimitiveType.Boolean);
            SetValue("FolderId", variable.FolderId, PrimitiveType.Guid);
            SetValue("RootParentId", variable.RootParentId, PrimitiveType.Guid);
            SetValue("NoOfElements", variable.NoOfElements, PrimitiveType.Int64);
        }

        /// <summary>
        /// The object is cast to Variable to read Order, so any other wrapped type cannot supply
        /// it.
        /// </summary>
        protected override ObjectMetadata CreateMetadata(PropertyObject propertyObject)
        {
            var parentIds = propertyObject.ParentIds;
            return new OrderedObjectMetadata(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName,parentIds)
            { Order = propertyObject.Cast<Variable>().Order };
        }
    }
}
