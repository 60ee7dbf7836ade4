/*
 * Plain data for one source found in binding text: object kind and names, plus flags for primary
 * source, parsed state and non-zero start index.
 */
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

public class BindingSourceInfo
{
    public ObjectType ObjectType { get; set; }
    public string ObjectFullName { get; set; }
    public string PropertyFullName { get; set; }
    public bool IsPrimarySource { get; set; }
    public bool IsParsed { get; set; }
    public bool CanHaveNonZeroStartIndex { get; set; }
}
