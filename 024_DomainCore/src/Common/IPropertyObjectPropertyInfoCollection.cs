/*
 * Internal contract exposing a single read-only PropertyObject that implementers supply through a
 * getter.
 */
namespace Domain.Core.Common
{
    using Domain.Core.PropertySystem;

    internal interface IPropertyObjectPropertyInfoCollection
    {
        PropertyObject PropertyObject { get; }
    }
}
