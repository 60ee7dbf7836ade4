using Domain.Core.Common;

namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// OpreationalStorageSize columns.
    /// </summary>
    public class StorageSize
    {
        /// <summary>
        /// Gets or sets the Storage key.
        /// </summary>
        /// <value>
        /// The Storage key.
        /// </value>
        public string StorageKey { get; set; }

        /// <summary>
        /// Gets or sets the Alarm database size.
        /// </summary>
        /// <value>
        /// The Alarm database size.
        /// </value>
        public double AlarmDbSize { get; set; }

        /// <summary>
        /// Gets or sets the DataLoggingLog database size.
        /// </summary>
        /// <value>
        /// The DataLoggingLog database size.
        /// </value>
        public double DataLoggingLogDbSize { get; set; }

        /// <summary>
        /// Gets or sets the OperationLog database size.
        /// </summary>
        /// <value>
        /// The OperationLog database size.
        /// </value>
        public double OperationLogDbSize { get; set; }

        /// <summary>
        /// Gets or sets the System size.
        /// </summary>
        /// <value>
        /// The System size.
        /// </value>
        public double SystemSize { get; set; }

        /// <summary>
        /// Gets or sets the Variable database size.
        /// </summary>
        /// <value>
        /// The Variable database size.
        /// </value>
        public double VariableDbSize { get; set; }

        /// <summary>
        /// Gets or sets the Total memory size.
        /// </summary>
        /// <value>
        /// The Total memory size.
        /// </value>
        public double TotalMemorySize { get; set; }

        /// <summary>
        /// Gets or sets the Available memory size.
        /// </summary>
        /// <value>
        /// The Available memory size.
        /// </value>
        public double AvailabelMemorySize { get; set; }

        /// <summary>
        /// Gets or sets the Excess memory size.
        /// </summary>
        /// <value>
        /// The Excess memory size.
        /// </value>
        public double ExcessMemorySize { get; set; }

        /// <summary>
        /// Gets or sets the SRAM.
        /// </summary>
        /// <value>
        /// The SRAM.
        /// </value>
        public double SRAM { get; set; }

        /// <summary>
        /// Gets or sets the Application size.
        /// </summary>
        /// <value>
        /// The Application size.
        /// </value>
        public double ApplicationSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the error message key.
        /// </summary>
        /// <value>
        /// The error message key.
        /// </value>
        public string ErrorMessageKey { get; set; }
    }
}
