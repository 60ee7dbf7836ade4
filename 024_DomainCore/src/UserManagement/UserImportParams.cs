using System.Security;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// Import parameters used when importing users.
    /// </summary>
    /// <seealso cref="Domain.Core.ImportExport.ImportParams" />
    public class UserImportParams : ImportParams
    {
        /// <summary>
        /// Gets the database key.
        /// </summary>
        /// <value>
        /// The database key.
        /// </value>
        public SecureString DbKey { get; }
        /// <summary>
        /// Initializes a new instance of the <see cref="UserImportParams" /> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="dbKey">The database key.</param>
        /// <param name="storeInfo">The store information.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        public UserImportParams(string filePath, SecureString dbKey, StoreInfo storeInfo, ProgressReporter progressReporter)
            : base(filePath, ImportFileType.Database, storeInfo, progressReporter)
        {
            // The key is stored as given, without a copy, so disposing it elsewhere also affects
            // these parameters.
            DbKey = dbKey;
        }
    }
}
