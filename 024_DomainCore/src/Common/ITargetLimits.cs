namespace Domain.Core.Common
{
    /// <summary>
    /// Provides Target Limits to Check whether project is within the Target Limits.
    /// </summary>
    public interface ITargetLimits : IApplicationLimits
    {
        /// <summary>
        /// Gets or sets the number of converters that can be created in the project.
        /// </summary>
        /// <value>
        /// The number of converters that can be created in the project.
        /// </value>
        int Converters { get; set; }

        /// <summary>
        /// Gets or sets the number of contents in the project.
        /// </summary>
        /// <value>
        /// Number of contents in the project.
        /// </value>
        int Contents { get; set; }

        /// <summary>
        /// Gets or sets the number of logging records that can be created in the project.
        /// </summary>
        /// <value>
        /// Number of logging records that can be created in the project.
        /// </value>
        int NoOfLoggingRecords { get; set; }

        /// <summary>
        /// Gets or sets the number of target logging records that can be created in the project.
        /// </summary>
        /// <value>
        /// Number of target logging records that can be created in the project.
        /// </value>
        int NoOfTargetLoggingRecords { get; set; }

        /// <summary>
        /// Gets or sets the number of equipments that can be created in the project.
        /// </summary>
        /// <value>
        /// Number of equipments that can be created in the project.
        /// </value>
        int Equipments { get; set; }

        /// <summary>
        /// Determines whether the size of the generated files is within the target limit.
        /// </summary>
        /// <param name="generatedFilesRootDirectory">The root directory of the generated files.</param>
        /// <returns>True or false.</returns>
        bool IsGeneratedFileSizeWithinTargetLimit(string generatedFilesRootDirectory);
    }
}
