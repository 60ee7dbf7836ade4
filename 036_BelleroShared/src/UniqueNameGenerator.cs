/*
 * Produces names not yet in a used-name set, either by appending an increasing number to a prefix
 * or by continuing the numeric suffix of an existing name. A counter per prefix remembers where
 * the last prefix scan stopped, so later calls start there instead of at 1. Each name returned by
 * the generating paths is added to the used set while it is checked, and names in an optional
 * additionalNamesUsed collection count as taken but are never recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using Domain.Core.Common;

namespace Bellero.Shared
{
    /// <summary>
    /// Automatically generates unique names
    /// </summary>
    public class UniqueNameGenerator
    {
        private HashSet<string> _usedNames;
        /// <summary>
        /// Next number to try for each prefix; a prefix with no entry starts at 1.
        /// </summary>
        private Dictionary<string, BigInteger> _prefixStartIndexMap;

        public HashSet<string> UsedNames => _usedNames ??= new HashSet<string>();

        public UniqueNameGenerator()
        {
        }

        /// <summary>
        /// Starts with the given names taken; the set itself is used, so later names are added to
        /// it.
        /// </summary>
        public UniqueNameGenerator(HashSet<string> usedNames)
        {
            SetUsedNames(usedNames);
        }

        /// <summary>
        /// Sets used names.
        /// </summary>
        /// <param name="usedNames">The used names.</param>
        public void SetUsedNames(HashSet<string> usedNames)
        {
            // Passing null drops the current set, and the next UsedNames access starts a new empty
            // one.
            _usedNames = usedNames;
        }

        public void AddUsedName(string name)
        {
            UsedNames.Add(name);
        }

        /// <summary>
        /// Determines whether the specified name is used.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True if the specified name is used; otherwise false.</returns>
        public bool IsNameUsed(string name)
        {
            // Null names count as unused, and the set is not created here.
            return name != null && (_usedNames?.Contains(name) ?? false);
        }

        /// <summary>
        /// A null or empty name gets a name built from prefix; with ThrowErrorIfAlreadyExits a
        /// taken name is renamed from its own text rather than from prefix, and any other option
        /// records currentName and returns it unchanged.
        /// </summary>
        public string GetNextName(string currentName, string prefix, AddOperationOption operationOption)
        {
            if (string.IsNullOrEmpty(currentName))
                return GetNextName(prefix);

            if (operationOption == AddOperationOption.ThrowErrorIfAlreadyExits)
            {
                if (IsNameUsed(currentName))
                    return GetNextNameFromName(currentName);

                AddUsedName(currentName);
                return currentName;
            }

            AddUsedName(currentName);

            return currentName;
        }

        public string GetNextName(string currentName, string prefix, ICollection<string> additionalNamesUsed)
        {
            if (string.IsNullOrEmpty(currentName))
                return GetNextName(prefix, additionalNamesUsed);

            // In this overload a taken name is always renamed, and names in additionalNamesUsed
            // count as taken without being added to UsedNames.
            var isUsed = (additionalNamesUsed != null && additionalNamesUsed.Contains(currentName)) ||
                  IsNameUsed(currentName);


            if (isUsed)
                return GetNextNameFromName(currentName, additionalNamesUsed);

            AddUsedName(currentName);
            return currentName;
        }

        public string GetNextName(string prefix)
        {
            return GetNextName(prefix, null);
        }

        public string GetNextName(string prefix, ICollection<string> additionalNamesUsed)
        {
            if (prefix == null)
                throw new ArgumentNullException(nameof(prefix));

            var currentNumber = GetStartIndex(prefix);

            var usedNames = UsedNames;

            bool IsUsed(string nameLocal)
            {
                if (additionalNamesUsed != null && additionalNamesUsed.Contains(nameLocal))
                    return true;

                // Add both tests and reserves, so a free name is already recorded when the loop
                // ends.
                return !usedNames.Add(nameLocal);
            }

            string nextName;

            // With prefix "Item", no counter yet and "Item1" used, the loop tries Item1, then
            // takes Item2 and stores 3 as the next start.
            do
            {
                nextName = prefix + currentNumber.ToString(NumberFormatInfo.InvariantInfo);
                currentNumber++;
            } while (IsUsed(nextName));

            _prefixStartIndexMap ??= new Dictionary<string, BigInteger>();
            _prefixStartIndexMap[prefix] = currentNumber;

            return nextName;
        }

        public string GetNextNameFromName(string name)
        {
            return GetNextNameFromName(name, null);
        }

        public string GetNextNameFromName(string name, ICollection<string> additionalNamesUsed)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            (var stringPart, var numberMinLength, var suffixNumber) = GetPrefixAndSuffixFromName(name);

            // "Box007" splits into "Box", minimum width 3 and suffix 7; a name with no trailing
            // digits or only zeros falls back to prefix numbering on the part before the digits,
            // so "Report" gives "Report1" and "Item0" is numbered under "Item".
            if (suffixNumber >= 0)
                return GetNextName(stringPart, suffixNumber, numberMinLength, additionalNamesUsed);

            return GetNextName(stringPart, additionalNamesUsed);
        }

        private string GetNextName(string prefix, BigInteger suffix, int minSuffixLength, ICollection<string> additionalNamesUsed)
        {
            if (prefix == null)
                throw new ArgumentNullException(nameof(prefix));

            var usedNames = UsedNames;

            bool IsUsed(string nameLocal)
            {
                if (additionalNamesUsed != null && additionalNamesUsed.Contains(nameLocal))
                    return true;

                return !usedNames.Add(nameLocal);
            }

            var currentNumber = GetStartIndex(prefix);

            // A suffix above the prefix's counter starts the scan at the suffix itself, so Box007
            // is tried first; otherwise the stored counter is used.
            var useSuffix = currentNumber < suffix;

            if (useSuffix) //suffix bigger than index
                currentNumber = suffix;

            string nextName;

            while (true)
            {
                // When the number gains a digit right after the suffix, the width grows by one:
                // with Box099 already used, 100 raises the width from 3 to 4 and the next
                // candidate is Box0100.
                if (currentNumber.ToString(NumberFormatInfo.InvariantInfo).Length > suffix.ToString(NumberFormatInfo.InvariantInfo).Length && currentNumber - suffix == 1)
                    minSuffixLength++;

                nextName = prefix + currentNumber.ToString(NumberFormatInfo.InvariantInfo).PadLeft(minSuffixLength, '0');

                currentNumber++;

                if (!IsUsed(nextName))
                    break;
            }

            // A scan started from a suffix leaves the prefix counter untouched, so later
            // prefix-only calls still begin at their stored position.
            if (useSuffix)
                return nextName;

            _prefixStartIndexMap ??= new Dictionary<string, BigInteger>();
            _prefixStartIndexMap[prefix] = currentNumber;

            return nextName;
        }

        private BigInteger GetStartIndex(string prefix)
        {
            // Counters are BigInteger, so long digit runs such as a 30-digit suffix parse and
            // increment without overflow.
            return _prefixStartIndexMap?.TryGetValue(prefix, out var number) == true ? number : 1;
        }

        /// <summary>
        /// Returns -1 as the suffix when there is no trailing number or it is zero, as in "Item0";
        /// a name made only of digits, such as "123", gives an empty string part.
        /// </summary>
        private static (string stringPart, int numberMinLength, BigInteger numberAsInt32) GetPrefixAndSuffixFromName(string name)
        {
            var numberPart = GetNumberPart(name);

            if (numberPart == null)
                return (name, 0, -1);

            var stringPartLength = name.Length - numberPart.Length;

            var stringPart = stringPartLength == 0 ? string.Empty : name.Substring(0, stringPartLength);

            if (!BigInteger.TryParse(numberPart, out var parsed))
                return (stringPart, 0, -1);

            if (parsed == 0)
                parsed = -1;

            return (stringPart, numberPart.Length, parsed > 0 ? parsed : -1);
        }

        /// <summary>
        /// Scans back from the end: returns null when the last character is not a digit, otherwise
        /// the trailing run of digits, or the whole string if every character is a digit.
        /// </summary>
        private static string GetNumberPart(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            var start = 0;

            bool isEnd = true;

            for (int i = str.Length - 1; i >= 0; i--)
            {
                if (!IsNumber(str[i]))
                {
                    if (isEnd)
                        return null;

                    start = i + 1;
                    break;
                }

                isEnd = false;
            }

            return str.Substring(start);
        }

        private static bool IsNumber(char c)
        {
            // Only ASCII 0 to 9 count, unlike char.IsDigit, which also accepts other Unicode
            // decimal digits.
            return c >= '0' && c <= '9';
        }
    }
}
