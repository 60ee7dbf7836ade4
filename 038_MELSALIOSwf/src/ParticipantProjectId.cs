/*
 * Identifier for participant projects whose value is a Guid string followed by the .parpro
 * extension. The public constructor and TryParse validate their input, while NewId builds its own
 * well-formed value and skips the check.
 */
using System;

namespace MELSALIO.Swf
{
    public class ParticipantProjectId : Id, IHasTypeInfo
    {
        [TypeInfo("SPM-ParticipantProjectId-V1")]
        public string TypeInfo { get; } = TypeInfoValue;
        private const string TypeInfoValue = "SPM-ParticipantProjectId-V1";
        
        internal static readonly string Extension = ".parpro";


        public static ParticipantProjectId NewId()
        {
            // Guid.ToString() gives the 36-character hyphenated form, so with .parpro the value is
            // 43 characters.
            return new ParticipantProjectId($"{Guid.NewGuid()}{Extension}", false);
        }

        public static bool TryParse(string input, out ParticipantProjectId participantProjectId)
        {
            if (!IsValid(input))
            {
                participantProjectId = null;
                return false;
            }

            participantProjectId = new ParticipantProjectId(input, false);
            return true;
        }

        public ParticipantProjectId(string value) : this(value, true)
        {
          
        }

        private ParticipantProjectId(string value, bool checkValue) : base(value)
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
            // The suffix match is ordinal, so .PARPRO fails; the remainder must parse as a Guid,
            // so "abc.parpro" and a bare Guid without the suffix are both rejected.
            return input != null && input.EndsWith(Extension, StringComparison.Ordinal) && Guid.TryParse(input.Substring(0, input.Length - Extension.Length), out _);
        }
    }
}
