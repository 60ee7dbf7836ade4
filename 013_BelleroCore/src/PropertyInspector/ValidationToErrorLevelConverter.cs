/*
 * Turns a collection of validation models into either the error level or the message key for one
 * property, chosen by the converter parameter "ErrorLevel" or "ErrorMessage". The multi-value
 * converter receives the collection and the property name as its two bound values. The
 * single-value variant receives only the collection and takes the name from its PropertyName
 * property. The helper builds a Binding on ValidationItems that uses the single-value variant, and
 * its two constants match the parameter strings.
 */
namespace Bellero.Core.PropertyInspector;

using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Domain.Core.ValidationSystem;


public class ValidationToErrorLevelConverter : IMultiValueConverter
{
    #region Public Methods and Operators

    public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
    {
        string converterParameter = parameter?.ToString();
        // Any other parameter, including null, returns null.
        switch (converterParameter)
        {
            case "ErrorLevel":
                return GetErrorLevel(values);
            case "ErrorMessage":
                return GetErrorMessage(values);
        }

        return null;
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static ErrorLevel GetErrorLevel(object[] values)
    {
        // The values must be exactly [collection, property name]; anything else yields the enum's
        // default level. Only the first model whose PropertyFullName matches is used.
        if (values == null || values.Length != 2)
        {
            return default;
        }

        if (values[0] is ValidationModelCollection validationModelCollection && values[1] is string propertyName)
        {
            ValidationModel model = validationModelCollection.FirstOrDefault(v => v.PropertyFullName == propertyName);
            return model?.ErrorLevel ?? default;
        }

        return default;
    }

    private static string GetErrorMessage(object[] values)
    {
        if (values == null || values.Length != 2)
        {
            return null;
        }

        if (values[0] is ValidationModelCollection validationModelCollection && values[1] is string propertyName)
        {
            ValidationModel model = validationModelCollection.FirstOrDefault(v => v.PropertyFullName == propertyName);
            // The message key is returned as stored, not as localized text.
            return model?.ErrorMessageKey;
        }

        return null;
    }

    #endregion
}

public class CustomValidationToErrorLevelConverter : IValueConverter
{
    public string PropertyName { get; set; }

    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        string converterParameter = parameter?.ToString();
        switch (converterParameter)
        {
            case "ErrorLevel":
                return GetErrorLevel(value as ValidationModelCollection);
            case "ErrorMessage":
                return GetErrorMessage(value as ValidationModelCollection);
        }

        return null;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private object GetErrorMessage(ValidationModelCollection validationModelCollection)
    {
        if (validationModelCollection == null)
        {
            return null;
        }

        // PropertyName must be set before conversion; a null name matches only models whose
        // PropertyFullName is also null.
        ValidationModel model = validationModelCollection.FirstOrDefault(v => v.PropertyFullName == this.PropertyName);
        return model?.ErrorMessageKey;
    }

    private ErrorLevel GetErrorLevel(ValidationModelCollection validationModelCollection)
    {
        // A missing collection or no matching model gives the enum's default level.
        return validationModelCollection?.FirstOrDefault(v => v.PropertyFullName == this.PropertyName)?.ErrorLevel
               ?? default;
    }
}

public static class ValidationToErrorLevelConverterHelper
{
    public const string ErrorLevelString = "ErrorLevel";

    public const string ErrorMessageString = "ErrorMessage";

    public static Binding GetBinding(string converterParameter, string propertyName)
    {
        // The binding sets no Source, so WPF resolves ValidationItems against the target's
        // DataContext.
        return new Binding("ValidationItems")
               {
                   ConverterParameter = converterParameter,
                   Converter = new CustomValidationToErrorLevelConverter
                               {
                                   PropertyName = propertyName,
                               },
               };
    }
}
