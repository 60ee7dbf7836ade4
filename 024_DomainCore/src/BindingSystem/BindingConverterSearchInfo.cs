/*
 * Search request for binding converters, adding a case-sensitivity flag to the common search
 * fields.
 */
namespace Domain.Core.BindingSystem;

public class BindingConverterSearchInfo : SearchInfoBase
{
    public bool IsCaseSensitive { get; set; }
}
