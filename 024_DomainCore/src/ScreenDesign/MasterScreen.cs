using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a <see cref="ObjectType.MasterScreen"/>.
    /// </summary>
    public class MasterScreen : PropertyObject
    {
        /// <summary>
        ///     Creates a new instance of <see cref="MasterScreen"/> class.
        /// </summary>
        /// <param name="name">The name of the Master Screen.</param>
        protected internal MasterScreen(
            string name)
            : base(ObjectType.MasterScreen, null, name)
        {
        }

        /// <summary>
        ///     Get or sets conditional expression.
        /// </summary>
        [IgnoreDataMember]
        internal IList<IDictionary<string, object>> ConditionalExpressions { get; set; }

        /// <summary>
        ///     Gets or sets system expression.
        /// </summary>
        [IgnoreDataMember]
        internal IList<Expression> SystemExpression { get; set; }

        /// <summary>
        ///     Gets or sets event operation in masterscreen.
        /// </summary>
        [IgnoreDataMember]
        internal IList<TriggerOperation> SystemOperation { get; set; }

        /// <summary>
        ///     Get or sets the list of screens added in the master screen
        /// </summary>
        [IgnoreDataMember]
        public PropertyObject RootScreensFolder { get; set; }

        /// <summary>
        ///     Get or sets the navigation type of the master screen
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public NavigationType MasterScreenType { get; set; }
    }
}
