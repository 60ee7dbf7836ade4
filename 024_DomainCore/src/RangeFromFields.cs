/*
 * Value kinds a range can start from; only Boolean carries a Description.
 */
using System.ComponentModel;

namespace Domain.Core;

public enum RangeFromFields
{
    [Description("PI_BOOLEAN")]
    Boolean,
    Numeric,
    String,
    Datetime,
    FromRange
}
