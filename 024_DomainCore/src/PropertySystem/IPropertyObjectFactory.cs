/*
 * Declares how property objects, script blocks and single properties are created, and how whole
 * objects or one property value are copied between objects. The creation calls share one shape
 * (object type plus optional sub-type, name and store info), so one implementation serves every
 * object kind.
 */
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.PropertySystem
{
    public interface IPropertyObjectFactory
    {
        ScriptBlock CreateScriptObject(ScriptBlockType type, string subType);

        /// <summary>
        /// Takes the same inputs as the non-generic overload below, but T is constrained to
        /// PropertyObject, so the caller gets the derived type directly.
        /// </summary>
        T CreatePropertyObject<T>(ObjectType objectType, string subType = null, string name = null,
            StoreInfo storeInfo = null) where T : PropertyObject;

        PropertyObject CreatePropertyObject(ObjectType objectType, string subType = null, string name = null,
            StoreInfo storeInfo = null);

        IProperty CreateListElementProperty(PropertyObject propertyObject, string propertyFullName, int index);

        IProperty CreateFromProperty(PropertyObject propertyObject, IProperty property, string name = null);

        [System.Obsolete(
            "This method will be moved sooner. Only scenario is for the older version.")]
        PropertyObject CreatePropertyObject(IDictionary<string, object> objectInfo);

        PropertyObject CreateCopy(PropertyObject propertyObject, CopyOptions copyOptions = default(CopyOptions));

        void CopyPropertyValue(PropertyObject source, PropertyObject target, string sourcePropertyName,
            string targetPropertyName = null);
    }
}
