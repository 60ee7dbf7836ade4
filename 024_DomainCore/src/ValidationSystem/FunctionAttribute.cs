using System;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Define function class and/or function names that the class supports. 
    /// Usually, this is applied when a function class contains more than one function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FunctionAttribute: Attribute
    {
        public string ClassName { get; }

        public string FunctionName { get; }

        /// <summary>
        /// With no arguments, both ClassName and FunctionName stay null.
        /// </summary>
        public FunctionAttribute()
        {

        }

        public FunctionAttribute(string className)
        {
            ClassName = className ?? throw new ArgumentNullException(nameof(className));
        }

        /// <summary>
        /// Chains to the single-name constructor, so both names are checked for null.
        /// </summary>
        public FunctionAttribute(string className, string functionName): this(className)
        {
            FunctionName = functionName ?? throw new ArgumentNullException(nameof(functionName));
        }
    }
}
