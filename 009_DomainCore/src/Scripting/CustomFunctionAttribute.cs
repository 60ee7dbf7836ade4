using System;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Marks a script block check written for the custom function pipeline and records how it wants
    /// to be run. It does not register the method: FunctionProvider only registers methods that carry
    /// <see cref="ValidationSystem.FunctionAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class CustomFunctionAttribute : Attribute
    {
        /// <summary>
        /// True when the check returns its errors as values instead of throwing them.
        /// </summary>
        public bool CustomErrorHandlingRequired { get; }

        /// <summary>
        /// Whether the result of the check may be cached; true unless a check turns it off.
        /// </summary>
        public bool CacheEnabled { get; set; } = true;

        public CustomFunctionAttribute(bool customErrorHandlingRequired = false)
        {
            CustomErrorHandlingRequired = customErrorHandlingRequired;
        }
    }
}
