/*
 * Multi-value converter that turns one UndefinedSourceInfo, plus an optional list of all of them,
 * into a NavigateToIdentifierCommandParams object describing the identifier that cannot be
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Bellero.Core.Controls
{
    public class NavigateToIdentifierArgsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required, and the first must be an UndefinedSourceInfo whose
            // source is not a converter. Otherwise an empty string is returned in place of the
            // parameters.
            if (values == null || values.Length <= 1 || values[0] is not UndefinedSourceInfo undefinedSourceInfo || undefinedSourceInfo.UndefinedBindingSource.ObjectType == ObjectType.Converter)
            {
                return string.Empty;
            }

            // UndefinedFullPath is the object name alone when there is no property name, and
            // otherwise both names joined with a dot; for example, ObjectFullName Tank and
            // PropertyFullName Level give Tank.Level.
            var args = new NavigateToIdentifierCommandParams
            {
                IdentifierName = undefinedSourceInfo.UndefinedPath,
                Index = undefinedSourceInfo.BindingSourceIndex,
                Occurrence = undefinedSourceInfo.Occurrence,
                IsPropertyUndefined = undefinedSourceInfo.UndefinedBindingSource.IsPropertyUndefined,
                PropertyFullName = undefinedSourceInfo.UndefinedBindingSource.PropertyFullName,
                UndefinedFullPath = string.IsNullOrEmpty(undefinedSourceInfo.UndefinedBindingSource.PropertyFullName)
                    ? undefinedSourceInfo.UndefinedBindingSource.ObjectFullName
                    : $"{undefinedSourceInfo.UndefinedBindingSource.ObjectFullName}.{undefinedSourceInfo.UndefinedBindingSource.PropertyFullName}"
            };
            // The second value is used only when it is a list of UndefinedSourceInfo; anything
            // else leaves the list on args as it was constructed.
            if (values[1] is IList<UndefinedSourceInfo> infos)
            {
                args.UndefinedSourceInfos.AddRange(infos);
            }
            return args;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
