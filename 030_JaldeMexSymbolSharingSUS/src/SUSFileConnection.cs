/*
 * Declares a file connection that hands the requested access straight to its base, and a contract
 * modules use to report errors and resolve data types by ID.
 */
namespace JaldeMex.SymbolSharing.SUS
{
    public class SUSFileConnection : SimpleFileConnection
    {
        /// <summary>
        /// The body is empty, so all behavior comes from SimpleFileConnection.
        /// </summary>
        public SUSFileConnection(SymbolsFormatAccess WhishedAccess) : base(WhishedAccess)
        {
        }
    }

    public interface IModuleExecutionContext
    {
        void AddDataErrorInfo(DataExchangeErrorCode WithErrorCode, string Message);
        void RaiseModuleError(ErrorCodes WithErrorCode, string ErrorMessage);
        DataTypeBase ResolveAssociatedDataTypeForDataTypeElement(string DataTypeID);
    }
}
