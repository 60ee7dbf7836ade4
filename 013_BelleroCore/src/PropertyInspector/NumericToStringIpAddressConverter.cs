/*
 * Shows an IP address as text. Strings pass through unchanged. Other values are converted to uint
 * by PrimitiveValueConverter and formatted by IpAddressHelper, with null on failure. ConvertBack
 * returns the edited value as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Bellero.Shared.Helpers;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
    public class NumericToStringIpAddressConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string stringIpAddress)
            {
                return stringIpAddress;
            }

            if (!PrimitiveValueConverter.TryConvert<uint>(value, out var ipAddress))
            {
                return null;
            }

            return IpAddressHelper.ConvertAddressToString(ipAddress);
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
