/*
 * Pairs an error code with a message, and collects such errors in a plain list; neither type
 * checks or fills its values.
 */
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    public sealed class DataExchangeError
    {
        #region ctor
        public DataExchangeError()
        {
        }
        #endregion

        public DataExchangeErrorCode ErrorCode { get; set; }
        public string Message { get; set; }
    }


    public class DataErrorList : List<DataExchangeError>
    {
        public DataErrorList()
        {
        }
    }
}
