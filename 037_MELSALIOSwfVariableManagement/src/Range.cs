namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// A <see cref="Range"/> is a start and end index number to refer to indices of arrays and ranges of other data types. 
    /// </summary>
    public class Range
    {
        /// <summary>
        /// Inclusive bounds. For example, ARRAY[0..79] gives LowerRange 0 and UpperRange 79, which
        /// is 80 elements.
        /// </summary>
        public int LowerRange { get; set; }

        public int UpperRange { get; set; }
    }
}
