/*
 * Reduces validation results to one indicator level and to one combined, localized message. Both
 * ErrorInfo and ValidationModel inputs are projected to the same shape and handled by a shared
 * private core method, so the two public overloads of each operation behave alike. Messages are
 * resolved through the default localization provider, with parameters taken from the "Parameters"
 * entry of each item's metadata.
 */
namespace Bellero.Core.PropertyInspector;

using System.Collections.Generic;
using System.Linq;
using System.Collections;

using Bellero.Shared.Extensions;
using Bellero.Core.Localization;

using Domain.Core.ValidationSystem;

public static class PropertyItemValidationHelper
{
    public static ErrorLevel GetErrorLevelIndicator(IEnumerable<ErrorInfo> errors)
    {
        return GetErrorLevelIndicator(errors?.Select(p => p.ErrorLevel));
    }

    public static ErrorLevel GetErrorLevelIndicator(IEnumerable<ValidationModel> propertyValidationModels)
    {
        return GetErrorLevelIndicator(propertyValidationModels?.Select(p => p.ErrorLevel));
    }

    private static ErrorLevel GetErrorLevelIndicator(IEnumerable<ErrorLevel> errorLevels)
    {
        var levelIndicator = ErrorLevel.None;
        if (errorLevels == null)
        {
            return ErrorLevel.None;
        }

        // Error wins at once and stops the scan, Warning replaces any earlier level, and any other
        // level is kept only if nothing has been set yet. For example, [Disabled, Warning, None]
        // gives Warning, [Disabled, None] gives Disabled, and [Warning, Error] gives Error.
        foreach (var errorLevel in errorLevels)
        {
            if (errorLevel == ErrorLevel.Error)
            {
                levelIndicator = errorLevel;
                break;
            }

            if (errorLevel == ErrorLevel.Warning || levelIndicator == ErrorLevel.None)
            {
                levelIndicator = errorLevel;
            }
        }

        return levelIndicator;
    }

    public static string BuildErrorMessage(IEnumerable<ValidationModel> errors)
    {
        return BuildErrorMessageCore(errors?.Select(e => (e.ErrorMessageKey, (IDictionary<string, object>)e.Metadata)));
    }

    public static string BuildErrorMessage(IEnumerable<ErrorInfo> errors)
    {
        return BuildErrorMessageCore(errors?.Select(e => (e.ErrorMessageKey, (IDictionary<string, object>)e.Metadata)));
    }

    private static string BuildErrorMessageCore(IEnumerable<(string Key, IDictionary<string, object> Metadata)> errors)
    {
        if (errors == null)
        {
            return null;
        }

        try
        {
            // The projection is lazy, so a localization failure surfaces inside string.Join and is
            // caught below. Entries that localize to null or empty are dropped, and a result that
            // ends up empty becomes null.
            string text = string.Join(System.Environment.NewLine, errors.Select(e => GetLocalizedMessage(e.Key, e.Metadata)).Where(m => !string.IsNullOrEmpty(m)));
            return string.IsNullOrEmpty(text) ? null : text;
        }
        catch
        {
            return null;
        }
    }

    private static object[] GetParameterValues(IDictionary<string, object> metadata)
    {
        if (metadata == null || !metadata.TryGetValue("Parameters", out var parametersObj))
        {
            return null;
        }

        if (parametersObj is object[] paramArray)
        {
            return paramArray;
        }

        // String is tested before IEnumerable because a string would otherwise be split into its
        // characters; here it becomes a one-element array.
        if (parametersObj is string str)
        {
            return new[] { (object)str };
        }

        if (parametersObj is IEnumerable enumerable)
        {
            // Any other sequence is copied into a new array, and OfType drops its null elements.
            return enumerable.OfType<object>().ToArray();
        }

        if (parametersObj != null)
        {
            return new[] { parametersObj };
        }

        return null;
    }

    internal static string GetLocalizedMessage(string key, IDictionary<string, object> metadata)
    {
        return Bellero.Core.Localization.LocalizationTextProvider.Default.GetLocalizedString(key, GetParameterValues(metadata));
    }
}
