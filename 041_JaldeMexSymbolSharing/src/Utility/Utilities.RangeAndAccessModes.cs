using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// A utilities class for basic functions
    /// </summary>
    public static partial class Utilities
    {

        #region Helper Functions

        /// <summary>
        /// Returns the RangeSetType corresponding to a pair of characters from a Symbol Sharing Constraint or Value expression
        /// </summary>
        /// <param name="StartChar">The initial character of a constraint or value expression</param>
        /// <param name="EndChar">The final character of a constraint or value expression</param>
        /// <returns></returns>
        public static RangeSetType MakeRangeTypeFromRangeCharacters(char StartChar, char EndChar)
        {
            // Only '[' as the start means an inclusive minimum; any other start character, not
            // just ']', is read as an exclusive minimum.
            if (StartChar == '[')
            { //Range with Start char '[';
              // Can be '[' or ']'
                if (EndChar == '[')
                {
                    // A trailing '[' points away from the range, so the maximum is excluded, e.g.
                    // "[0,10[" covers 0 to 9.99.
                    return RangeSetType.MinInclusiveMaxExclusive;
                }
                else
                {
                    // Any end character other than '[' is read as ']', so the maximum is included.
                    return RangeSetType.MinInclusiveMaxInclusive;
                }
            }
            else
            { //Range with Start char ']';
              // Can be '[' or ']'
                if (EndChar == '[')
                {
                    return RangeSetType.MinExclusiveMaxExclusive;
                }
                else
                {
                    return RangeSetType.MinExclusiveMaxInclusive;
                }
            }
        }

        /// <summary>
        /// calculate the combinaison of 2 acces modes
        /// </summary>
        /// <param name="ThePrimaryAccess">Primary Access (main access)</param>
        /// <param name="TheDependentAccess">Dependent Access</param>
        /// <returns></returns>
        public static AccessMode CalculateAccessConbinaison(AccessMode ThePrimaryAccess, AccessMode TheDependentAccess)
        {
            // Stays Unknown when ThePrimaryAccess matches no case below.
            AccessMode Result = AccessMode.Unknown;
            switch (ThePrimaryAccess)
            {
                // NoAccess on the primary side wins over any dependent mode.
                case AccessMode.NoAccess:
                    Result = AccessMode.NoAccess;
                    break;
                case AccessMode.Unknown:
                    if (TheDependentAccess == AccessMode.NotSet) //Contributing Variable has "NotSpecified" access mode, so to calculate new access mode we use the access mode of the Base variabe (in our case ThePrimaryAccess)
                    {
                        Result = AccessMode.Unknown;
                    }
                    else
                    {
                        // An unknown primary takes the dependent mode as it is, including
                        // NoAccess.
                        Result = TheDependentAccess;
                    }
                    break;
                case AccessMode.Constant:
                    // A constant cannot be written, so a write-only or no-access dependent leaves
                    // nothing usable.
                    if (TheDependentAccess == AccessMode.NoAccess)
                    {
                        Result = AccessMode.NoAccess;
                    }
                    else if (TheDependentAccess == AccessMode.WriteOnly)
                    {
                        Result = AccessMode.NoAccess;
                    }
                    else
                    {
                        // Any other dependent mode keeps the value constant, including ReadWrite.
                        Result = AccessMode.Constant;
                    }
                    break;
                case AccessMode.ReadOnly:
                    // The result can only narrow read access: ReadWrite is capped to ReadOnly, and
                    // Constant carries through.
                    switch (TheDependentAccess)
                    {
                        case AccessMode.Unknown:
                        case AccessMode.ReadOnly:
                        case AccessMode.ReadWrite:
                        case AccessMode.NotSet:
                            Result = AccessMode.ReadOnly;
                            break;
                        case AccessMode.Constant:
                            Result = AccessMode.Constant;
                            break;
                        default:
                            // WriteOnly and NoAccess dependents leave no read right.
                            Result = AccessMode.NoAccess;
                            break;
                    }
                    break;
                case AccessMode.WriteOnly:
                    // Unlike ReadOnly, a Constant dependent gives NoAccess here, not Constant.
                    if (TheDependentAccess == AccessMode.Unknown || TheDependentAccess == AccessMode.WriteOnly || TheDependentAccess == AccessMode.ReadWrite || TheDependentAccess == AccessMode.NotSet)
                    {
                        Result = AccessMode.WriteOnly;
                    }
                    else
                    {
                        Result = AccessMode.NoAccess;
                    }
                    break;
                case AccessMode.ReadWrite:
                    if (TheDependentAccess == AccessMode.Unknown || TheDependentAccess == AccessMode.NotSet)
                    {
                        Result = AccessMode.ReadWrite;
                    }
                    else
                    {
                        // With a full-access primary, the dependent mode decides on its own, e.g.
                        // ReadWrite with Constant gives Constant.
                        Result = TheDependentAccess;
                    }
                    break;
                case AccessMode.NotSet:
                    // A primary with no mode of its own passes the dependent mode through
                    // unchanged.
                    Result = TheDependentAccess;
                    break;
                    default:
                        return Result;
            }
            return Result;
        }

        // ReSharper disable once InconsistentNaming
        static readonly char[] _ForbiddenIECChars = {
            '[', ']', ',', '.', '$', '&', '%', '#',
            '(', ')', '|', '<', '>', ' ', '+', '-', '=',
            '/', '*', '\\', '{', '}', '@', '\'', '"',
            '^', '~', ':', ';', '!', '?', '°', '`'
        };

        #endregion
    }
}
