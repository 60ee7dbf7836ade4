using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// An immutable class that represents a <see cref="ScriptBlock"/> connection info.
    /// </summary>
    public sealed class ScriptBlockConnection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBlockConnection"/> class using the parameters specified.
        /// </summary>
        /// <param name="targetElementId">The element id referenced by this connection.</param>
        /// <param name="pointIndex">The point index of the element associated with this connection.</param>
        /// <param name="targetPointIndex">The target point index of the element associated with this connection.</param>
        /// <param name="partName">The part name.</param>
        /// <param name="targetPartName">The target part name.</param>
        public ScriptBlockConnection(Guid targetElementId, int pointIndex, int targetPointIndex, string partName, string targetPartName)
        {
            // Negative point indexes are rejected; no upper bound is checked here.
            if (pointIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pointIndex));
            }

            if (targetPointIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetPointIndex));
            }

            // The target id is not checked, so Guid.Empty is accepted.
            Target = targetElementId;
            Point = pointIndex;
            TargetPoint = targetPointIndex;
            Part = partName;
            TargetPart = targetPartName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBlockConnection"/> class.
        /// </summary>
        /// <remarks>Only used for deserialization.</remarks>
        [Obsolete("Only used for deserialization.")]
        public ScriptBlockConnection()
        {
        }

        /// <summary>
        /// Gets the <see cref="Guid"/> of the connected element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid Target { get; [Obsolete("Only used for deserialization.")] internal set; }

        /// <summary>
        /// Gets the part name of the connection.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue("")]
        public string Part { get; [Obsolete("Only used for deserialization.")] internal set; }

        /// <summary>
        /// Gets the target part name of the <see cref="Target"/> element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue("")]
        public string TargetPart { get; [Obsolete("Only used for deserialization.")] internal set; }

        /// <summary>
        /// Gets the <see cref="ConnectionPoint"/> index of this element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(0)]
        public int Point { get; [Obsolete("Only used for deserialization.")] internal set; }

        /// <summary>
        /// Gets the <see cref="ConnectionPoint"/> index of the <see cref="Target"/> element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(0)]
        public int TargetPoint { get; [Obsolete("Only used for deserialization.")] internal set; }
    }
}
