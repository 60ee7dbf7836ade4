/*
 * Reports the ObjectType of the first selected object. BoolAlarm objects are split into discrete
 * or system alarm types according to their alarm record type. A null, non-list or empty selection
 * gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public class SelectedObjectsToTargetTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList<PropertyObject> selectedObjects = value as IList<PropertyObject>;
            // Only the first element decides the result; the rest of the selection is ignored.
            if (selectedObjects == null || selectedObjects.Count == 0)
            {
                return null;
            }

            // A BoolAlarm object is cast to AlarmObject; any other class of BoolAlarm object throws
            // InvalidCastException here.
            return selectedObjects[0].Type != ObjectType.BoolAlarm ? selectedObjects[0].Type : GetBoolSubType((AlarmObject)selectedObjects[0]);
        }

        /// <summary>
        /// Discrete maps to AlarmDiscrete, and every other record type maps to AlarmSystem.
        /// </summary>
        private static ObjectType GetBoolSubType(AlarmObject alarmObject)
        {
            return alarmObject.AlarmRecordType == AlarmRecordType.Discrete ? ObjectType.AlarmDiscrete : ObjectType.AlarmSystem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
