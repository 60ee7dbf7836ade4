namespace Domain.Core.Widgets
{
    /// <summary>
    /// One entry of an N-state lamp's state list: the operators on each side of the compared value.
    /// </summary>
    public class ValueStateCondition
    {
        public int LeftOperator { get; set; }

        public int RightOperator { get; set; }
    }
}
