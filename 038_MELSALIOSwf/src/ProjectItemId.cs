/*
 * Identifier for project items whose value is a plain Guid string with no extension. The public
 * constructor throws ArgumentOutOfRangeException on a null or non-Guid value, while NewId builds a
 * fresh Guid string and skips that check.
 */
using System;

namespace MELSALIO.Swf
{
    public class ProjectItemId : Id, IHasTypeInfo
    {
        [TypeInfo("SPM-ProjectItemId-V1")]
        public string TypeInfo { get; } = TypeInfoValue;
        private const string TypeInfoValue = "SPM-ProjectItemId-V1";


        public static ProjectItemId NewId()
        {
            return new ProjectItemId($"{Guid.NewGuid()}", false);
        }

        public ProjectItemId(string value) : this(value, true)
        {
          
        }

        private ProjectItemId(string value, bool checkValue) : base(value)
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
            // Any format Guid.TryParse accepts passes, so braced or hyphen-less forms are valid
            // too.
            return input != null && Guid.TryParse(input, out _);
        }
    }
}
