using System;
using JetBrains.Annotations;

namespace Domain.Core.Common
{
	/// <summary>
	/// Represents lua output information of a property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	[MeansImplicitUse]
	public class LuaOutputAttribute : Attribute
	{
		internal string PropertyName { get; set; }

        /// <summary>
        /// Specifies the name of Lua variable if different from the name of the property.
        /// </summary>
        public string OutputPropertyName { get; set; }

        /// <summary>
        /// Gets or sets a value determining whether the property should be output if its value equals to the default value of the corresponding object.
        /// </summary>
        public EmitDefaultOptions EmitDefaultOptions { get; set; }

        /// <summary>
        /// Gets or sets the default value for a property.
        /// </summary>
        /// <remarks>
        /// If <see cref="EmitDefaultOptions"/> is set to <see cref="EmitDefaultOptions.No" /> and the property
        /// value equals that the <see cref="DefaultValue"/>, then the property is not output.
        /// </remarks>
        public object DefaultValue { get; set; }
	}
}
