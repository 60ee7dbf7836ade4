/*
 * Replace request for bindings, naming the object to replace, a ReplaceOption and the binding type
 * searched for.
 */
using Domain.Core.CrossReferenceManagement;

namespace Domain.Core.BindingSystem;

public class BindingReplaceInfo : BindingReplaceInfoBase
{
    public string ObjectNameToReplace { get; set; }

    public ReplaceOption ReplaceOption { get; set;}

    public BindingType SearchedObjectType { get; set; }
}
