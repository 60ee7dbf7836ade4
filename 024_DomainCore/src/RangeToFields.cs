/*
 * Value kinds a range can map to, including colors and language text.
 */
namespace Domain.Core;

public enum RangeToFields
{
    Boolean,
    Numeric,
    String,
    DateTime,
    ColorID,
    ColorCode,
    LanguageText,
    ToRange
}
