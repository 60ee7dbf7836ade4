/*
 * Two-way WPF binding for a variable's value, whose behaviour follows DataType. Setting DataType
 * chooses when the source updates, passes an editor type name as the converter parameter, and sets
 * an update delay. The read-only subclass behaves the same but binds one-way.
 */
using System.Collections.Generic;
using System.Windows.Data;
using Bellero.Core.PropertyInspector;
using Bellero.UI.Shared.Converters;
using Caliburn.Micro;
using Domain.Core.Common;

namespace Bellero.Core
{
  public class VariableValueBinding : Binding
  {
    private static readonly StringToVariableTypeConverter ValueConverter = new StringToVariableTypeConverter();

    /// <summary>
    /// Integer types up to UInt32 share one editor type name, while UInt64 has its own. Single,
    /// Double and Decimal share another name.
    /// </summary>
    private static readonly Dictionary<PrimitiveType, string> PrimitiveToVariableEditorTypeMap = new Dictionary<PrimitiveType, string>()
    {
      {PrimitiveType.Bool, "BOOL"},
      {PrimitiveType.SByte, "LONG"},
      {PrimitiveType.Int16, "LONG"},
      {PrimitiveType.Int32, "LONG"},
      {PrimitiveType.Int64, "LONG"},
      {PrimitiveType.Byte, "LONG"},
      {PrimitiveType.UInt16, "LONG"},
      {PrimitiveType.UInt32, "LONG"},
      {PrimitiveType.UInt64, "ULONG"},
      {PrimitiveType.Single, "DOUBLE"},
      {PrimitiveType.Double, "DOUBLE"},
      {PrimitiveType.Decimal, "DOUBLE"},
      {PrimitiveType.String, "STRING"},
      {PrimitiveType.DateTime, "DATE_AND_TIME"},
      {PrimitiveType.Date, "DATE"},
      {PrimitiveType.Time, "TIME"},
      {PrimitiveType.TimeOfDay, "TIME_OF_DAY"}
    };

    private PrimitiveType _dataType;

    public PrimitiveType DataType
    {
      get => _dataType;
      set
      {
        _dataType = value;
        // Strings write back only on lost focus, while every other type writes on each change.
        // This must be set before GetDelay runs, because GetDelay reads it.
        UpdateSourceTrigger = value == PrimitiveType.String ? UpdateSourceTrigger.LostFocus : UpdateSourceTrigger.PropertyChanged;
        ConverterParameter = GetVariableEditorType();
        // For example, String gives LostFocus and a delay of 0, Bool gives 0, and Int32 gives
        // PropertyEditorItem.BindingDelay.
        Delay = GetDelay();
      }
    }

    protected virtual int GetDelay()
    {
      if (UpdateSourceTrigger != UpdateSourceTrigger.PropertyChanged || DataType == PrimitiveType.Bool)
      {
        return 0;
      }
      return PropertyEditorItem.BindingDelay;
    }

    public VariableValueBinding() : this("Value")
    {
    }

    public VariableValueBinding(string path) : base(path)
    {
      Mode = BindingMode.TwoWay;
      Converter = ValueConverter;
    }

    /// <summary>
    /// A type missing from the map yields null as the converter parameter.
    /// </summary>
    private string GetVariableEditorType() => PrimitiveToVariableEditorTypeMap.GetValueOrDefault(DataType);
  }

  public class VariableValueReadOnlyBinding : VariableValueBinding
  {
    public VariableValueReadOnlyBinding(string path) : base(path)
    {
      // Only the mode changes, so the DataType-driven settings still apply.
      Mode = BindingMode.OneWay;
    }
  }
}
