using System;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Descriptive class used to define file supported by a RegisterLink.
    /// </summary>
    public class FileSupportInformation
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSupportInformation"/> class.
        /// </summary>
        /// <param name="TheFileExtension">The supported file extension.</param>
        /// <exception cref="System.ArgumentException">Thrown if <paramref name="TheFileExtension"/> is Null or Empty.</exception>
        /// <remarks>
        /// 
        /// <paramref name="TheFileExtension"/> may contains the wildcard character * and if it doesn't contain the dot character,
        /// one will be added before the file extension. For example:
        /// - if "MyFile.ext" is passed to the constructor, then it will returns "*.MyFile.ext"
        /// - if "*MyFile.ext" is passed to the constructor, then it will returns "*.MyFile.ext"
        /// - if "*.MyFile.ext" is passed to the constructor, then it will returns "*.MyFile.ext"
        /// 
        /// </remarks>
        public FileSupportInformation(string TheFileExtension)
        {
            if (TheFileExtension == null)
            {
                throw new ArgumentNullException("TheFileExtension", "Parameter TheFileExtension cannot be null!");
            }
            // Null is tested first so it gets ArgumentNullException; an empty or blank string gets
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(TheFileExtension))
            {
                throw new ArgumentException("Parameter TheFileExtension cannot be empty String!", "TheFileExtension");
            }
            // Normalising order matters: the star is added first so the dot can then be inserted
            // at index 1, for example "ext" becomes "*ext" and then "*.ext".
            if (!TheFileExtension.StartsWith("*"))
            {
                TheFileExtension = "*" + TheFileExtension;
            }
            if (!TheFileExtension.StartsWith("*."))
            {
                TheFileExtension = TheFileExtension.Insert(1, ".");
            }
            this._FileOpenFilterText = new MultiLanguageString(10);
            this._FileExtension = TheFileExtension;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The supported file extension.
        /// </summary>
        public string FileExtension
        {
            get { return this._FileExtension; }
        }
        private string _FileExtension;

        /// <summary>
        /// The filter text used for displaying files supported by this register link kind in a "Open File" dialog box. Each parameter can be translated.
        /// </summary>
        public MultiLanguageString FileOpenFilterText
        {
            get { return this._FileOpenFilterText; }
        }
        /// <summary>
        /// Contains information about the supported file, and the number of subelements. It is described as a semicolon-separated list of text.
        /// </summary>
        private readonly MultiLanguageString _FileOpenFilterText;

        /// <summary>
        /// Links format owner of this instance.
        /// </summary>
        public LinkFormat Owner
        {
            get
            {
                return _Owner;
            }
            set
            {
                // Owner may stay null until set, but can never be reset to null.
                if (value == null)
                {
                    throw new ArgumentNullException("Owner", "Parameter Owner cannot be null!");
                }
                this._Owner = value;
            }
        }
        private LinkFormat _Owner;

        /// <summary>
        /// Index of this file extension.
        /// </summary>
        /// <remarks>
        /// Index is 1 based.
        /// </remarks>
        public int FileExtensionIndex
        {
            get;
            set;
        }
        #endregion
    }
}
