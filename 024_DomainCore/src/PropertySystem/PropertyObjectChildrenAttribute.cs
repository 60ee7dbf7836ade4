using System;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Marks a class and names the properties that hold its child objects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PropertyObjectChildrenAttribute : Attribute
    {
        public string[] ChildrenProperties { get; }

        public PropertyObjectChildrenAttribute(params string[] childrenProperties)
        {
            // The params array is stored as passed, so callers holding it can still change its
            // contents.
            ChildrenProperties = childrenProperties;
        }
    }
}
