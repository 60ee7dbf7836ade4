using System.Collections.Generic;

namespace Domain.Core.SystemArchitecture
{
    public class TargetInfo
    {
        /// <summary>
        /// Gets or sets the name of the series.
        /// </summary>
        /// <value>
        /// The name of the series.
        /// </value>
        public string SeriesName { get; set; }

        /// <summary>
        /// Gets the list of models.
        /// </summary>
        /// <value>
        /// The models.
        /// </value>
        public IDictionary<string, TargetDeviceInfo> Models { get; set; }

        /// <summary>
        /// Gets or sets the series name resource key.
        /// </summary>
        /// <value>
        /// The series name resource key.
        /// </value>
        public string SeriesNameResourceKey { get; set; }

        /// <summary>
        /// Gets or sets the name of the model file.
        /// </summary>
        /// <value>
        /// The name of the model file.
        /// </value>
        public string ModelFileName { get; set; }
    }
}
