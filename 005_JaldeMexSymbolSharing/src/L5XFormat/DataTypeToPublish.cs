/*
 * Pairs a data type with a flag, false until set, marking whether it was published.
 */
namespace JaldeMex.SymbolSharing.L5XFormat
{
	class DataTypeToPublish
	{
		public DataTypeBase TheDataType;
		public bool Published;

		public DataTypeToPublish(DataTypeBase WithDataTypeBase)
		{
			TheDataType = WithDataTypeBase;
		}
	}
}
