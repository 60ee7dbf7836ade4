/*
 * Builds the list of undefined binding sources for a binding, either from a BindingValue or from
 * raw expression text. Both paths parse the text with the IBindingTextParser service resolved from
 * UIServiceProvider. A failed parse is reported as one entry with null names and index -1. A
 * BindingValue also yields one entry per unresolved source and one for a named converter that
 * lacks an id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Bellero.UI.Shared.Common;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public class UndefinedSourceInfoConverter : IValueConverter
    {
        /// <summary>
        /// Generated once per process and passed as the screen id for every parse in this class.
        /// </summary>
        private static readonly Guid DummyScreenId = Guid.NewGuid();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static IList<UndefinedSourceInfo> Convert(object value)
        {
            if (value is BindingValue bindingValue)
            {
                return GetUndefinedSourcesFromBindingValue(bindingValue);
            }

            return GetUndefinedSourceFromExpression(value);

        }

        private static IList<UndefinedSourceInfo> GetUndefinedSourcesFromBindingValue(BindingValue bindingValue)
        {
            // Nothing is reported unless the value is marked undefined and has binding text.
            if (!bindingValue.IsUndefined || string.IsNullOrEmpty(bindingValue.BindingText))
            {
                return Array.Empty<UndefinedSourceInfo>();
            }
            var undefinedSources = new List<UndefinedSourceInfo>();

            if (!string.IsNullOrEmpty(bindingValue.ConverterName))
            {
                // A named converter without an id is reported with index -1.
                if (!bindingValue.ConverterId.HasValue)
                {
                    undefinedSources.Add(new UndefinedSourceInfo(new BindingSource
                    {
                        ObjectFullName = bindingValue.ConverterName,
                        ObjectType = ObjectType.Converter
                    }, -1));
                }
            }

            // Without binding sources, only the converter entry, if there is one, is returned, and
            // no parsing happens.
            if (bindingValue.BindingSources == null || bindingValue.BindingSources.Count == 0)
            {
                return undefinedSources;
            }
            int bindingSourceIndex = 0;
            var bindingTextParseResult = UIServiceProvider.Instance.Resolve<IDomainServiceProvider>().GetService<IBindingTextParser>()
                .TryParseBindingText(BindingType.Expression, bindingValue.BindingText, DummyScreenId);
            if (bindingTextParseResult.IsValid)
            {
                foreach (var undefinedSource in bindingValue.BindingSources)
                {
                    // Sources with an object id and a defined property are skipped, so the index
                    // counts only undefined sources, not positions in BindingSources.
                    if (!undefinedSource.IsPropertyUndefined && undefinedSource.ObjectId.HasValue)
                    {
                        continue;
                    }
                    var undefinedSourceInfo = new UndefinedSourceInfo(undefinedSource, bindingSourceIndex++);
                    // Occurrence numbers repeats of a path in list order: two unresolved sources
                    // that both have path $A get 1 and 2. An earlier converter entry with the same
                    // path also counts.
                    var occurence = undefinedSources.Count(u => u.UndefinedPath == undefinedSourceInfo.UndefinedPath);
                    undefinedSourceInfo.Occurrence = occurence + 1;
                    undefinedSources.Add(undefinedSourceInfo);
                }
            }
            // The null-name entry is added when the parse failed, or when the text is an array
            // indirect and any source is unresolved. After a failed parse, the individual sources
            // are not listed.
            if (!bindingTextParseResult.IsValid ||
                (BindingHelper.IsArrayIndirect(bindingValue.BindingText) &&
                 bindingValue.BindingSources.Any(x => x.IsPropertyUndefined || !x.ObjectId.HasValue)))
            {
                undefinedSources.Add(new UndefinedSourceInfo(new BindingSource { ObjectFullName = null, PropertyFullName = null }, -1));
            }
            return undefinedSources;
        }
        private static IList<UndefinedSourceInfo> GetUndefinedSourceFromExpression(object value)
        {
            if (value is not string bindingText || bindingText.Length == 0)
            {
                return Array.Empty<UndefinedSourceInfo>();
            }
            // Plain text produces an entry only when it fails to parse. A non-string value, empty
            // text and valid text all give an empty array.
            if (UIServiceProvider.Instance.Resolve<IDomainServiceProvider>().GetService<IBindingTextParser>()
                .TryParseBindingText(BindingType.Expression, bindingText, DummyScreenId).IsValid)
            {
                return Array.Empty<UndefinedSourceInfo>();
            }
            return new List<UndefinedSourceInfo>
            {
                new(new BindingSource { ObjectFullName = null, PropertyFullName = null }, -1)
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
