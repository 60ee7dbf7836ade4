/*
 * Builds the connection settings for a CSV symbol file. When the module supports a file encoding
 * parameter, the constructor adds an "Encoding" selection parameter, and SourceFileEncoding turns
 * its current value into a CVSFileEncoding value. ConnectionLinkName gives a display name taken
 * from the identifier path.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace JaldeMex.SymbolSharing.CsvBasicFormat
{
    /// <summary>
    /// Class Managing CSV connection parameter for listing them, available values, label and accessors
    /// </summary>
    public class CsvBasicFileConnection : SimpleFileConnection
    {
        bool _ManageSourceFileEncodingParameter = false;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WhishedAccess"></param>
        /// <param name="TheModule"></param>
        public CsvBasicFileConnection(SymbolsFormatAccess WhishedAccess, ModuleCommonBase TheModule) : base(WhishedAccess)
        {
            TheModule.GetSpecificConnectionParameterSettings(); // As it's a common binder , we make sure it has been InitializedData

            if (TheModule.SupportFileCharEncondingParameter)
            {
                // SourceFileEncoding reads the encoding from Parameters[0] only while this flag is
                // set; otherwise it returns ASCII.
                this._ManageSourceFileEncodingParameter = true;
                String ParamLable = TheModule.GetLabel("Encoding");
                CSVFileConnectionParameter ConvertionParam = new CSVFileConnectionParameter("Encoding", ParamLable, "Selection", "ASCII");
                // These three strings must match the cases in SourceFileEncoding, and "ASCII" is
                // both the default and the initial value.
                ConvertionParam.SetValueList(new string[3] { "ASCII", "Unicode", "SHIFT-JIS" });
                this.Parameters.Add(ConvertionParam);
            }
        }

        /// <summary>
        /// Return File name without extension
        /// </summary>
        public String ConnectionLinkName
        {
            get
            {
                // A null or empty identifier gives "Unknown"; for example, "C:\data\plc1.csv"
                // gives "plc1".
                if (string.IsNullOrEmpty(this.IdentifierName))
                    return "Unknown";

                return Path.GetFileNameWithoutExtension(this.IdentifierName);
            }
        }

        /// <summary>
        /// Return A standardized Enum from Parameter value
        /// </summary>
        public CVSFileEncoding SourceFileEncoding
        {
            get
            {
                if (this._ManageSourceFileEncodingParameter)
                {
                    // Any value outside the three cases falls through to the ASCII return below.
                    switch (this.Parameters[0].Value)
                    {
                        case "ASCII":
                            return CVSFileEncoding.ASCII;

                        case "Unicode":
                            return CVSFileEncoding.Unicode;

                        case "SHIFT-JIS":
                            return CVSFileEncoding.SHIFT_JS;
                    }
                }
                // Default return ASCII
                return CVSFileEncoding.ASCII;
            }
        }
    }

    class CSVFileConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// Every parameter built here starts out optional, public and not a connection identifier,
        /// with Value set to the default.
        /// </summary>
        internal CSVFileConnectionParameter(string WithName, string WithLabel, string WithType, String WithDefaultValue)
        {
            this.Name = WithName;
            this.Mandatory = false;
            this.Type = WithType;
            this.Label = WithLabel;
            this.DefaultValue = WithDefaultValue;
            this.Value = WithDefaultValue;
            this.Private = false;
            this.IsConnectionIdentifier = false;
        }

        /// <summary>
        /// is Mandatory
        /// </summary>
        new public bool Mandatory
        {
            // This hides the base property but only forwards both accessors to it.
            get { return base.Mandatory; }
            set { base.Mandatory = value; }
        }

        public void SetValueList(String[] value)
        {
            // Only the array reference is compared, so the contents of the arrays are never
            // checked.
            if (this.ValueList != value)
            {
                this.ValueList = value;
            }
        }
    }
}
