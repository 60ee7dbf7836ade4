/*
 * Replace request for binding converters, using only the members inherited from
 * BindingReplaceInfoBase.
 */
namespace Domain.Core.BindingSystem;

public class BindingConverterReplaceInfo : BindingReplaceInfoBase
{
}
