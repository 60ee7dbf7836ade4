using Domain.Core.Common;
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides the collection of <see cref="ConnectionPoint"/>.
    /// </summary>
    [Serializable]
    public class ConnectionPointCollection : FreezableList<ConnectionPoint>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPointCollection"/> class.
        /// </summary>
        public ConnectionPointCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPointCollection"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains
        /// contextual information about the source or destination.</param>
        protected ConnectionPointCollection(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets an empty instance.
        /// </summary>
        public static readonly ConnectionPointCollection Empty = CreateEmpty();

        /// <summary>
        /// A shared empty instance, frozen at once so no caller can add to it.
        /// </summary>
        private static ConnectionPointCollection CreateEmpty()
        {
            var instance = new ConnectionPointCollection();
            instance.Freeze();

            return instance;
        }
    }
}
