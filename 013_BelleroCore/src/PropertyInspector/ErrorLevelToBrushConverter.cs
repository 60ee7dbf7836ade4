/*
 * Picks one of three brushes for an ErrorLevel, for use in a one-way binding. Deriving from
 * DependencyObject lets the brushes be dependency properties, set or bound in XAML. Info, unlisted
 * levels and non-ErrorLevel values all yield null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
    public class ErrorLevelToBrushConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Registered without metadata, so each brush defaults to null until set, and Convert then
        /// returns null for that level.
        /// </summary>
        public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register(nameof(ErrorBrush), typeof(Brush), typeof(ErrorLevelToBrushConverter));
        public static readonly DependencyProperty WarningBrushProperty = DependencyProperty.Register(nameof(WarningBrush), typeof(Brush), typeof(ErrorLevelToBrushConverter));
        public static readonly DependencyProperty SecurityWarningBrushProperty = DependencyProperty.Register(nameof(SecurityWarningBrush), typeof(Brush), typeof(ErrorLevelToBrushConverter));
        

        public Brush ErrorBrush
        {
            get => (Brush)GetValue(ErrorBrushProperty);
            set => SetValue(ErrorBrushProperty, value);
        }

        public Brush WarningBrush
        {
            get => (Brush)GetValue(WarningBrushProperty);
            set => SetValue(WarningBrushProperty, value);
        }

        public Brush SecurityWarningBrush
        {
            get => (Brush)GetValue(SecurityWarningBrushProperty);
            set => SetValue(SecurityWarningBrushProperty, value);
        }

        /// <summary>
        /// Any other input, including null or a boxed value of another type, falls through to the
        /// final null.
        /// </summary>
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ErrorLevel errorLevel)
            {
                switch (errorLevel)
                {
                    // Info uses the default brush.
                    case ErrorLevel.Info:
                        return null;
                    case ErrorLevel.Error:
                        return this.ErrorBrush;
                    case ErrorLevel.Warning:
                        return this.WarningBrush;
                    case ErrorLevel.SecurityWarning:
                        return this.SecurityWarningBrush;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting a brush back to a level always throws.
            throw new NotSupportedException();
        }
    }
}
