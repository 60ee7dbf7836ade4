
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// An already existing datatype
    /// </summary>
    public class ExistingDataType
    {
        /// <summary>
        /// The existing datatype
        /// </summary>
        public DataTypeBase TheDataType;
        /// <summary>
        /// indicates whether the current datatype has been updated or not
        /// </summary>
        public bool HasBeenUpdated;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExistingDataType()
        {

        }
    }
}
