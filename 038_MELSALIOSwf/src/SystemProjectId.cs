/*
 * Identifier for system projects whose value is a Guid string plus the .syspro extension, matched
 * ordinally. The public constructor and TryParse validate, while NewId skips validation for the
 * value it generates itself.
 */
using System;

namespace MELSALIO.Swf
{
    public class SystemProjectId : Id
    {
        internal static readonly string Extension = ".syspro";


        public static SystemProjectId NewId()
        {
            return new SystemProjectId($"{Guid.NewGuid()}{Extension}", false);
        }

        public static bool TryParse(string input, out SystemProjectId systemProjectId)
        {
            if (!IsValid(input))
            {
                systemProjectId = null;
                return false;
            }

            systemProjectId = new SystemProjectId(input, false);
            return true;
        }

        public SystemProjectId(string value) : this(value, true)
        {
          
        }

        private SystemProjectId(string value, bool checkValue) : base(value)
        {
            if (checkValue == false)
            {
                return;
            }

            if (!IsValid(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "id value is not valid");
            }
        }
        private static bool IsValid(string input) 
        {
            // Substring strips the seven-character .syspro suffix before Guid parsing; a null
            // input stops at the first test, so TryParse returns false instead of throwing.
            return input != null && input.EndsWith(Extension, StringComparison.Ordinal) && Guid.TryParse(input.Substring(0, input.Length - Extension.Length), out _);
        }
    }
}
