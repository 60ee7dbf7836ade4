/*
 * Hands out long ids that are not yet in a used-number set, either keeping the caller's id or
 * scanning upward from a start index; the set is created on first use or supplied by the caller
 * and shared by reference.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Bellero.Shared
{
    public class UniqueLongGenerator
    {
        private HashSet<long> _usedNumbers;
        private long _startIndex;

        public HashSet<long> UsedNumbers => _usedNumbers ??= new HashSet<long>();

        public UniqueLongGenerator(long startIndex = 1)
        {
            _startIndex = startIndex;
        }

        /// <summary>
        /// Sets used numbers.
        /// </summary>
        /// <param name="usedNumbers">The used numbers.</param>
        public void SetUsedNumbers(HashSet<long> usedNumbers)
        {
            _usedNumbers = usedNumbers;
        }

        /// <summary>
        /// Ids below 1 always get a fresh number; with ThrowErrorIfAlreadyExits a taken id is
        /// replaced by a fresh one, while any other option records currentId and returns it even if
        /// it is taken.
        /// </summary>
        public long GetNextId(long currentId, AddOperationOption operationOption)
        {
            if (currentId < 1)
                return GetNextNumber();

            if (operationOption == AddOperationOption.ThrowErrorIfAlreadyExits)
            {
                if (IsNumberUsed(currentId))
                    return GetNextNumber();

                AddUsedNumber(currentId);
                return currentId;
            }

            AddUsedNumber(currentId);

            return currentId;
        }

        public void AddUsedNumber(long number)
        {
            UsedNumbers.Add(number);
        }

        public bool IsNumberUsed(long number)
        {
            // Reads without creating the set, so a generator with no set yet reports every number
            // as unused.
            return _usedNumbers?.Contains(number) ?? false;
        }

        public long GetNextNumber()
        {
            var used = UsedNumbers;

            // Add both tests and reserves: starting at 1 with {1, 2} used, the loop tries 1 and 2,
            // claims 3, leaves _startIndex at 4 and returns 3.
            while (!used.Add(_startIndex++))
            {
            }

            return _startIndex - 1;
        }
    }
}
