/*
 * Treats enum values as equal when name, value and localization key all match, hashing those same
 * fields so hashed collections agree.
 */
using System.Collections.Generic;

namespace Domain.Core.PropertySystem;

internal class EnumValueComparer : IEqualityComparer<EnumValueDefinition>
{
    public bool Equals(EnumValueDefinition x, EnumValueDefinition y) =>
        object.Equals(x.Name, y.Name)
        && object.Equals(x.Value, y.Value)
        && object.Equals(x.LocalizationKey, y.LocalizationKey);

    public int GetHashCode(EnumValueDefinition obj) => 
        System.HashCode.Combine(obj.Name, obj.Value, obj.LocalizationKey);
}
