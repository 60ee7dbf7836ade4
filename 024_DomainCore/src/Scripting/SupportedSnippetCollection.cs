using Domain.Core.Common;
using System;
using System.Runtime.Serialization;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides the list of <see cref="SupportedSnippet"/>.
    /// </summary>
    [Serializable]
    public class SupportedSnippetCollection : FreezableList<SupportedSnippet>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupportedSnippetCollection"/> class.
        /// </summary>
        public SupportedSnippetCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportedSnippetCollection"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains
        /// contextual information about the source or destination.</param>
        protected SupportedSnippetCollection(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
