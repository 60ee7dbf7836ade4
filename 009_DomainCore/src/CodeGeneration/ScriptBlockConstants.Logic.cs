/*
 * Declares the operation enums for string and word click triggers, the word state kinds and the
 * write destinations, plus one group-name key.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    public enum StringClickTriggerOperation
    {
        Set,
        Concatenate
    }

    internal static partial class TrendGraphConstants
    {
        internal const string GroupName = nameof(GroupName);
    }

    public enum WordClickTriggerOperation
    {
        Set,
        AddTo,
        SubTo,
        MulTo,
        DivTo,
        And,
        Nand,
        /// <summary>
        /// Explicit values put Or at 7 and Nor at 8, out of declaration order; Xor is 9.
        /// </summary>
        Nor = 8,
        Or = 7,
        Xor = 9
    }

    internal enum WordStateType
    {
        State,
        Bit,
        Range
    }

    public enum WriteDataTo
    {
        SDCard,
        USBStorage,
        LocalStorage
    }
}
