using Domain.Core.Common;
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides the collection of <see cref="ConnectionInfo"/>.
    /// </summary>
    [Serializable]
    public class ConnectionInfoCollection : FreezableList<ConnectionInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionInfoCollection"/> class.
        /// </summary>
        public ConnectionInfoCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionInfoCollection"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains
        /// contextual information about the source or destination.</param>
        protected ConnectionInfoCollection(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
