namespace MELSALIO.Swf
{
    /// <summary>
    /// Zallanex.Swf.Common - ResultMessageDialog public enum.
    /// </summary>
    public enum ResultMessageDialog
    {
        /// <summary>
        /// The yes
        /// </summary>
        Yes,

        /// <summary>
        /// The no
        /// </summary>
        No,

        /// <summary>
        /// The ok
        /// </summary>
        Ok,

        /// <summary>
        /// The cancel
        /// </summary>
        Cancel,

        /// <summary>
        /// The positive answer to a question (QuestionDialog), whatever its button says.
        /// </summary>
        Positive
    }
}
