/*
 * Holds editable project limits with preset defaults; setting Variables also recomputes
 * LocalVariablesInProject.
 */
using System;

#pragma warning disable CA1822 // Mark members as static

namespace Domain.Core.Common
{
    public class UserDefinedLimits
    {
        public int LocalVariablesPerScreen { get; set; } = 300;

        public int LocalVariablesInProject { get; set; } = 2048;

        public int LocalVariablesLoading { get; set; } = 3600;

        public bool CheckNumberOfGraphicObjects { get; set; } = true;

        public int LanguageItems { get; set; }

        public int LanguageTables { get; set; }

        private int _variables;
        public int Variables
        {
            get => _variables;
            set
            {
                _variables = value;

                // Overwrites any earlier LocalVariablesInProject value, so a custom value must be
                // set after Variables to stick.
                LocalVariablesInProject = CalculateLvLimitInAProject(value);
            }
        }

        public int RangeConverter { get; set; }

        public bool ExternalVariableBehavior { get; set; }

        private static int CalculateLvLimitInAProject(int variables)
        {
            // A quarter of variables with halves rounded away from zero: 10 gives 2.5, which
            // rounds to 3, and 4096 gives 1024.
            return (int)Math.Round(variables / 4.0, MidpointRounding.AwayFromZero);
        }
    }
}
