/*
 * String keys for a scale attribute map: axis position and its position types, axis visibility,
 * hiding the start or end indicator, major and minor division counts and lengths, and the scale
 * type.
 */
using System;

namespace BRASANO.Core.Contracts
{
    public static class ScaleAttributePropertyKey
    {
        public const string AxisPosition = "AxisPosition";
        /// <summary>
        /// Both position type keys are stored in short form, as AxisPositionHtype and
        /// AxisPositionVtype.
        /// </summary>
        public const string AxisPositionHorizontalType = "AxisPositionHtype";
        public const string AxisPositionVerticalType = "AxisPositionVtype";
        public const string HideEndIndicator = "HideEndIndicator";
        public const string HideStartIndicator = "HideStartIndicator";
        public const string MajorDivisions = "MajorDivisions";
        public const string MajorLength = "MajorLength";
        public const string MinorDivisions = "MinorDivisions";
        public const string MinorLength = "MinorLength";
        public const string ScaleAttribute = "ScaleAttribute";
        public const string ShowAxis = "ShowAxis";
        public const string Type = "Type";
    }
}
