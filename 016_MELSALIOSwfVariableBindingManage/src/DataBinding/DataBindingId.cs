namespace MELSALIO.Swf.DataBinding
{
    /// <summary>
    /// Id of a stored link; the binding service gives it when the link is created.
    /// </summary>
    public class DataBindingId : Id
    {
        public DataBindingId(string value) : base(value)
        {
        }
    }
}
