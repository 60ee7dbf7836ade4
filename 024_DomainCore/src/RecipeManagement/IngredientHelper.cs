/*
 * Converts raw recipe values into the .NET type that matches a VariableTypes entry. Parser maps
 * each listed type to a conversion delegate. ParseValue looks up that delegate and runs it, and
 * returns the input unchanged for types not in the map. BOOL values go through TryParseToBool,
 * which accepts only the words true and false in any letter case.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.RecipeManagement
{
  public static class IngredientHelper
  {
    /// <summary>
    /// Case-insensitive, so "TRUE" and "False" are both accepted.
    /// </summary>
    private static readonly HashSet<String> ValidBoolValuesForRecipe = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {"true", "false"};

    /// <summary>
    /// Several names share one target type. BYTE and USINT both give Byte, WORD and UINT give
    /// UInt16, DWORD and UDINT give UInt32, and the four time and date types are also converted as
    /// UInt32. For BOOL, a failed parse yields null rather than false.
    /// </summary>
    private static readonly IDictionary<VariableTypes, Func<Object, Object>> Parser = new Dictionary<VariableTypes, Func<Object, Object>>
    {
      { VariableTypes.SINT,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.SByte, v) },
      { VariableTypes.INT,         v => PrimitiveValueConverter.TryConvert(PrimitiveType.Int16, v) },
      { VariableTypes.DINT,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.Int32, v) },
      { VariableTypes.LINT,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.Int64, v) },
      { VariableTypes.USINT,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.Byte, v) },
      { VariableTypes.BYTE,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.Byte, v) },
      { VariableTypes.UINT,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt16, v) },
      { VariableTypes.WORD,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt16, v) },
      { VariableTypes.UDINT,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.DWORD,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.ULINT,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt64, v) },
      { VariableTypes.LWORD,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt64, v) },
      { VariableTypes.REAL,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.Single, v) },
      { VariableTypes.LREAL,       v => PrimitiveValueConverter.TryConvert(PrimitiveType.Double, v) },
      { VariableTypes.BOOL,        v => TryParseToBool(PrimitiveValueConverter.ConvertToString(v), out var b) ? (object)b : null },
      { VariableTypes.TIME,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.TIME_OF_DAY, v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.DATE,        v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.DATE_AND_TIME,v => PrimitiveValueConverter.TryConvert(PrimitiveType.UInt32, v) },
      { VariableTypes.STRING,      PrimitiveValueConverter.ConvertToString },
      { VariableTypes.WSTRING,     PrimitiveValueConverter.ConvertToString }
    };

    /// <summary>
    /// bool.TryParse on its own also accepts padded input such as " true ". The set lookup uses the
    /// untrimmed string, so padded input returns false even though result was set.
    /// </summary>
    public static Boolean TryParseToBool(string input, out Boolean result)
    {
      return bool.TryParse(input, out result) && ValidBoolValuesForRecipe.Contains(input);
    }

    /// <summary>
    /// A value whose type has no entry in Parser comes back unchanged, null included.
    /// </summary>
    public static Object ParseValue(this VariableTypes type, Object value)
    {
      if (Parser.TryGetValue(type, out var parser))
      {
        return parser(value);
      }

      return value;
    }
  }
}
