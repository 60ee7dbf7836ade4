/*
 * Class-only attribute carrying a NeedInstance flag, which is false when no argument is given.
 */
using System;

namespace Domain.Core.ValidationSystem
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomFunctionProviderAttribute: Attribute
    {
        public bool NeedInstance { get; }

        public CustomFunctionProviderAttribute(bool needInstance = false)
        {
            NeedInstance = needInstance;
        }
    }
}
