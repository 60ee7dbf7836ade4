/*
 * Turns an undefined converter entry from the binding selector into a one-element array of
 * UndefinedSourceInfo. That entry describes the converter as a data item source named after the
 * converter, with the converter type as its subtype. Any other value, including a defined
 * converter, gives null.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.Controls;

    using Domain.Core.BindingSystem;
    using Domain.Core.Common;

    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class ConverterInfoToBindingSourcesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BindingSelectorViewModel.ConverterInfo converterInfo && converterInfo.IsUndefined)
            {
                // The source is created with -1 as its second argument.
                return new[]
                {
                    new UndefinedSourceInfo(new BindingSource
                                            {
                                                ObjectFullName = converterInfo.Name,
                                                ObjectType = ObjectType.DataItem,
                                                SubType = converterInfo.Type.ToString()
                                            }, -1)
                };
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion only runs one way, so writing back always throws.
            throw new NotSupportedException();
        }
    }
}
