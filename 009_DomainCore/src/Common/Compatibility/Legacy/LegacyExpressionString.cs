/*
 * Holds function names used in legacy expressions, grouped by operator in nested static classes.
 * Each name is a dotted pair of group and function, such as Target.Reboot, and is kept as a
 * literal so it can be compared directly with expression text.
 */
namespace Domain.Core.Common.Compatibility.Legacy
{
    internal static class LegacyExpressionString
    {
        public static class ExtractStringLeftRightOperator
        {
            public const string Func = "ExtractString.ExtractStringRight";
        }

        public static class ExtractStringMiddleOperatorToken
        {
            public const string Func = "ExtractString.ExtractStringMiddle";
        }

        public static class FloatToStringOperator
        {
            public const string Func = "FloatToString.ConvertFloatToString";
        }

        public static class NumericToStringOperator
        {
            public const string Func = "NumericToString.ConvertNumericToString";
        }

        /// <summary>
        /// This group has two entries: one launches an application and one launches the control
        /// panel.
        /// </summary>
        public static class PCApplicationOperator
        {
            public const string LaunchApplication = "Launch.App";
            public const string LaunchControlPanel = "Launch.ControlPanel";
        }

        public static class RuntimeApplicationOperator
        {
            private const string FuncPrefix = "Target";
            /// <summary>
            /// Both runtime functions begin with Target, the same text held in the private
            /// FuncPrefix.
            /// </summary>
            public const string RebootFunc = "Target.Reboot";
            public const string ShutdownFunc = "Target.Shutdown";
        }

        public static class SearchStringOperator
        {
            public const string Func = "SearchString.SearchString";
        }

        public static class StringLengthOperator
        {
            public const string Func = "StringLength.GetStringLength";
        }

        /// <summary>
        /// Unlike the other groups, this one converts from a string to a number rather than
        /// producing a string.
        /// </summary>
        public static class StringToNumericOperator
        {
            public const string Func = "StringToNumeric.ConvertStringToNumeric";
        }
    }
}
