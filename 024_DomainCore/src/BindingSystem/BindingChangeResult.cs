/*
 * Result of a binding change built on the grouped change-info collection; CreateDefault returns a
 * new instance.
 */
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

public class BindingChangeResult : GroupedChangeInfoCollection
{
    public static BindingChangeResult CreateDefault()
    {
        return new BindingChangeResult();
    }
}
