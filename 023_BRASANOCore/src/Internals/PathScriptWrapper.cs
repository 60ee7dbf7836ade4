/*
 * Builds a path primitive from script-supplied point data and can return its points as a flat
 * integer array. The data is normalised to int[] before the base constructor runs, so the base
 * receives only integers.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.ScriptServices;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using Domain.Core.Common;
using BRASANO.Core.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BRASANO.Core.Internals
{
    public class PathScriptWrapper : PathPrimitive
    {
        public int[] GetDataPoints()
        {
            // Each point adds two entries, X then Y. Convert.ToInt32 rounds halves to even, so 2.5
            // becomes 2 and 3.5 becomes 4.
            var points = GetPoints(Width, Height, false);
            var dataPoints = new List<int>();
            foreach (var point in points)
            {
                dataPoints.Add(System.Convert.ToInt32(point.X));
                dataPoints.Add(System.Convert.ToInt32(point.Y));
            }

            return dataPoints.ToArray();
        }

        public PathScriptWrapper(object data, string commands, int moveDx = 0, int moveDy = 0)
            : base(ExtractIntArray(data), commands, moveDx, moveDy)
        {
        }


        private static int[] ExtractIntArray(object data)
        {
            // Checked in order: integer sequences, then pipe point values. Anything else is passed
            // through NeoLuaHelper.Wrap and extracted again.
            return
                data is IEnumerable<int> ? ((IEnumerable<int>) data).ToArray() :
                data is IPipePointsValue ? ((IPipePointsValue) data).Points :
                ExtractIntArray(NeoLuaHelper.Wrap(data));
        }

        private static int[] ExtractIntArray(IScriptTable data)
        {
            return data.ToList().Select(x => ToInt(x.ToValue())).ToArray();
        }

        public static int ToInt(object value)
        {
            double dValue;
            PrimitiveValueConverter.TryConvert(value, out dValue);
            // Math.Round without a mode also rounds halves to even, so a script value of 2.5
            // yields 2.
            return (int)System.Math.Round(dValue);
        }

        private static int[] ExtractIntArrayDynamic(dynamic data)
        {
            // Sized from data.Count but filled from data.Points, so both members must resolve on
            // the object at run time.
            int[] intData = new int[data.Count];
            int x = 0;
            foreach (var p in data.Points)
            {
                int val = (int)p;
                intData[x++] = val;
            }
            return intData;
        }

    }
}
