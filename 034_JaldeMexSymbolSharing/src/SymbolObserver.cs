/*
 * Declares four plain data holders with public fields and no methods. Each pairs a symbol, data
 * type or source definition with a resolving key or status flags such as Done, IsNew and
 * HasBeenUpdated.
 */
using System;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Cryptography;


namespace JaldeMex.SymbolSharing
{
    #region Helper classes

    public class SourceDataTypeElement {
        public string ResolvingKey;
        public object SourceLocation;
        public Boolean Done;
        public Boolean IsNew;
        /// <summary>
        /// Null until code assigns the loaded type that matches this source element.
        /// </summary>
        public DataTypeBase CorrespondingLoadedType;
        public Boolean IsModuleDataType;
    }

    public class ExistingDataType {
        public DataTypeBase TheDataType;
        public Boolean HasBeenUpdated;
    }

    public class ExistingSymbol {
        public Symbol TheSymbol;
        public Boolean HasBeenUpdated;
    }

    public class FutureSymbol {
        public object TheSymbolDefinition;      // Application Specific object Type, could be a Tag for example
        public string ResolvingKey;
        public string SymbolName;
    }

    #endregion
}
