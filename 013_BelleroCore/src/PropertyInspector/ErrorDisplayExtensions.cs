/*
 * Defines an attached ErrorLevel property that any DependencyObject can carry, with
 * ErrorLevel.None as its default. The static Get and Set accessors follow the pattern WPF expects
 * for attached properties, and both throw ArgumentNullException for a null target.
 */
namespace Bellero.Core.PropertyInspector;

using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;
using Domain.Core.ValidationSystem;
using Shared.Extensions;

public static class ErrorDisplayExtensions
{
    /// <summary>
    /// The registered name "ErrorLevel" must match the Get/Set method suffix so that XAML can find
    /// the accessors.
    /// </summary>
    public static readonly DependencyProperty ErrorLevelProperty = DependencyProperty.RegisterAttached("ErrorLevel", typeof(ErrorLevel), typeof(ErrorDisplayExtensions), new PropertyMetadata(ErrorLevel.None));

    public static ErrorLevel GetErrorLevel(DependencyObject dependencyObject)
    {
        if (dependencyObject == null)
        {
            throw new System.ArgumentNullException(nameof(dependencyObject));
        }

        return (ErrorLevel)dependencyObject.GetValue(ErrorLevelProperty);
    }

    public static void SetErrorLevel(DependencyObject dependencyObject, ErrorLevel value)
    {
        if (dependencyObject == null)
        {
            throw new System.ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(ErrorLevelProperty, value);
    }
}
