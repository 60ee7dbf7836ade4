namespace Domain.Core.ConverterManagement
{
    /// <summary>
    /// Properties of one entry of a range converter's Range list; <see cref="Constants"/> builds
    /// the property paths from these names.
    /// </summary>
    internal enum Range
    {
        FromType,
        ToType,
        FromData,
        ToData,
        FromMin,
        FromMax,
        ToMin,
        ToMax,
        IsElseCondition,
        Value_ColorID,
        Value_ColorCode
    }

    /// <summary>
    /// Type suffixes of the FromData_ properties, numbered as the data type codes a patch carries.
    /// </summary>
    internal enum FromData
    {
        Boolean,
        Numeric,
        String,
        DateTime
    }

    /// <summary>
    /// Type suffixes of the ToData_ properties, numbered as the data type codes a patch carries.
    /// </summary>
    internal enum ToData
    {
        Boolean,
        Numeric,
        String,
        DateTime,
        ColorID,
        ColorCode,
        LanguageText
    }

    /// <summary>
    /// Nested property of the colour-id result of a range entry.
    /// </summary>
    internal enum Value_ColorID
    {
        Value
    }

    /// <summary>
    /// Nested property of the colour-code result of a range entry.
    /// </summary>
    internal enum Value_ColorCode
    {
        Value
    }

    /// <summary>
    /// Conditions of a range entry; new entries start with <see cref="IsEqual"/>.
    /// </summary>
    internal enum RangeConditionTypes
    {
        IsEqual
    }
}
