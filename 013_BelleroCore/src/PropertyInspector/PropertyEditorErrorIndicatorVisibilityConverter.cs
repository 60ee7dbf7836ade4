/*
 * Decides whether a property editor's error indicator is shown, using three bound values: object
 * count, error level and current value. The indicator is visible only when exactly one object is
 * edited, the value is not an undefined binding, and the level is neither None nor Disabled. Every
 * other case collapses it, including a wrong number of values. Only one-way conversion is
 * supported.
 */
namespace Bellero.Core.PropertyInspector;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Domain.Core.ValidationSystem;

public class PropertyEditorErrorIndicatorVisibilityConverter : IMultiValueConverter
{
    private const int ObjectCountPos = 0;

    private const int ErrorLevelPos = 1;

    private const int ValuePos = 2;

    private const int TotalValues = 3;

    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null
            || values.Length != TotalValues
            || !(values[ObjectCountPos] is int)
            || (int)values[ObjectCountPos] != 1)
        {
            return Visibility.Collapsed;
        }

        var value = values[ValuePos] as Domain.Core.PropertySystem.BindingValue;
        if (value != null && value.IsUndefined)
        {
            return Visibility.Collapsed;
        }

        var errorLevelObj = values[ErrorLevelPos];
        // A missing value or one that is not an ErrorLevel counts as None, so for example [1,
        // null, 5] collapses the indicator.
        ErrorLevel errorLevel = errorLevelObj is ErrorLevel
                                                ? (ErrorLevel)errorLevelObj
                                                : ErrorLevel.None;

        return errorLevel != ErrorLevel.None && errorLevel != ErrorLevel.Disabled
                   ? Visibility.Visible
                   : Visibility.Collapsed;
    }

    /// <inheritdoc />
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
