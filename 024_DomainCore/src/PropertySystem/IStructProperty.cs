namespace Domain.Core.PropertySystem;

/// <summary>
/// Represents a struct property: a named group of member properties (e.g. a brush, a color or a
/// list element built from a type definition), addressed by their names.
/// </summary>
public interface IStructProperty : IProperty, IPropertyCollection
{
}
