namespace Domain.Core.AlarmManagement
{
    /// <summary>
    /// Checks on the texts of alarm state and type labels.
    /// </summary>
    internal static class AlarmLabelExtensions
    {
        /// <summary>
        /// Characters that would split a label across fields or lines of the alarm records:
        /// the comma and double quote of a CSV row, and line breaks and tabs.
        /// </summary>
        private static readonly char[] InvalidAlarmLabelChars = { ',', '"', '\r', '\n', '\t' };

        /// <summary>
        /// True when the label holds any character an alarm label may not contain.
        /// </summary>
        public static bool HasInvalidCharsForAlarmLabel(this string label)
        {
            return label.IndexOfAny(InvalidAlarmLabelChars) >= 0;
        }
    }
}
